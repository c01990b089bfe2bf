/*
 * An immutable triple of name, value and SST type, yielded when enumerating a property map; all
 * three fields are set once in the constructor.
 */
namespace EVTARA.FIT.SST
{
    public struct PropertyMapEntry
    {
        public readonly string Name;
        public readonly object Value;
        public readonly SSTType Type;

        public PropertyMapEntry(string name, object value, SSTType type)
        {
            Name = name;
            Value = value;
            Type = type;
        }
    }
}
