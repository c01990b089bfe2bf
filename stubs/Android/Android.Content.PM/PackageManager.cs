// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Android.Content.PM
{
    /// <summary>Knows the one package installed on the host: the app, as its AndroidManifest.xml describes it.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Android.Content.Res.Resources.System.Manifest;
            if (packageName != (string)manifest.Attribute("package"))
                throw new NameNotFoundException(packageName);
            var ns = Android.Util.XmlAttributeSet.AndroidNamespace;
            return new PackageInfo
            {
                PackageName = packageName,
                VersionCode = (int)manifest.Attribute(System.Xml.Linq.XName.Get("versionCode", ns)),
                VersionName = (string)manifest.Attribute(System.Xml.Linq.XName.Get("versionName", ns)),
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
