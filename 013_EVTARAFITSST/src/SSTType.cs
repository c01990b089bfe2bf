using System;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Enum type to use for quering at runtime what type of data an ordered lists or property map contains
    /// at a particular index or name property.  This is used when implementing singly typed property bags
    /// or just in general to discover the type of object at a runtime flexible level.
    /// </summary>
    public enum SSTType
    {
        Unknown, Null, Boolean, Int32, Double, Int64, String, DateTime, Binary, PropertyMap, PropertyList
    }
}
