using System;
using System.Linq;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Interface to implement whenever a mapper is required in order to map something in .NET in SST layer.
    /// </summary>
    public interface IObjectMapper
    {
        /// <summary>
        /// Method to get the object of the given type from the source bag and return it packed into a ret
        /// of that type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        T GetObject<T>(IObjectMap source);
        /// <summary>
        /// Method to set the object of some type into the dest bag.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        void PutObject(object source, IObjectMap dest);
        bool CanMapType(Type type);
    }
}
