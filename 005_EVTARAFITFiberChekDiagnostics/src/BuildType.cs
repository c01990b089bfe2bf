/*
 * Lists five build kinds; Release is 0, the default value, and X is 4.
 */
namespace EVTARA.FIT.FiberChek.Diagnostics
{
    public enum BuildType
    {
        Release,
        RC,
        Beta,
        Alpha,
        X
    }
}
