using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Deserialization binder that maps the types saved by older assemblies (matched by assembly and type name patterns)
    /// to the types that now stand for them; any other type binds as it was saved.
    /// </summary>
    public class MappedSerializationBinder : SerializationBinder
    {
        private readonly List<KeyValuePair<Regex[], Type>> _mappings = new List<KeyValuePair<Regex[], Type>>();

        /// <summary>
        /// Binds the types whose assembly name and type name match the patterns to the given type.
        /// </summary>
        public void MapToType(string assemblyNamePattern, string typeNamePattern, Type type)
        {
            _mappings.Add(new KeyValuePair<Regex[], Type>(new Regex[] { new Regex(assemblyNamePattern), new Regex(typeNamePattern) }, type));
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (var mapping in _mappings)
            {
                if (mapping.Key[0].IsMatch(assemblyName) && mapping.Key[1].IsMatch(typeName))
                    return mapping.Value;
            }
            return Type.GetType(typeName + ", " + assemblyName);
        }
    }
}
