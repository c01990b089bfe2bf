/*
 * Supplies embedded resource bytes, loading each one on first use.
 */
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Properties
{
    public static class Resources
    {
        private static byte[] _DefaultProfile;
        public static byte[] DefaultProfile
        {
            get
            {
                // The bytes are read from the assembly only once and then served from the cached
                // field.
                if (_DefaultProfile == null)
                {
                    _DefaultProfile = ResourceLoader.GetEmbeddedResourceBytes(typeof(Resources).Assembly, "DefaultProfile.pro");
                }
                return _DefaultProfile;
            }
        }
    }
}
