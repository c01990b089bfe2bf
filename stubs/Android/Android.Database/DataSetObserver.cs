// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }
    }
}
