using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Interface that provides access to a type of property map which can be populated by an SST Serializer.
    /// </summary>
    public interface IObjectMap : IPropertyMap
    {
        /// <summary>
        /// Method to get an object singular sub map object of the specified name and type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        T GetObject<T>(String name);
        /// <summary>
        /// Method to set a singular sub map property of the specified name to the source object.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="obj"></param>
        void SetObject(String name, object obj);
        /// <summary>
        /// Method to get a collection of objects stored as a sub map along with its name and the type of object
        /// contained therein.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        IEnumerable<T> GetCollection<T>(String name);
        /// <summary>
        /// Method to set a collection of objects stored as a sub map along with its name and the type of object
        /// contained therein.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="collection"></param>
        void SetCollection<T>(String name, IEnumerable<T> collection);
    }
}
