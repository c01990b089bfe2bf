using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Deserialization binder that maps the types saved by older assemblies (matched by assembly and type name patterns)
    /// to the types that now stand for them; any other type binds as it was saved when it is one that saved data may hold
    /// (see <see cref="IsAllowed"/>), else the data is refused.
    /// </summary>
    public class MappedSerializationBinder : SerializationBinder
    {
        private static readonly Type[] _AllowedSystemTypes = { typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset),
            typeof(TimeSpan), typeof(Guid), typeof(Version), typeof(Nullable<>) };
        private static readonly string[] _AllowedNamespaces = { "System.Collections", "System.Collections.Generic", "System.Collections.ObjectModel", "System.Drawing" };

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
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException(String.Format("The type {0}, {1} is not one that saved data may hold.", typeName, assemblyName));
            return type;
        }

        /// <summary>
        /// Whether saved data may hold the type: the program's own types, the framework's plain values, collections and
        /// drawing structures, and arrays and generic types of those; no delegate.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            if (typeof(Delegate).IsAssignableFrom(type))
                return false;
            return type.Assembly == typeof(MappedSerializationBinder).Assembly || type.IsPrimitive || type.IsEnum
                || _AllowedSystemTypes.Contains(type) || _AllowedNamespaces.Contains(type.Namespace);
        }
    }
}
