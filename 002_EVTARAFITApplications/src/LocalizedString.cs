using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A text given by its key, translated, with the arguments that fill its placeholders ("{N} Setup") in order.
    /// </summary>
    public class LocalizedString
    {
        public LocalizedString(string key, params object[] args)
        {
            Key = key;
            Args = args ?? new object[0];
        }

        public string Key { get; private set; }

        public object[] Args { get; private set; }

        public string Value
        {
            get { return Key.Localize(Args); }
        }

        public static implicit operator LocalizedString(string key)
        {
            return new LocalizedString(key);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
