namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Interface for black box that will prompt user for a password to use
    /// and return the MD5 hash of that password as a Base64 encoded string.
    /// </summary>
    public interface IAddPasswordProtection
    {
        bool GetPassword(string messageText, out string passwordMD5HashBase64);
    }
}
