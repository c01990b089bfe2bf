using Android.Content;
using Android.Util;
using Android.Widget;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// Custom button class.
    /// </summary>
    [DesignTimeVisible(true)]
    public class CustomButton : Button
    {
        #region Public constructors
        /// <summary>
        /// CustomButton instance constructor overload.
        /// </summary>
        /// <param name="c">The context of the button.</param>
        public CustomButton(Context c) : base(c) {}

        /// <summary>
        /// CustomButton instance constructor overload.
        /// </summary>
        /// <param name="c">The context of the button.</param>
        /// <param name="a">The attributes of the button.</param>
        public CustomButton(Context c, IAttributeSet a) : base(c, a) {}

        /// <summary>
        /// CustomButton instance constructor overload.
        /// </summary>
        /// <param name="c">The context of the button.</param>
        /// <param name="a">The attributes of the button.</param>
        /// <param name="defStyleAttr">The styles of the button.</param>
        public CustomButton(Context c, IAttributeSet a, int defStyleAttr) : base(c, a, defStyleAttr) {}

        /// <summary>
        /// CustomButton instance constructor overload.
        /// </summary>
        /// <param name="c">The context of the button.</param>
        /// <param name="a">The attributes of the button.</param>
        /// <param name="defStyleAttr">The default style of the button.</param>
        /// <param name="defStyleRes">The resources to go with the styles</param>
        public CustomButton(Context c, IAttributeSet a, int defStyleAttr, int defStyleRes) : base(c, a, defStyleAttr, defStyleRes) { }
        #endregion
    }
}
