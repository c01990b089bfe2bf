using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.USBPowerMeter;

using StoredValueCollection = System.Collections.Generic.List<EVTARA.FIT.DotNetCommons.EventArgs<EVTARA.FIT.USBPowerMeter.IReadingValues>>;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Interface for a device interface used by the application for an OPM device.
    /// </summary>
    /// <remarks>
    /// This is used to hide device access details from the layers above the
    /// specific device wrapper.  As such, these properties/methods encompass
    /// the requirements for the application.
    /// </remarks>
    public interface IPowerChekDevice
        : IOPMDevice
    {
        /// <summary>
        /// Gets the number of the selected tip.
        /// Values are 0 to <see cref="StoredTipCapacity"/>.
        /// </summary>
        int SelectedTipIndex { get; }
        ICATCommand<int> SetSelectedTipIndex { get; }

        void BeginInitializeTips();
        bool TipsInitialized { get; }

        /// <summary>
        /// Gets the details of the tips that are stored on the OPM.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyObservableCollection<StoredTip>
            StoredTips { get; }
        ICATCommand<IEnumerable<StoredTip>> SetStoredTips { get; }

        /// <summary>
        /// Gets the number of stored tip entries the OPM is capable of storing.
        /// </summary>
        int StoredTipCapacity { get; }
        
        /// <summary>
        /// gets the label for the physical ORCA.
        /// </summary>
        string Label { get; }

        /// <summary>
        /// gets the unique id for the physical ORCA.
        /// </summary>
        string UniqueID { get; }

        /// <summary>
        /// Gets the date of the manufacturer of the OPM.
        /// </summary>
        DateTime ManufacturingDate { get; }
        ConnectionType ConnectionMode { get; }

        ICATCommand StartScreenCalibration { get; }

        void Reset();
    }
}
