namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// REST response success or failure
    /// </summary>
    public enum ResponseType
    {
        Success,
        Failure
    }
}
