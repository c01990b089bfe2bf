/*
 * Describes a PACU device by its identity, hardware and connection details. It also gives firmware
 * versions with an update call, reset, battery readings, and auto-off times for battery and
 * external power.
 */
namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using System;
    using System.ComponentModel;

    using ORCA;
    using SmartClassFiber;
    using Communication;
    #endregion Using Directives

    /// <summary>
    /// Interface for a PACU device.
    /// </summary>
    public interface IPacuDevice
        : INotifyPropertyChanged
    {
        string DisplayName { get; }
        string SerialNumber { get; }
        string Label { get; }
        string HardwareVersion { get; }
        string HardwareAssembly { get; }
        ConnectionType ConnectionType { get; }

        Version CurrentFirmwareVersion { get; }
        Version LatestFirmwareVersion { get; }
        FirmwareResult UpdateFirmware();

        void Reset();

        /// <summary>
        /// A plain int, unlike the nullable percent on the ORCA device. BatteryStatus is the ORCA
        /// enum, reached through the using directive inside this namespace.
        /// </summary>
        int BatteryLevel { get; }
        double BatteryLevelVolts { get; }
        BatteryStatus? BatteryStatus { get; }

        AutoOffTime? AutoOffOnBattery { get; set; }
        AutoOffTime? AutoOffOnPower { get; set; }
    }
}
