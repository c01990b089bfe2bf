/*
 * Which way an ArrowButton points; Left is the default value.
 */
namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    public enum ArrowDirection
    {
        Left,
        Right
    }
}
