using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// An <see cref="IEqualityComparer"/>{T} that compares references of objects for equality	
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ReferenceEqualityComparer<T> : EqualityComparer<T>
        where T : class
    {
        private static IEqualityComparer<T> _defaultComparer;

        public static IEqualityComparer<T> Instance
        {
            get
            {
                return _defaultComparer ?? (_defaultComparer = new ReferenceEqualityComparer<T>());
            }
        }

        #region EqualityComparer<T> Members

        public override bool Equals(T x, T y)
        {
            return (object)x == (object)y;
        }

        public override int GetHashCode(T obj)
        {
            //if GetHashCode is overriden, its not guaranteed to return same GetHasCode as with reference comparing
            //http://stackoverflow.com/questions/2555438/what-is-the-difference-between-reference-comparison-and-refereence-equality
            return RuntimeHelpers.GetHashCode(obj);
        }

        #endregion
    }
}
