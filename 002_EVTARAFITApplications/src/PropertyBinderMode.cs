namespace EVTARA.FIT.Applications
{
    public enum PropertyBinderMode
    {
        LeftToRight,
        RightToLeft,
        Both
    }
}
