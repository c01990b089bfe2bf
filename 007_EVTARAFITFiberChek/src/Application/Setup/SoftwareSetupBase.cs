/*
 * Base for setup groups whose child pages must share setup-scoped copies of user info, StrataSync
 * info and reporting options. The constructor swaps wrapper or cloned instances into the root
 * Unity container, runs AddChildren so child pages resolve those copies, then puts the original
 * user info and reporting instances back. The StrataSync store wrapper stays registered until the
 * window closes, when CloseImpl re-registers the original. CommitChanges pushes the cloned
 * reporting options and the shared user info store back to their originals, and DoFinalClose
 * disposes the reporting wrapper.
 */
namespace EVTARA.FIT.FiberChek.Application.Setup
{
    using System;
        
    using Unity;
    
    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Applications.Setup;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.FiberChek.Database;
    using EVTARA.FIT.FiberChek.NEW.Settings;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.FiberChek;

    using XmlObjectMapping.TreeSettings;

    public abstract class SoftwareSetupBase : SetupGroup
    {
        private IUserInfoStore _externalUserInfoStore;
        private SoftwareSetupUserInfoStore _setupSharedStore;

        private IStrataSyncInfoStore _externalStrataSyncInfoStore;

        protected IUnityContainer _rootContainer;
        protected IUnityContainer _windowContainer;

        private IReporting _reportingOptionsMaster;
        private IReporting _reportingOptionsClone;
        private SoftwareSetupReportingOptions _reportingOptionsWrapper;

        /// <summary>
        /// Called from the constructor while the setup-scoped instances are registered; anything
        /// resolved here gets the copies rather than the originals.
        /// </summary>
        protected abstract void AddChildren();

        public SoftwareSetupBase(
            IEventScope eventSvc,
            ILoggerFactory loggerFactory,
            IUnityContainer container,
            LocalizedString name)
            : base(
                name,
                eventSvc,
                loggerFactory,
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed)
            )
        {
            _windowContainer = container;
            _rootContainer = container.Root();

            _externalUserInfoStore = _rootContainer.Resolve<IUserInfoStore>();
            _setupSharedStore = new SoftwareSetupUserInfoStore(_externalUserInfoStore);
            // Registering a new instance for the same type replaces the root registration, so
            // children resolving IUserInfoStore during AddChildren receive this shared wrapper.
            _rootContainer.RegisterInstance<IUserInfoStore>(_setupSharedStore);

            _externalStrataSyncInfoStore = _rootContainer.Resolve<IStrataSyncInfoStore>();
            var ssInfoStore = new SoftwareSetupStrataSyncInfoStore(_externalStrataSyncInfoStore);
            _rootContainer.RegisterInstance<IStrataSyncInfoStore>(ssInfoStore);

            _reportingOptionsMaster = _rootContainer.Resolve<IReporting>();
            _reportingOptionsClone = ((ITreeSettingsNode)_reportingOptionsMaster).Clone() as IReporting;
            _reportingOptionsWrapper = new SoftwareSetupReportingOptions(_reportingOptionsClone);
            _rootContainer.RegisterInstance<IReporting>(_reportingOptionsWrapper);

            AddChildren();
            
            // Re-registers the originals right after the children are built, so the rest of the
            // application resolves them again.
            _rootContainer.RegisterInstance<IUserInfoStore>(_externalUserInfoStore);
            _rootContainer.RegisterInstance<IReporting>(_reportingOptionsMaster);
        }

        public override void CommitChanges()
        {
            ((ITreeSettingsNode)_reportingOptionsMaster).CopyFrom((ITreeSettingsNode)_reportingOptionsClone);
            // Runs after the reporting copy so both kinds of edits reach their originals in one
            // commit.
            _setupSharedStore.CommitChanges();
        }

        public event Action FinalClosedEvent;

        protected override void CloseImpl(bool commitChanges)
        {
            try
            {
                base.CloseImpl(commitChanges);

                // Raised only when the base close actually left the group closed.
                if (IsClosed && FinalClosedEvent != null)
                    FinalClosedEvent();
            }
            finally
            {
                // In a finally block so the original StrataSync store is re-registered even if
                // closing or a FinalClosedEvent handler throws.
                _rootContainer.RegisterInstance<IStrataSyncInfoStore>(_externalStrataSyncInfoStore);
            }
        }

        public override void DoFinalClose(bool changesCommitted)
        {
            base.DoFinalClose(changesCommitted);
            // The wrapper is still registered-free at this point; it is disposed only after the
            // base final close has run.
            _reportingOptionsWrapper.Dispose();
        }
    }

}
