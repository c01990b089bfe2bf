namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// A device that FiberChekMOBILE may only use with its licence (FCMobile) activated.
    /// </summary>
    public interface IFCMLicensable
    {
        bool IsLicensed { get; }
    }
}
