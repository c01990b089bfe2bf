using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Microscopes;
using Unity;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public partial class TroubleshootingFragment
    {
        /// <summary>
        /// Drops the connection to the selected microscope and makes it again (it is initialized anew).
        /// </summary>
        private void ReinitDeviceConnection()
        {
            var microscope = Application.Current.Container.Resolve<IMicroscopeSelector>().SelectedMicroscope as SCFMicroscope;
            if (microscope == null)
                return;
            microscope.Disconnect();
            if (!microscope.Reconnect())
                Application.Logger.Warn("Reconnected to another microscope than the selected one");
        }
    }
}
