using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    public interface IOPMDeviceInterface : IDeviceInterface, IDisposable
    {
        /// <summary>
        /// Tells the host device (CMI) that it needs to handle unlocking this device.
        /// </summary>
        bool PerformUnlock { get; }

        /// <summary>
        /// Tells whether this device is an ORCA or not. Some logic treats ORCAs different than other devices.
        /// </summary>
        bool IsORCA { get; }

        /// <summary>
        /// Tells whether this device is an OLP-87 or not.
        /// </summary>
        bool IsOLP87 { get; }
        
        string SerialNumber { get; set; }
        
        /// <summary>
        /// Event that's fired when the host device object reconnects to the device adapter after a communication interruption.
        /// </summary>
        event EventHandler Reconnected;

        /// <summary>
        /// Fired if some irregularity in the input processing thread occurs.
        /// </summary>
        event EventHandler<ExceptionEventArgs> InputProcException;

        /// <summary>
        /// Fired if some irregularity in the output processing thread occurs.
        /// </summary>
        event EventHandler<ExceptionEventArgs> OutputProcException;

        /// <summary>
        /// A device IO stream for the device to connect on when the PowerMeter code determines a connection should exist.
        /// </summary>
        /// <param name="ioStream"></param>
        void Reconnect(IDeviceIOStream ioStream);
    }
}
