// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.OS
{
    /// <summary>Values written in order and read back in the same order.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        private readonly System.Collections.Generic.List<object> _values = new System.Collections.Generic.List<object>();
        private int _read;

        public void WriteInt(int val)
        {
            _values.Add(val);
        }

        public int ReadInt()
        {
            return (int)_values[_read++];
        }
    }
}
