namespace EVTARA.FIT.FiberChek.Application
{
    public static class EventIDs
    {
        public enum Application
        {
            BootupCompleted,
            LanguageChanged, // [0] Language, [1] Bool IsBusy
            IsBusyChanged, // [0] Bool IsBusy
            OPMReadingsLogged, // [0] Group Guid, FileName, ProofFileName, ReadingCount, [1] < Group Guid, Reading[], Bool changed
            ActivateWindow, // No Params
            PreviewAppShutdown, // No Params
            FirstWindowShown, // No Params
            AppShutdownStarted, // No Params
            UnresponsiveDeviceConnected, // No Params
            StrataSyncPrepareFiles, // No Params
        }

        public enum Window
        {
            StatusMessagePosted, // [0] Bool IsError, [1] String Msg, [2] int Prio < 0 low/not shown, > 0 always shown
            ImageCaptured, // [0] Param bag with image, [1] Microscope name, etc
            GoLive, // No Params
            FiberInserted, // No Params
            AutoFocusedOnFiberInserted, // No Params
            MicroscopeButtonEvent, // [0] Bool Down, [1] Int Button ID
            AutoFocusEvent, // [0] Bool?
            InspectionStarted, // [0] Bag with job, [1]?
            InspectionImageCaptureComplete, // [0] jobResult
            InspectionPreviewCompleted, // [0] jobResult
            InspectionCompleted, // [0] jobResult
            ReportArchiveStarted, // No Params
            ReportArchived, // No Params
            ImageSaved, // [0] (ushort) Fiber Face Number, [1] Full Filespec, [2] Base Name (no number or extension)
            FileOpened, // [0] Filespec [1] Error
            MicroscopeActivated, // No Params
            SoftwareSetupPreviewClosed, // No Params
            SoftwareSetupClosed, // No Params
            SoftwareSetupOpened, // No Params
            DeviceSetupPreviewClosed, // No Params
            DeviceSetupClosed, // No Params
            DeviceSetupOpened, // No Params
            EditingDeviceSetup, // [0] ISetupGroup, the device setup to show
            WindowModelLoaded, // No Params
            PreviewWindowClosed, // No Params
            WindowClosed, // No Params
            SelectedTabChanged, // No Params
        }
    }
}
