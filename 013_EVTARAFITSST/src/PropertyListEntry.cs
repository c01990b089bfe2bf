/*
 * An immutable pair of a list element's value and its SST type, produced by the list enumerators.
 */
namespace EVTARA.FIT.SST
{
    public struct PropertyListEntry
    {
        public readonly object Value;
        public readonly SSTType Type;

        public PropertyListEntry(object value, SSTType type)
        {
            Value = value;
            Type = type;
        }
    }
}
