/*
 * Defines two setup groups for the software setup window, both closing on the same pair of
 * setup-window close events. BluetoothSetup contributes a titled page with nothing to save.
 * MicroscopeSetup lets the page edit a clone of the injected microscope settings, and copies that
 * clone back onto the live settings only when CommitChanges runs.
 */
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;

using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class BluetoothSetup : SetupGroup
    {
        public BluetoothSetup(IEventScope eventSvc, ILoggerFactory loggerFactory)
            : base(
                new LocalizedString("Bluetooth"),
                eventSvc,
                loggerFactory,
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed)
            )
        {
        }

        /// <summary>
        /// Intentionally empty: the Bluetooth group holds no edited state of its own, so committing
        /// has nothing to write.
        /// </summary>
        public override void CommitChanges()
        {
        }
    }

    // Microscope
    public class MicroscopeSetup : SetupGroup
    {
        private IMicroscope _micSettings;
        private IMicroscope _currMicSettings;

        public MicroscopeSetup(
            IEventScope eventSvc,
            ILoggerFactory loggerFactory,
            IMicroscope micSettings)
            : base(
                new LocalizedString("Microscope"),
                eventSvc,
                loggerFactory,
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed)
            )
        {
            _micSettings = micSettings;
            // The page binds to this clone, so edits stay off the live settings until
            // CommitChanges and are simply dropped if the setup closes without committing.
            _currMicSettings = MiscUtils.Cast<ITreeSettingsNode>(_micSettings).Clone() as IMicroscope;
        }

        /// <summary>
        /// Copies every edited value from the clone onto the original settings node, which keeps
        /// the same object reference other code already holds.
        /// </summary>
        public override void CommitChanges()
        {
            ((ITreeSettingsNode)_micSettings).CopyFrom((ITreeSettingsNode)_currMicSettings);
        }

        /// <summary>
        /// Returns the working clone, not the live settings, so bindings see uncommitted edits.
        /// </summary>
        public IMicroscope MicroscopeSettings
        {
            get
            {
                return _currMicSettings;
            }
        }
    }
}
