/*
 * Stores named values in a dictionary that matches names case-insensitively by default, though any
 * IDictionary may be supplied instead and is used directly. Get returns null for a missing name,
 * and the typed getters build on Get, turning null into a default value. Serialization writes a
 * version and the whole inner dictionary under fixed names, and the protected constructor reads
 * them back.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

#endregion

namespace EVTARA.FIT.DotNetCommons.Collections
{
    [Serializable()]
    public class PropertyBag : IPropertyBag, ISerializable
    {
        /// <summary>
        /// Marked serializable because the default inner dictionary holds an instance of this
        /// comparer, and a Dictionary serializes its comparer along with its entries.
        /// </summary>
        [Serializable()]
        private class CaseInsensitiveStringComp : IEqualityComparer<string>
        {
            #region IEqualityComparer<string> Members

            public bool Equals(string x, string y)
            {
                if (x == null && y == null) return true;
                else if (x == null && y != null) return false;
                else if (x != null && y == null) return false;

                // Both sides are lowered with the invariant culture, so "Width" and "WIDTH" both
                // compare as "width". GetHashCode lowers the same way, so keys that compare equal
                // also hash alike.
                return x.ToLowerInvariant() == y.ToLowerInvariant();
            }

            public int GetHashCode(string obj)
            {
                int keyHash = 0;
                if (obj != null)
                {
                    keyHash = obj.ToLowerInvariant().GetHashCode();
                }
                return keyHash;
            }

            #endregion
        }

        /// <summary>
        /// The given dictionary is kept as is, so its comparer decides how names match, and changes
        /// made through the caller's reference show up in this bag.
        /// </summary>
        public PropertyBag(IDictionary<string, object> innerDictionary)
        {
            _innerDict = innerDictionary;
        }

        public PropertyBag()
            : this(new Dictionary<string, object>(new CaseInsensitiveStringComp()))
        {
        }
        
        public IEnumerable<string> PropertyNames
        {
            // ToArray takes a snapshot, so a caller may Set or Remove while looping over the
            // names.
            get { return _innerDict.Keys.ToArray(); }
        }

        public int PropertyCount
        {
            get { return _innerDict.Count; }
        }

        public bool HasProperty(string propertyName)
        {
            return _innerDict.ContainsKey(propertyName);
        }

        public object Get(string propertyName)
        {
            // A missing name and a name stored with a null value both yield null; use HasProperty
            // to tell them apart.
            if (_innerDict.ContainsKey(propertyName))
            {
                return _innerDict[propertyName];
            }

            return null;
        }

        public void Set(string propertyName, object value)
        {
            _innerDict[propertyName] = value;
        }

        public void Remove(string propertyName)
        {
            _innerDict.Remove(propertyName);
        }

        public void Clear()
        {
            _innerDict.Clear();
        }

        public bool GetBool(string propertyName)
        {
            // A missing name or a null value gives false; any other non-bool value fails the
            // unboxing cast with InvalidCastException.
            return (bool)(Get(propertyName) ?? false);
        }
        public int GetInt32(string propertyName)
        {
            var val = Get(propertyName);

            if (val == null)
            {
                return 0;
            }
            else if (SpecificEqualityComparer.IsNumberType(val.GetType()))
            {
                // Reached when SpecificEqualityComparer.IsNumberType accepts the runtime type.
                // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4, and a
                // value outside the int range throws OverflowException.
                return Convert.ToInt32(val);
            }

            // Values whose type that check rejects give 0; nothing is parsed.
            return 0;
        }
        public double GetDouble(string propertyName)
        {
            var val = Get(propertyName);

            if (val == null)
            {
                return 0.0;
            }
            else if (SpecificEqualityComparer.IsNumberType(val.GetType()))
            {
                // Converted the same way as in GetInt32, so a stored int 3 comes back as 3.0.
                return Convert.ToDouble(val);
            }

            return 0.0;
        }
        public byte GetByte(string propertyName)
        {
            // Unlike GetInt32, nothing is converted: the stored value must be a boxed byte, so a
            // stored int 5 throws InvalidCastException. A missing name or null value gives 0.
            return (byte)(Get(propertyName) ?? (byte)0);
        }
        public string GetString(string propertyName)
        {
            // A missing name or null value gives null; a non-string value throws
            // InvalidCastException.
            return (string)Get(propertyName);
        }
        public DateTime GetDateTime(string propertyName)
        {
            // A missing name or null value gives default(DateTime), which equals
            // DateTime.MinValue.
            return (DateTime)(Get(propertyName) ?? new DateTime());
        }

        public void CopyFrom(IPropertyBag other)
        {
            // Existing entries are dropped first, so afterwards this bag holds exactly the names
            // from other. Add, unlike Set, throws if two of those names collide under this bag's
            // comparer, for example "a" and "A" copied from a case-sensitive bag into a default
            // one.
            this._innerDict.Clear();

            foreach (string p in other.PropertyNames)
            {
                this._innerDict.Add(p, other.Get(p));
            }
        }

        #region Properties

        /// <summary>
        /// Written into every serialized stream under the "Version" name.
        /// </summary>
        private static readonly Version CurVersion = new Version("1.0");
        #endregion

        #region Private Fields

        private IDictionary<string,object> _innerDict;

        #endregion

        #region Protected Constructors

        protected PropertyBag(SerializationInfo info, StreamingContext context)
        {
            // These names must match the ones written in GetObjectData. The "as" casts leave null
            // if a stored value has another type.
            this.version = info.GetValue("Version", typeof(Version)) as Version;
            this._innerDict = info.GetValue("InnerDict", typeof(IDictionary<string, object>)) as IDictionary<string, object>;
        }

        #endregion
        #region ISerializable Members

        /// <summary>
        /// Implementation of the ISerializable that assures that everything is constantly taken
        /// care of during serialization and deserialization.
        /// </summary>
        /// <param name="info">The SerializationInfo that will be used to
        /// add data to be serialized or the constructor will be used to
        /// pass in de-serialization information.</param>
        /// <param name="context">The StreamingContext that is handling the
        /// serialization or de-serialization.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true),
         SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", CurVersion);
            info.AddValue("InnerDict", _innerDict);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Per-instance version that starts as CurVersion and is replaced by the stream's value
        /// during deserialization.
        /// </summary>
        Version version = CurVersion;
        #endregion
    }
}
