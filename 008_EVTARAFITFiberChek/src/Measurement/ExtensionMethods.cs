/*
 * Pass, Fail and Captured are the only ribbon connector cell states counted as viewable; every
 * other state returns false.
 */
namespace EVTARA.FIT.FiberChek.Measurement
{
    public static class ExtensionMethods
    {
        public static bool IsViewable(this RibbonConnectorCellState state)
        {
            if ( state == RibbonConnectorCellState.Pass || state == RibbonConnectorCellState.Fail || state == RibbonConnectorCellState.Captured)
                return true;
            else return false;
        }
    }
}
