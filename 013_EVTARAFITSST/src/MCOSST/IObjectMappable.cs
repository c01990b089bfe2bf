namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Interface to imlement on a class implemented using C# and .NET in order to allow any module to serialize
    /// it and deserialize it into this SST interface form.  Helps us avoid having to write SST attributes 
    /// to do most messages.
    /// </summary>
    public interface IObjectMappable
    {
        /// <summary>
        /// Method to be invoked by a mapper to map this class to an SST ObjectMap.
        /// </summary>
        /// <param name="map"></param>
        void MapTo(IObjectMap map);
    }
}
