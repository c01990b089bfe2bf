using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.DotNetCommons;


namespace EVTARA.FIT.FiberChek.Application.OPM
{
	/// <summary>
	/// Interface for objects that provide an interface to OPM devices.
	/// </summary>
	public interface IOPMDevice
        : IDiscoverable,
          INotifyPropertyChanged
	{
		ICATCommand Initialize { get; }
		/// <summary>
		/// Gets a value indicating whether the device is initialized.
		/// </summary>
		bool IsInitialized { get; }

		bool IsUnlocked { get; }

		ICATCommand TryUnlock { get; }

        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        EVTARA.FIT.USBPowerMeter.DeviceType DeviceType { get; }

        /// <summary>
        /// Gets the raw device serial number.
        /// </summary>
        byte[] SerialNumber { get; }

        /// <summary>
        /// Gets the device serial number in a string format.
        /// </summary>
        string SerialNumberString { get; }

        /// <summary>
        /// Gets a unique representation of the properties of the device;
        /// for ORCA, this is the ORCA "atomic ID".
        /// </summary>
        string UniqueID { get; }

        /// <summary>
        /// Returns the current firmware version of the OPM, or null if unknown.
        /// </summary>
        System.Version CurrentFirmwareVersion { get; }
        /// <summary>
        /// Returns the latest firmware version of the OPM, or null if unknown.
        /// </summary>
        System.Version LatestFirmwareVersion { get; }

        /// <summary>
        /// Retrieves info from the connected device
        /// </summary>
        IDeviceInfo GetDeviceInfo();

        /// <summary>
        /// Gets or sets the interval between taking measurements.
        /// </summary>
        /// <remarks>
        /// This value is used to throttle measurement transmission to the event.
        /// </remarks>
        double ReadingInterval { get; set; }

        /// <summary>
        /// Event that is raised when a reading is received from the device.
        /// </summary>
        event Action<IReadingValues> ReadingRecieved;
        /// <summary>
        /// Gets a value indicating the most current measurement received from the device.
        /// </summary>
        FormattedReadingValue CurrentFormattedReading { get; }

        /// <summary>
        /// Gets a value indicating the most current measurement received from the device.
        /// </summary>
        IReadingValues CurrentReadingValues { get; }

        ICATCommand StartReadings { get; }
        ICATCommand StopReadings { get; }

        /// <summary>
        /// Gets the current power measurement units.
        /// </summary>
        PowerUnits Units { get; }
        ICATCommand<PowerUnits> SetUnits { get; }
		ICATCommand SetReference { get; }

		/// <summary>
		/// Gets the current measurement wavelength.
		/// </summary>
		int Wavelength { get; }
        ICATCommand<int> SetWavelength { get; }
        ICATCommand<bool> SetIsAutoWavelengthMode { get;  }
        /// <summary>
        /// Determines if the OPM is in AutoWavelengthMode
        /// </summary>
        bool IsAutoWavelengthMode { get; }
		
        /// <summary>
        /// Returns the complete collection of wavelengths stored in the OPM.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyObservableCollection<StoredWavelength> StoredWavelengthInfo { get; }
        ICATCommand<IEnumerable<StoredWavelength>> UpdateWavelengthInfo { get; }
        System.Collections.ObjectModel.ReadOnlyObservableCollection<int> StoredWavelengths { get; }
        ICATCommand<IEnumerable<int>> AddStoredWavelengths { get; }
        ICATCommand<IEnumerable<int>> RemoveStoredWavelengths { get; }
		
        /// <summary>
		/// Gets the number of readings currently stored in the OPM.
		/// </summary>
		int GetStoredReadingCount();
		/// <summary>
		/// Gets all of the readings stored in the OPM.
		/// </summary>
		IEnumerable<IReadingValues> GetStoredReadings();

        ICATCommand ClearStoredReadings { get; }

		/// <summary>
		/// Event that occurs when a measurement is stored by the OPM.
		/// </summary>
		event EventHandler<EventArgs<IReadingValues>> ValueStored;
        /// <summary>
        /// Event that occurs when measured values are deleted from the stored values
        /// in the OPM.
        /// </summary>
		event EventHandler ValueDeleted;

		/// <summary>
		/// Event that occurs when the OPM button is pressed.
		/// </summary>
		event EventHandler ButtonPressed;

		/// <summary>
		/// Event that occurs when the OPM button is held.
		/// </summary>
		event EventHandler ButtonHeld;

		/// <summary>
		/// Gets the measurement threshold.
		/// </summary>
		double Threshold { get; }
		/// <summary>
		/// Command to set the measurement threshold.
		/// </summary>
		ICATCommand<double> SetThreshold { get; }

        /// <summary>
        /// Returns a value indicating whether the OPM is in Perm Power Mode.
        /// </summary>
        bool IsPermPowerMode { get; }
        /// <summary>
        /// Command to configure the device to enter or exit Perm Power Mode.
        /// </summary>
        ICATCommand<bool> SetPermPowerMode { get; }
        object ConnectionPathID { get; }
        bool IsConnected { get; }
        string DisplayName { get; }
        OPMFirmwareResult UpdateFirmware();

        /// <summary>
        /// Returns the number of allowable stored wavelengths for this device.
        /// </summary>
        int MaxAllowableStoredWavelengths { get; }

        /// <summary>
        /// Returns true when the screen on the device is or should be frozen during a reading
        /// </summary>
        bool AreReadingsFrozen { get; }

    }
}
