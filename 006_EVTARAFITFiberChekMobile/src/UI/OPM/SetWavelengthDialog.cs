/*
 * Lets the user choose a wavelength for an optical power meter device from its stored list, or
 * switch it to automatic mode. The list shows each stored wavelength followed by an "Auto" entry,
 * with the current setting preselected. Picking a row sends the matching command to the device,
 * and the dialog closes shortly afterwards on the UI thread.
 */
using System;
using EVTARA.FIT.FiberChek.Application.OPM;
using Android.App;

using Android.Content;
using Android.Runtime;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using System.Threading;

namespace EVTARA.FIT.FiberChek.Mobile.UI.OPM
{
    public class SetWavelengthDialog : FCMDialog
    {
        private IOPMDevice _selectedDevice;

        public SetWavelengthDialog(IOPMDevice opmManager)
        {
            _selectedDevice = opmManager;
        }

        protected override Dialog CreateDialog(Android.OS.Bundle savedInstanceState)
        {
            var bldr = new AlertDialog.Builder(this.Activity);
            bldr.SetTitle("Wavelength".Localize());
            bldr.SetIcon(Resource.Drawable.ixBI_Listitem);
            bldr.SetNegativeButton("Cancel".Localize(), delegate(object o, DialogClickEventArgs e) { this.Dismiss(); });

            // One extra slot holds "Auto" after the stored values; for stored 850, 1300 and 1550
            // the items are "850", "1300", "1550", "Auto", with Auto at index 3.
            string[] itemArray = new string[_selectedDevice.StoredWavelengths.Count + 1];
            int pos = 0;
            foreach (int i in _selectedDevice.StoredWavelengths)
                itemArray[pos++] = i.ToString();
            itemArray[pos] = "Auto";
            int defaultSelected = -1;
            // When the current wavelength is absent from the stored list, IndexOf gives -1 and no
            // row starts checked.
            defaultSelected = _selectedDevice.IsAutoWavelengthMode ? pos : _selectedDevice.StoredWavelengths.IndexOf(_selectedDevice.Wavelength);
            
            bldr.SetSingleChoiceItems(itemArray, defaultSelected, OnItemClick);

            return bldr.Create();
        }

        private void OnItemClick(object sender, DialogClickEventArgs e)
        {
            var storedWavelengths = _selectedDevice.StoredWavelengths;
            int which = e.Which;
            // An index equal to the stored count is the trailing Auto row.
            if (which == storedWavelengths.Count)
                _selectedDevice.SetIsAutoWavelengthMode.Execute(true);
            else if (0 <= which && which < storedWavelengths.Count)
            {
                int wavelength = storedWavelengths[which];
                // Leaving auto mode sends the mode change first, then sets the wavelength 200 ms
                // later on a pool thread, so the click handler never blocks the UI thread.
                if (_selectedDevice.IsAutoWavelengthMode)
                {
                    _selectedDevice.SetIsAutoWavelengthMode.Execute(false);
                    ThreadPool.QueueUserWorkItem(_ => {
                        Thread.Sleep(200);  
                        _selectedDevice.SetWavelength.Execute(wavelength);
                    });
                }
                else
                {
                    _selectedDevice.SetWavelength.Execute(wavelength);
                }
            }
            // Dismissal is queued 250 ms later on the UI thread for every click, including indexes
            // outside the list.
            UIApp.BeginInvokeOnUIThreadDelayed(Dismiss, 250);
        }
    }
}
