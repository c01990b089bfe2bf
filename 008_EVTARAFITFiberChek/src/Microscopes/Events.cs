using System;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    #region Event Argument Classes

    /// <summary>
    /// Provides data for <see cref="IVideoDevice.Button"/> events.
    /// </summary>
    public class ButtonEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value that indicates whether one of the buttons was pressed, and the auto-focus operation was performed.
        /// </summary>
        public bool FocusButtonPressed { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether one of the buttons was pressed, and the capture operation was performed.
        /// </summary>
        public bool CaptureButtonPressed { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether one of the buttons was pressed, and the zoom in/out operation was performed.
        /// </summary>
        public bool MagnificationButtonPressed { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the button pushed was acted on by the pressed event the changes.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Initializes a new instance of the ButtonEventArgs class.
        /// </summary>
        /// <param name="focusButton">Indicates that one of the buttons was pressed, and the auto-focus operation was performed.</param>
        /// <param name="captureButton">Indicates that one of the buttons was pressed, and the capture operation was performed.</param>
        public ButtonEventArgs(bool focusButton, bool captureButton)
        {
            FocusButtonPressed = focusButton;
            CaptureButtonPressed = captureButton;
            MagnificationButtonPressed = false;
        }

        /// <summary>
        /// Initializes a new instance of the ButtonEventArgs class.
        /// </summary>
        /// <param name="focusButton">Indicates that one of the buttons was pressed, and the auto-focus operation was performed.</param>
        /// <param name="captureButton">Indicates that one of the buttons was pressed, and the capture operation was performed.</param>
        /// <param name="magnificationButton">Indicates that one of the buttons was pressed, and the zoom in/out operation was performed.</param>
        public ButtonEventArgs(bool focusButton, bool captureButton, bool magnificationButton)
        {
            FocusButtonPressed = focusButton;
            CaptureButtonPressed = captureButton;
            MagnificationButtonPressed = magnificationButton;
        }
    }

    public class AutoFocusEventArgs : EventArgs
    {
        public AutoFocusEventType EventType { get; private set; }
        public ErrorCode ErrorCode { get; private set; }

        public AutoFocusEventArgs(AutoFocusEventType eventType, ErrorCode errorCode)
        {
            this.EventType = eventType;
            this.ErrorCode = errorCode;
        }
    }

    public class FocusValue
    {
        public double Focus;
        public double FocusHW;
        public FocusRegion Region;
    }
    #endregion

    public static class VideoStateExtensions
    {
        /// <summary>
        /// Tells if the video state is On.
        /// </summary>
        public static bool IsOn(this VideoState state)
        {
            return state == VideoState.On;
        }

        /// <summary>
        /// Tells if the video state is Off.
        /// </summary>
        public static bool IsOff(this VideoState state)
        {
            return state == VideoState.Off;
        }


        /// <summary>
        /// Tells if the video state is Standby.
        /// </summary>
        public static bool IsStandby(this VideoState state)
        {
            return state == VideoState.Standby;
        }
    }
}
