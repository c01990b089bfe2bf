using System;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST;

using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.FiberChek.Application
{
    class AppUtils
    {
        /// <summary>
        /// Writes the common metadata associated with all files saved by
        /// this application into the destination dictionary.
        /// </summary>
        /// <param name="fileType">Type of information contained in the file</param>
        /// <param name="userInfo">Information about the person performing the activity</param>
        /// <param name="gps">GPS location where activity performed</param>
        /// <param name="checksum">Checksum value of the file to store in the destination dictionary.  If null then key/value is not added.</param>
        /// <param name="dest">Destination dictionary to receive the metadata</param>
        /// <exception cref="ArgumentNullException"/>
        public static void WriteCommonMetadata(string fileType, IUserInfo userInfo, string gps, string checksum, StrataSyncDevice device, IPropertyMap dest)
        {
            WriteCommonMetadata(fileType, userInfo, System.DateTime.Now, gps, checksum, device, dest);
        }

        /// <summary>
        /// Writes the common metadata associated with all files saved by
        /// this application into the destination dictionary.If the current
        /// time is not available use this version of the method therefore
        /// defaulting the 'timestamp' parameter.
        /// </summary>
        /// <param name="fileType">Type of information contained in the file</param>
        /// <param name="userInfo">Information about the person performing the activity</param>
        /// <param name="dest">Destination dictionary to receive the metadata</param>
        /// <exception cref="ArgumentNullException"/>
        public static void WriteCommonMetadata(string fileType, IUserInfo userInfo, StrataSyncDevice device, IPropertyMap dest)
        {
            string gps = "NA,NA,NA";
            string checksum = "";
            WriteCommonMetadata(fileType, userInfo, System.DateTime.Now, gps, checksum, device, dest);
        }

        /// <summary>
        /// Writes the common metadata associated with all files saved by
        /// this application into the destination dictionary.
        /// </summary>
        /// <param name="fileType">Type of information contained in the file</param>
        /// <param name="userInfo">Information about the person performing the activity</param>
        /// <param name="timestamp">timestamp of when the data was recorded</param>
        /// <param name="gps">GPS location where activity performed</param>
        /// <param name="checksum">Checksum value of the file to store in the destination dictionary.  If null then key/value is not added.</param>
        /// <param name="dest">Destination dictionary to receive the metadata</param>
        /// <exception cref="ArgumentNullException"/>
        public static void WriteCommonMetadata(string fileType, IUserInfo userInfo, System.DateTime timestamp, string gps, string checksum, StrataSyncDevice device, IPropertyMap dest)
        {
            dest.SetString("Version", "1.0.0.0");
            dest.SetString("FileType", fileType);
            dest.SetString("CompanyName", (userInfo != null ? userInfo.Company : ""));
            dest.SetString("CompanyAddress", (userInfo != null ? userInfo.Address : ""));
            dest.SetString("OperatorName", (userInfo != null ? userInfo.Operator : ""));
            dest.SetString("OperatorID", (userInfo != null ? userInfo.OperatorID : ""));
            dest.SetString("Customer", (userInfo != null ? userInfo.Customer : ""));
            dest.SetString("Location", (userInfo != null ? userInfo.Location : ""));
            dest.SetString("JobID", (userInfo != null ? userInfo.JobID : ""));
            dest.SetString("JobComments", (userInfo != null ? userInfo.JobComments : ""));
            dest.SetString("CableID", (userInfo != null ? userInfo.CableID : ""));
            dest.SetString("ConnectorID", (userInfo != null ? userInfo.ConnectorID : ""));
            dest.SetString("FiberID", (userInfo != null ? userInfo.FiberID.ToString() : ""));
            dest.SetDate("Timestamp", timestamp.ToDateTimeOffset());
            dest.SetString("GPSLocation", gps);

            if (checksum != null)
            {
                dest.SetString("FileID", checksum);
            }

            dest.SetString("DeviceModel", device.Model);
            dest.SetString("DeviceSerialNo", device.SerialNo);
            dest.SetString("DeviceUniqueID", device.UniqueID);
            dest.SetString("DeviceHardwareAsm", device.HardwareAssembly);
            dest.SetString("DeviceHardwareVer", device.HardwareVersion);
            string firmwareVer = (device.FirmwareVersion != null ? device.FirmwareVersion.ToString() : "NA");
            dest.SetString("DeviceFirmwareVer", firmwareVer);
        }

    }
}
