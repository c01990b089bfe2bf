using System.IO;
using System.Reflection;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Reads the resources embedded in an assembly.
    /// </summary>
    public static class ResourceLoader
    {
        /// <summary>
        /// The bytes of the assembly's embedded resource of that (logical) name.
        /// </summary>
        public static byte[] GetEmbeddedResourceBytes(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
