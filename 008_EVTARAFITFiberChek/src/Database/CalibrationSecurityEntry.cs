/*
 * Serializable record pairing a microscope's full name with a Base64-encoded password hash string.
 */
using System;

namespace EVTARA.FIT.FiberChek.Database
{
    [Serializable()]
    class CalibrationSecurityEntry
    {
       
        #region Definitions

        public string MicroscopeFCProFullName { get; set; }
        public string PasswordHashBase64 { get; set; }

        #endregion
    }
}
