/*
 * Lists the states an asset can be reported in, from in service through repair and loan to sold,
 * lost or stolen.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum AssetStatus
    {
        ACTIVE,
        BROKEN,
        CALIBRATION,
        RETIRED,
        LOANED,
        STOLEN,
        LOST,
        SOLD,
        REPAIR,
        SPARE,
        CONTRACTOR
    }
}
