/*
 * Describes a device that can be synced. It holds the device's identity, hardware and licence
 * details, its firmware version, the time of its last successful sync, and the directories used
 * for import, base and sync files. A pair of methods saves these values to a file and loads them
 * from one.
 */
using System;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncDevice
    {
        string Model { get; set; }
        string SerialNo { get; set; }
        string UniqueID { get; set; }
        string LicenseKey { get; set; }
        string MacAddress { get; set; }
        Version FirmwareVersion { get; set; }
        string HardwareAssembly { get; set; }
        string HardwareVersion { get; set; }
        string ManufacturingDate { get; set; }
        string CalibrationDate { get; set; }
        UserInfo UserInfo { get; set; }
        /// <summary>
        /// Typed as DateTimeOffset, while LatestFirmwareDeployTime below is kept as a plain string.
        /// </summary>
        DateTimeOffset LastSuccessfulSync { get; set; }
        string LatestFirmwareDeployTime { get; set; }

        string ImportDirPath { get; set; }
        string BaseDirPath { get; set; }
        string SyncDirPath { get; set; }

        /// <summary>
        /// Takes no path, unlike readFromFile, which is given one.
        /// </summary>
        void writeToFile();

        void readFromFile(string filePath);

    }
}
