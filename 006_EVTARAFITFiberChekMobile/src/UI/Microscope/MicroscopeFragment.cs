/*
 * Hosts the live fiber microscope screen and connects its buttons to the microscope controls and
 * the quick-test inspection workflow. OnCreate resolves the shared services and subscribes to
 * report-archive and app activation events, and OnDestroy removes those subscriptions.
 * OnCreateView builds the view, binds the live controls and calls OnWorkflowChanged.
 * OnWorkflowChanged attaches to a quick-test workflow and rebinds the top bars for Freeze or Test
 * mode, then UpdateViews switches between the live image and the inspected result. OnDestroyView
 * undoes the view bindings and deactivates the workflow. Selector dialogs change calibration,
 * profile and connector, and the report handlers show progress, the report viewer and a status
 * dialog.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.App;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Mobile.FiberView;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons.Threading;
using Unity;
using System.Linq;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Mobile.UI.Microscope
{
    public class MicroscopeFragment : Fragment
    {
        private IUnityContainer _container;
        private IInspectionWorkflowManager _workflowManager;
        private IInspectionWorkflow _activeWorkflow;
        private IQuickTestWorkflow _quickTestWorkflow;
        private IMPCSelector _mpcSelector;
        private ILiveMicroscopeControls _liveMicControls;
        private IVideoSource _videoSource;
        /// <summary>
        /// Token for the ReportArchived handler. It and _handlerToken2, which is for
        /// ReportArchiveStarted, are removed in OnDestroy so the event scope stops calling into
        /// this fragment.
        /// </summary>
        private IAddHandlerToken _handlerToken;
        private IAddHandlerToken _handlerToken2;

        /// <summary>
        /// Posted when an archive starts and dismissed when it finishes. It stays unset when the
        /// current result is a connector test.
        /// </summary>
        private BusyItem _reportBusyItem;
        private INotificationService _noteSvc;
        private MicroscopeView _view;
        private static ILogger Logger = LoggingService.GetLogger(typeof(MicroscopeFragment));
        // NOTE: PropertyBinders are not cleaned up automatically at resume, so keep strong references here to avoid GC'ing
        //       Java objects referenced by the ManagedPeer
        private List<Object> _keepAliveRefs;
        /// <summary>
        /// Two-way binders between a Dolphin2 microscope and the inspected document model. They are
        /// disposed and cleared before each rebind and whenever Test mode returns to live, so
        /// binders never stack up.
        /// </summary>
        private IList<IDisposable> _docModelBindings;
        /// <summary>
        /// Most recent selector dialog. Each button click replaces it, and OnDestroyView dismisses
        /// whatever is still referenced.
        /// </summary>
        private ItemSelectorDialog _dialog;
        /// <summary>
        /// Static, so every instance shares it. It is set only when deactivation actually turned an
        /// active workflow off, so reactivation re-enables only what this code disabled.
        /// </summary>
        private static bool _workflowWasActive = false;

        /// <summary>
        /// Runs once per fragment lifetime, before any view exists. Every subscription made here
        /// has a matching removal in OnDestroy.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _container = Application.Current.Container;
            _workflowManager = _container.Resolve<IInspectionWorkflowManager>();
            _mpcSelector = _container.Resolve<IMPCSelector>();
            _videoSource = _container.Resolve<IVideoSource>();
            _liveMicControls = _container.Resolve<ILiveMicroscopeControls>();
            _noteSvc = _container.Resolve<INotificationService>();
            var eventscope = _container.Resolve<IEventScope>();
            var reportFileEvent = eventscope.GetEvent<string>(EventIDs.Window.ReportArchived);
            _handlerToken = reportFileEvent.AddHandler(OnReportArchived);
            var reportStartEvent = eventscope.GetEvent(EventIDs.Window.ReportArchiveStarted);
            _handlerToken2 = reportStartEvent.AddHandler(OnReportArchiveStarted);
            var uiApp = UIApp.Current;
            uiApp.AppActivated += uiApp_AppActivated;
            uiApp.AppDeactivated += uiApp_AppDeactivated;
            _keepAliveRefs = new List<Object>();
            // Created here rather than in OnCreateView so the lists exist before the first view is
            // built.
            _docModelBindings = new List<IDisposable>();
        }

        /// <summary>
        /// Removes the event handlers and app activation handlers. Otherwise those long-lived
        /// sources would keep calling a destroyed fragment.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            _handlerToken.RemoveHandler();
            _handlerToken2.RemoveHandler();
            var uiApp = UIApp.Current;
            uiApp.AppActivated -= uiApp_AppActivated;
            uiApp.AppDeactivated -= uiApp_AppDeactivated;
        }

        /// <summary>
        /// Builds a fresh view each time it is called. The workflow manager subscription made here
        /// is removed in OnDestroyView, so the two calls must stay paired.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = new MicroscopeView(inflater.Context);
            _workflowManager.PropertyChanged += new PropertyChangedEventHandler(workflowMgr_PropertyChanged);
            var fiberView = _view.FiberView;
            var live = _view.TopBarLive;
            var inspected = _view.TopBarInspected;
            var bottom = _view.BottomBar;

            fiberView.VideoSource = _videoSource;
            fiberView.ShowLiveMicroscopeView();
            fiberView.LiveMicroscopeControls = _liveMicControls;
            fiberView.LiveFocusMetricsSource = _mpcSelector as IFocusMetricsSource;
            // The Mag button shows as selected only while the live magnification is High, through
            // MagToBool.
            live.MagBtn.SetCommandBinding(_liveMicControls, "ToggleMagnification");
            live.MagBtn.SetSelectionBinding(_liveMicControls, "Magnification", MagToBool);
            // The argument is computed when the command runs, so each press asks for the opposite
            // of the current auto-center state.
            live.AutoCenterBtn.SetCommandBinding(_liveMicControls, "SetIsAutoCenterOn", GetAutoCenterCmdArg);
            live.AutoCenterBtn.SetSelectionBinding(_liveMicControls, "IsAutoCenterOn", ObjectToBool);
            live.FocusBtn.SetCommandBinding(_liveMicControls, "RunAutoFocus");
            inspected.FocusBtn.SetCommandBinding(_liveMicControls, "RunAutoFocus");
            bottom.ProfileBtn.Click += profileBtn_Click;
            bottom.TipBtn.Click += tipBtn_Click;
            bottom.ConnectorBtn.Click += connectorBtn_Click;

            // Hidden until a Test-mode result is inspected. UpdateViews shows it.
            bottom.ResultTable.Visibility = ViewStates.Invisible;

            // Bind View element visibility to supported Commands
            _keepAliveRefs.Add(new PropertyBinder(_mpcSelector, "SetSelectedConnector.IsSupported", bottom.ConnectorBtn,
                    "Visibility", PropertyBinderMode.Push, boolToVisibility, null, null, ThreadMarshallerService.GetThreadMarshaller()));
            // Push mode sends changes only from the command's IsSupported flag to the button's
            // Visibility, through the thread marshaller.
            _keepAliveRefs.Add(new PropertyBinder(_liveMicControls, "RunAutoFocus.IsSupported", live.FocusBtn,
                    "Visibility", PropertyBinderMode.Push, boolToVisibility, null, null, ThreadMarshallerService.GetThreadMarshaller()));
            _keepAliveRefs.Add(new PropertyBinder(_liveMicControls, "RunAutoFocus.IsSupported", inspected.FocusBtn,
                    "Visibility", PropertyBinderMode.Push, boolToVisibility, null, null, ThreadMarshallerService.GetThreadMarshaller()));

            // Applies the currently selected workflow immediately, because the manager's
            // PropertyChanged only reports later changes.
            OnWorkflowChanged();
            return _view;
        }

        /// <summary>
        /// Converts a supported flag into a visibility. Null or any non-Boolean value gives
        /// Invisible, so an unknown support state hides the button while it keeps its layout space.
        /// </summary>
        private Object boolToVisibility(Object boolean)
        {
            if (boolean != null && boolean is Boolean)
            {
                return ((Boolean)boolean) ? ViewStates.Visible : ViewStates.Invisible;
            }
            return ViewStates.Invisible;
        }

        /// <summary>
        /// Clears every command and selection binding that OnCreateView and the Bind methods may
        /// have set, including ones the current mode never bound. The old buttons then stop driving
        /// the services.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            var fiberView = _view.FiberView;
            var live = _view.TopBarLive;
            var inspected = _view.TopBarInspected;
            var bottom = _view.BottomBar;

            if (_dialog != null)
            {
                _dialog.Dismiss();
                _dialog = null;
            }

            fiberView.VideoSource = null;
            fiberView.LiveMicroscopeControls = null;
            fiberView.LiveFocusMetricsSource = null;
            live.TestBtn.ClearCommandBinding();
            live.FreezeBtn.ClearCommandBinding();
            live.SaveBtn.ClearCommandBinding();
            live.MagBtn.ClearCommandBinding();
            live.MagBtn.ClearSelectionBinding();
            live.AutoCenterBtn.ClearCommandBinding();
            live.AutoCenterBtn.ClearSelectionBinding();
            live.FocusBtn.ClearCommandBinding();
            inspected.LiveBtn.ClearCommandBinding();
            inspected.SaveBtn.ClearCommandBinding();
            inspected.MagBtn.ClearCommandBinding();
            inspected.MagBtn.ClearSelectionBinding();
            inspected.OverlaysBtn.ClearCommandBinding();
            inspected.OverlaysBtn.ClearSelectionBinding();
            inspected.FocusBtn.ClearCommandBinding();

            // Clear DocumentModel tied to TableLayout
            bottom.ResultTable.InspectionResult = null;

            // Removal works even with a new delegate instance, because delegate equality compares
            // target and method.
            _workflowManager.PropertyChanged -= new PropertyChangedEventHandler(workflowMgr_PropertyChanged);
            if (_quickTestWorkflow != null)
            {
                _quickTestWorkflow.PropertyChanged -= new PropertyChangedEventHandler(workflow_PropertyChanged);
                _quickTestWorkflow.ReportProgressUpdated -= workflow_ReportProgressUpdated;
                // The workflow is deactivated and dropped here, so the next OnWorkflowChanged
                // subscribes again and sets IsActive back to true.
                _quickTestWorkflow.IsActive = false;
            }
            _quickTestWorkflow = null;
        }

        /// <summary>
        /// Returns the opposite of the current auto-center state. For example, true gives false. An
        /// unknown (null) state gives false.
        /// </summary>
        private bool GetAutoCenterCmdArg()
        {
            if (_liveMicControls != null && _liveMicControls.IsAutoCenterOn.HasValue)
            {
                return !_liveMicControls.IsAutoCenterOn.Value;
            }
            return false;
        }

        /// <summary>
        /// True only for a boxed MagnificationType.High. Any other value, including null, gives
        /// false.
        /// </summary>
        private static Boolean MagToBool(Object obj)
        {
            return obj is MagnificationType && (MagnificationType)obj == MagnificationType.High;
        }

        private static Boolean ObjectToBool(Object obj)
        {
            // True only for a boxed true. Null and non-Boolean values give false.
            return obj is Boolean && (Boolean)obj;
        }

        #region Event Handlers

        /// <summary>
        /// IsLive and IsInspected changes post UpdateViews asynchronously to the UI thread. A Mode
        /// change rebinds the buttons right away, and only while the tracked quick-test workflow is
        /// the selected one. A Mode change does not refresh the views.
        /// </summary>
        protected virtual void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsLive":
                case "IsInspected":
                    UIApp.BeginInvokeOnUIThread(new Action(UpdateViews));
                    break;
                case "Mode":
                    if (IsQuickTestWorkflow)
                    {
                        if (UIApp.IsMainThread())
                        {
                            BindToQuickTestWorkflow();
                        }
                        else
                        {
                            UIApp.InvokeOnUIThread(new Action(BindToQuickTestWorkflow));
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Only a SelectedWorkflow change matters. It is handled on the UI thread because it
        /// touches views.
        /// </summary>
        protected virtual void workflowMgr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedWorkflow")
            {
                if (UIApp.IsMainThread())
                {
                    OnWorkflowChanged();
                }
                else
                {
                    Activity.RunOnUiThread(new Action(OnWorkflowChanged));
                }
            }
        }

        /// <summary>
        /// Subscribes to a quick-test workflow only while none is tracked, so repeated calls never
        /// add duplicate handlers. If the selected workflow is not a quick-test one, the tracked
        /// workflow is kept but IsQuickTestWorkflow becomes false. UpdateViews then changes only
        /// the Sidewinder flag.
        /// </summary>
        private void OnWorkflowChanged()
        {

            _activeWorkflow = _workflowManager.SelectedWorkflow;
            if (_activeWorkflow is IQuickTestWorkflow)
            {
                if (_quickTestWorkflow == null)
                {
                    _quickTestWorkflow = _activeWorkflow as IQuickTestWorkflow;
                    _quickTestWorkflow.PropertyChanged += new PropertyChangedEventHandler(workflow_PropertyChanged);
                    _quickTestWorkflow.ReportProgressUpdated += workflow_ReportProgressUpdated;
                    _quickTestWorkflow.IsActive = true;
                }
                BindToQuickTestWorkflow();
            }
            UpdateViews();
        }

        /// <summary>
        /// Freeze gets the capture bindings, and every other mode gets the Test bindings.
        /// </summary>
        private void BindToQuickTestWorkflow()
        {
            if (_quickTestWorkflow.Mode == QuickTestMode.Freeze)
            {
                BindToFreezeMode();
            }
            else
            {
                BindToTestMode();
            }
        }

        /// <summary>
        /// In Freeze mode the live bar's Freeze button captures and the Test button is unbound. On
        /// the inspected bar, Mag is disabled but still reflects the live microscope magnification,
        /// and Overlays is disabled and unbound. Both Save buttons pass a null string to SaveImage.
        /// </summary>
        private void BindToFreezeMode()
        {
            _view.TopBarLive.IsCaptureWorkflow = true;
            _view.TopBarLive.TestBtn.ClearCommandBinding();
            _view.TopBarLive.FreezeBtn.SetCommandBinding(_quickTestWorkflow, "Capture");
            _view.TopBarLive.SaveBtn.SetCommandBinding<String>(_quickTestWorkflow, "SaveImage", () => null);
            _view.TopBarInspected.MagBtn.Enabled = false;
            _view.TopBarInspected.MagBtn.ClearCommandBinding();
            _view.TopBarInspected.MagBtn.SetSelectionBinding(_liveMicControls, "Magnification", MagToBool);
            _view.TopBarInspected.OverlaysBtn.Enabled = false;
            _view.TopBarInspected.OverlaysBtn.ClearCommandBinding();
            _view.TopBarInspected.OverlaysBtn.ClearSelectionBinding();
            _view.TopBarInspected.LiveBtn.SetCommandBinding(_quickTestWorkflow, "GoLive");
            _view.TopBarInspected.SaveBtn.SetCommandBinding<String>(_quickTestWorkflow, "SaveImage", () => null);
        }

        /// <summary>
        /// In Test mode the live bar runs TestFiber, and its Save button passes the constant false
        /// to SaveReport. The inspected bar's Mag and Overlays buttons follow nested paths into the
        /// workflow's EndfaceDocumentModel. The inspected Save button supplies null through a
        /// function.
        /// </summary>
        private void BindToTestMode()
        {
            _view.TopBarLive.IsCaptureWorkflow = false;
            _view.TopBarLive.FreezeBtn.ClearCommandBinding();
            _view.TopBarLive.TestBtn.SetCommandBinding(_quickTestWorkflow, "TestFiber");
            _view.TopBarLive.SaveBtn.SetCommandBinding(_quickTestWorkflow, "SaveReport", false);
            _view.TopBarInspected.MagBtn.Enabled = true;
            _view.TopBarInspected.MagBtn.SetCommandBinding(_quickTestWorkflow, "EndfaceDocumentModel.ToggleMagnification");
            _view.TopBarInspected.MagBtn.SetSelectionBinding(_quickTestWorkflow, "EndfaceDocumentModel.Magnification", MagToBool);
            _view.TopBarInspected.OverlaysBtn.Enabled = true;
            _view.TopBarInspected.OverlaysBtn.SetCommandBinding(_quickTestWorkflow, "EndfaceDocumentModel.ToggleShowOverlays");
            _view.TopBarInspected.OverlaysBtn.SetSelectionBinding(_quickTestWorkflow, "EndfaceDocumentModel.ShowOverlays", ObjectToBool);
            _view.TopBarInspected.LiveBtn.SetCommandBinding(_quickTestWorkflow, "GoLive");
            _view.TopBarInspected.SaveBtn.SetCommandBinding<String, String>(_quickTestWorkflow, "SaveReport", () => null);
        }

        /// <summary>
        /// Uses reference equality, so it is true only while the selected workflow is the instance
        /// this fragment subscribed to.
        /// </summary>
        private Boolean IsQuickTestWorkflow
        {
            get
            {
                return _activeWorkflow != null && _activeWorkflow == _quickTestWorkflow;
            }
        }

        private Boolean IsFreezeMode
        {
            get
            {
                return (IsQuickTestWorkflow && _quickTestWorkflow.Mode == QuickTestMode.Freeze);
            }
        }

        private Boolean IsTestMode
        {
            get
            {
                return (IsQuickTestWorkflow && _quickTestWorkflow.Mode == QuickTestMode.Test);
            }
        }

        /// <summary>
        /// Recomputes the Sidewinder flag on every call, whatever the mode. It then picks the live
        /// or inspection display from the workflow state. When no quick-test workflow is selected,
        /// nothing else changes.
        /// </summary>
        protected virtual void UpdateViews()
        {
            if (_mpcSelector.SelectedMicroscope is SCFMicroscope && (_mpcSelector.SelectedMicroscope as SCFMicroscope).DolphinDevHost.HardwareType == DolphinHardwareType.Sidewinder)
            {
                _view.IsSidewinder = true;
            }
            else
            {
                _view.IsSidewinder = false;
            }
            if (IsFreezeMode)
            {
                // In Freeze mode, IsLive alone decides between the live stream and the frozen
                // document model.
                if (_quickTestWorkflow.IsLive)
                {
                    _view.IsLive = true;
                    _view.FiberView.ShowLiveMicroscopeView();
                }
                else
                {
                    _view.IsLive = false;
                    _view.FiberView.ShowInspectionView(_quickTestWorkflow.EndfaceDocumentModel);
                }
            }
            else if (IsTestMode)
            {
                // In Test mode an inspected result shows its document model and result table.
                // Before that, it binds the microscope to that model.
                if (_quickTestWorkflow.IsInspected)
                {
                    TryBindMicToDocModel(_quickTestWorkflow);
                    _view.IsLive = false;
                    _view.FiberView.ShowInspectionView(_quickTestWorkflow.EndfaceDocumentModel);
                    _view.BottomBar.ResultTable.DocumentModel = _quickTestWorkflow.EndfaceDocumentModel;
                    _view.BottomBar.ResultTable.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Going back to live releases the microscope bindings and clears the table, so
                    // no old result stays attached.
                    foreach (var docModelBinding in _docModelBindings)
                    {
                        docModelBinding.Dispose();
                    }
                    _docModelBindings.Clear();
                    _view.FiberView.ShowLiveMicroscopeView();
                    _view.IsLive = true;
                    _view.BottomBar.ResultTable.InspectionResult = null;
                    _view.BottomBar.ResultTable.DocumentModel = null;
                    _view.BottomBar.ResultTable.Visibility = ViewStates.Invisible;
                }
            }
        }

        /// <summary>
        /// Disposes the previous bindings first, so repeated calls for the same result never stack
        /// binders. New binders are made only for an SCF microscope with Dolphin2 hardware and a
        /// non-null document model. In every other case the list is left empty.
        /// </summary>
        protected void TryBindMicToDocModel(IQuickTestWorkflow workflow)
        {
            foreach (var docModelBinding in _docModelBindings)
            {
                docModelBinding.Dispose();
            }
            _docModelBindings.Clear();
            SCFMicroscope micro = null;
            IEndfaceDocumentModel docModel = workflow.EndfaceDocumentModel;
            micro = workflow.MPCSelector.SelectedMicroscope as SCFMicroscope;

            if (micro == null || micro.DolphinDevHost.HardwareType != DolphinHardwareType.Dolphin2 || docModel == null)
            {
                return;
            }
            OverlayMode? overlays = micro.TestedImageOverlays;
            // Keeps the microscope's magnification and the document model's magnification in step
            // in both directions.
            PropertyBinder magBinder =
                new PropertyBinder(micro, "Magnification", docModel, "Magnification", PropertyBinderMode.TwoWay);

            // Converts the microscope's OverlayMode to the model's ShowOverlays flag: None gives
            // false and any other mode gives true. Non-OverlayMode values give null.
            Func<object,object> forwardOverlay = new Func<object,object>(mode =>
            {
                if (mode is OverlayMode)
                {
                    return ((OverlayMode)mode) != OverlayMode.None;
                }
                return null;
            } );

            // Converts back from the flag: true gives Rings and false gives None. For example, a
            // microscope mode other than Rings shows as true, and after the user turns overlays
            // off and on again it becomes Rings.
            Func<object,object> inverseOverlay = new Func<object,object>(b =>
            {
                if ( b is bool)
                {
                    return ((bool)b)? OverlayMode.Rings : OverlayMode.None;
                }
                return null;
            } );

            // The forward and inverse converters above are passed here so the TwoWay binding can
            // translate between the OverlayMode and Boolean properties in both directions.
            PropertyBinder overlayBinder = new PropertyBinder(micro, "TestedImageOverlays", docModel, "ShowOverlays", PropertyBinderMode.TwoWay, forwardOverlay, inverseOverlay);

            _docModelBindings.Add(magBinder);
            _docModelBindings.Add(overlayBinder);
        }

        #endregion

        #region MPC Setting Dialog

        /// <summary>
        /// The calibrations are copied into an array so the index the dialog returns maps to the
        /// same items the names came from. The initial selection comes from IndexOf on the live
        /// collection. A negative index from the dialog changes nothing.
        /// </summary>
        private void tipBtn_Click(Object sender, EventArgs e)
        {
            var cals = _mpcSelector.AvailableCalibrations.ToArray();
            var calNames = (from c in cals select c.Name).ToArray();
            var selectedIndex = _mpcSelector.AvailableCalibrations.IndexOf(_mpcSelector.SelectedCalibration);
            // ReSharper disable once SuggestVarOrType_SimpleTypes
            Action<int> selectedHandler = (i) =>
            {
                if (i >= 0)
                {
                    _mpcSelector.SetSelectedCalibration.Execute(cals[i]);
                }
            };
            _dialog = new ItemSelectorDialog(calNames, selectedIndex, "TIP".Localize(), 2130837674, "None available".Localize(), selectedHandler);
            _dialog.Show(this);
        }

        /// <summary>
        /// Works the same way as the tip dialog, but for profiles. The chosen profile is applied
        /// through the SetSelectedProfile command.
        /// </summary>
        private void profileBtn_Click(Object sender, EventArgs e)
        {
            var profiles = _mpcSelector.AvailableProfiles.ToArray();
            var profileNames = (from p in profiles select p.Name).ToArray();
            var selectedIndex = _mpcSelector.AvailableProfiles.IndexOf(_mpcSelector.SelectedProfile);
            Action<int> selectedHandler = (i) =>
            {
                if (i >= 0)
                {
                    _mpcSelector.SetSelectedProfile.Execute(profiles[i]);
                }
            };
            _dialog = new ItemSelectorDialog(profileNames, selectedIndex, "PROFILE".Localize(), 2130837692,
                "None available".Localize(), selectedHandler);
            _dialog.Show(this);
        }

        /// <summary>
        /// Works the same way for connectors. The chosen connector is applied through
        /// SetSelectedConnector, whose IsSupported flag also controls whether the button is
        /// visible.
        /// </summary>
        private void connectorBtn_Click(Object sender, EventArgs e)
        {
            var connectors = _mpcSelector.AvailableConnectors.ToArray();
            var connectorNames = (from c in connectors select c.Name).ToArray();
            var selectedIndex = _mpcSelector.AvailableConnectors.IndexOf(_mpcSelector.SelectedConnector);
            // ReSharper disable once SuggestVarOrType_SimpleTypes
            Action<int> selectedHandler = (i) =>
            {
                if (i >= 0)
                {
                    _mpcSelector.SetSelectedConnector.Execute(connectors[i]);
                }
            };
            _dialog = new ItemSelectorDialog(connectorNames, selectedIndex, "CONNECTOR".Localize(), 2130837638,
                "None available".Localize(), selectedHandler);
            _dialog.Show(this);
        }

        #endregion

        #region Report Archive Events

        /// <summary>
        /// Posts the busy item only when a quick-test workflow is tracked and its current result is
        /// not a connector test.
        /// </summary>
        private void OnReportArchiveStarted(CATEventArgs e)
        {
            //post progress busyItem
            if (_quickTestWorkflow != null && !(_quickTestWorkflow.CurrentResult is IConnectorTest))
            {
                _reportBusyItem = _noteSvc.PostBusyItem("MicroscopeFragment.GeneratingReport", "Generating report...".Localize());
            }
        }

        /// <summary>
        /// Dismisses any busy item, then opens the archived report in the viewer only when the
        /// reporting setting is Modal.
        /// </summary>
        private void OnReportArchived(CATEventArgs<string> e)
        {
            // Dismiss the report generation progress message
            _noteSvc.TryDismissItem(ref _reportBusyItem);

            // Resolved on every call, so the current setting is read each time.
            var reportSettings = _container.Resolve<IReporting>();
            if (reportSettings.DisplayAfterArchive == ReportDisplay.Modal)
            {
                (UIApp.Current as IReportViewer).Show(e.Arg);
            }
        }

        /// <summary>
        /// Acts only when secondary reports have completed and TargetCount is 0. The status dialog
        /// auto-closes unless the setting is BackToLive. For example, Modal gives true and
        /// BackToLive gives false.
        /// </summary>
        void workflow_ReportProgressUpdated(object sender, EVTARA.FIT.FiberChek.Inspection.Reports.ConsolidatedReportEventArgs e)
        {
            if (e.Status == EVTARA.FIT.FiberChek.Inspection.Reports.ConsolidatedReportStatus.SecondaryReportsCompleted && e.TargetCount == 0)
            {
                var reportSettings = _container.Resolve<IReporting>();
                var autoClose = reportSettings.DisplayAfterArchive != ReportDisplay.BackToLive;

                if (UIApp.IsMainThread())
                    ShowReportStatusDialog(autoClose);
                else
                    UIApp.InvokeOnUIThread(() => ShowReportStatusDialog(autoClose));
            }
        }

        /// <summary>
        /// Shows the dialog for the tracked quick-test workflow, with this fragment passed as its
        /// host.
        /// </summary>
        private void ShowReportStatusDialog(bool autoClose)
        {
            var fragment = new SidewinderReportStatusDialog(_quickTestWorkflow, autoClose);
            fragment.Show(this);
        }

        #endregion

        #region App Background Events

        /// <summary>
        /// When the app goes to the background, stops an active quick-test workflow and records
        /// that it was running.
        /// </summary>
        private void uiApp_AppDeactivated(object sender, EventArgs e)
        {
            if (_quickTestWorkflow != null && _quickTestWorkflow.IsActive)
            {
                _workflowWasActive = true;
                _quickTestWorkflow.IsActive = false;
            }
        }

        /// <summary>
        /// Reactivates the workflow only if it was running at deactivation, then clears the flag so
        /// a second activation does nothing.
        /// </summary>
        private void uiApp_AppActivated(object sender, EventArgs e)
        {
            if (_quickTestWorkflow != null && _workflowWasActive)
            {
                _workflowWasActive = false;
                _quickTestWorkflow.IsActive = true;
            }
        }

        #endregion
    }
}
