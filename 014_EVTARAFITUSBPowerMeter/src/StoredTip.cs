using System;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Represents a tip state stored on a PowerChek.
    /// </summary>
    public class StoredTip : IEquatable<StoredTip>
    {
        public string Name { get; private set; }
        
        public float Offest { get; private set; }

        public StoredTip(string name, float offset)
        {
            if (!IsValidName(name))
            {
                throw new ArgumentException("Name must be: not be null or empty, length 12 or less, only printable ASCII characters, and no leading or trailing white space", "name");
            }
            Name = name;
            Offest = offset;
        }

        /// <summary>
        /// Returns whether a given name is valid; that is:
        /// 1) not null or empty, 
        /// 2) length 12 or less, 
        /// 3) only printable ASCII characters (>= 0x20 and <= 0x7e), 
        /// 4) and no leading or trailing white space.
        /// </summary>
        public static bool IsValidName(string name)
        {
            if(name == null || name.Length == 0 || name.Length > 12)
            {
                return false;
            }

            if (name.Trim() != name)
            {
                return false;
            }

            for (int i = 0; i < name.Length; i++)
            {
                if(name[i] < ' ' || name[i] > '~')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Equality overridden to do name and value equality.
        /// </summary>
        public bool Equals(StoredTip other)
        {
            return other != null && Name == other.Name && Offest == other.Offest;
        }
    }
}
