namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Interface for black box that determines user password login
    /// </summary>
    public interface IVerifyPassword
    {
        bool DoVerify(string passwordMD5HashBase64, string messageText);
    }
}
