// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Runtime
{
    public static class Extensions
    {
        /// <summary>Casts a Java object to the interface it implements (a plain cast here).</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance)
            where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }
}
