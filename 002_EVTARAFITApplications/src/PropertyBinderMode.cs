namespace EVTARA.FIT.Applications
{
    public enum PropertyBinderMode
    {
        LeftToRight,
        RightToLeft,
        Both,
        // The names the views use: the left side is the model, the right side the view
        OneWay = LeftToRight, ModelToView = LeftToRight, OneWayToControl = LeftToRight, Push = LeftToRight, OneTime = LeftToRight,
        OneWayToSource = RightToLeft,
        TwoWay = Both, TwoWayImmediate = Both
    }
}
