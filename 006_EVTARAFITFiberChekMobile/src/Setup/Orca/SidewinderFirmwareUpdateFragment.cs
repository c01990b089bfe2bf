/*
 * A firmware-update page for Sidewinder devices. It reuses CommonFirmwareUpdateFragment and
 * changes only the update button, which asks for confirmation before running the model's
 * UpdateFirmware command.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.Orca
{
    public class SidewinderFirmwareUpdateFragment : CommonFirmwareUpdateFragment
    {
        public SidewinderFirmwareUpdateFragment (CommonFirmwareUpdateModel model) : base (model) {}

        protected override void OnUpdateFirmwareBtnClick()
        {
            String warning = "This update may take up to 5 minutes. Are you sure you want to continue?";
            // The message box has an empty title, and the command runs only when the reply is Yes;
            // No, or any other result, does nothing.
            UIApp.Current.ShowMessageBoxAsync(warning, "", MessageBoxResponse.Yes | MessageBoxResponse.No, result =>
            {
                if (result == MessageBoxResponse.Yes)
                {
                    _model.UpdateFirmware.Execute();
                }
            });
        }
    }
}
