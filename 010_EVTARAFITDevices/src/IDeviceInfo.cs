/*
 * Read-only descriptive data a device reports; the calibration date may be absent.
 */
using System;

namespace EVTARA.FIT.Devices
{
    public interface IDeviceInfo
    {
        string Model { get; }
        string SerialNumber { get; }
        Version FirmwareVersion { get; }
        DateTime? CalibrationDate { get; }
    }
}
