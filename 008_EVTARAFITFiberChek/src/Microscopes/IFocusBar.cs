namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Provides different types of regions used in autofocus algorithm
    /// If unsure of where engine stands, then set to NULL.
    /// </summary>
    public enum FocusRegion
    {
        RED = 0,
        YELLOW,
        GREEN,
        NONE,
        NULL,        // set to null as default error region value - something is wrong with focus calculation
    }

    /// <summary>
    /// Provides the most recent focus value of the focus bar
    /// </summary>
    public interface IFocusBar
    {
        FocusValue Last();
    }
}
