/*
 * Stands in for an empty property bag. It holds nothing, reports no names and a count of zero, and
 * each getter returns what PropertyBag returns for a missing name: false, 0, null or the default
 * DateTime.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class NullPropertyBag : IPropertyBag
    {
        public IEnumerable<string> PropertyNames
        {
            get { return Enumerable.Empty<string>(); }
        }

        public int PropertyCount
        {
            get { return 0; }
        }

        public bool HasProperty(string propertyName)
        {
            return false;
        }

        public object Get(string propertyName)
        {
            return null;
        }

        /// <summary>
        /// Writes are discarded, so after Set, HasProperty still returns false and Get still
        /// returns null.
        /// </summary>
        public void Set(string propertyName, object value)
        {
            //do nothing
        }

        public void Remove(string propertyName)
        {
            //do nothing
        }

        public void Clear()
        {
            //do nothing
        }

        public bool GetBool(string propertyName)
        {
            return false;
        }

        public int GetInt32(string propertyName)
        {
            return 0;
        }

        public double GetDouble(string propertyName)
        {
            return 0;
        }

        public byte GetByte(string propertyName)
        {
            return 0;
        }

        public string GetString(string propertyName)
        {
            return null;
        }

        public DateTime GetDateTime(string propertyName)
        {
            return new DateTime();
        }
    }
}
