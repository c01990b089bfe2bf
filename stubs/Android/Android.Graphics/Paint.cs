// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke
        }

        private Style _style = Style.Fill;

        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public bool AntiAlias { get; set; }

        public void SetStyle(Style style)
        {
            _style = style;
        }
    }
}
