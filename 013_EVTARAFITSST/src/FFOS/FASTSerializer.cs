using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// Class for performing fast serialization for SST.  
    /// </summary>
    public class FASTSerializer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FASTSerializer() { }
    }
}
