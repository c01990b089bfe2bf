/*
 * Builds a bar of three tab buttons from a layout and keeps one index as the selected tab. Each
 * button's click handler calls SelectTab with that button's own position. SelectTab marks only
 * that button activated and raises PropertyChanged for SelectedTabIndex. No tab is selected until
 * the first call.
 */
using System.ComponentModel;
using Android.Content;
using Android.Util;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// The main screen's tab buttons (microscope, OPM, import). A tap on an enabled button selects its tab;
    /// SelectedTabIndex (-1 for none) raises PropertyChanged when it changes.
    /// </summary>
    public class FCMTabBar : LinearLayout, INotifyPropertyChanged
    {
        /// <summary>
        /// The buttons are held in tab order, so a button's position here is its tab index: 0
        /// microscope, 1 OPM, 2 import.
        /// </summary>
        private readonly Button[] _buttons;
        private int _selectedTabIndex = -1;

        public FCMTabBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Inflate(context, Resource.Layout.FCMTabBar, this);
            _buttons = new[] { MicTabBtn = FindViewById<Button>(Resource.Id.tabBar_micBtn),
                OPMTabBtn = FindViewById<Button>(Resource.Id.tabBar_opmBtn), ImportTabBtn = FindViewById<Button>(Resource.Id.tabBar_importBtn) };
            MicTabBtn.Text = "Microscope".Localize();
            OPMTabBtn.Text = "OPM".Localize();
            ImportTabBtn.Text = "Import".Localize();
            for (int i = 0; i < _buttons.Length; i++)
            {
                // The loop variable is copied so each lambda captures its own index. Capturing i
                // itself would make every button select 3, the value i holds after the loop.
                int index = i;
                _buttons[i].Click += (s, e) => SelectTab(index);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Button MicTabBtn { get; private set; }

        public Button OPMTabBtn { get; private set; }

        public Button ImportTabBtn { get; private set; }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
        }

        public void SelectTab(int index)
        {
            // Selecting the current tab again returns early, so no PropertyChanged is raised. An
            // index outside 0 to 2, such as -1, is stored and leaves every button deactivated.
            if (index == _selectedTabIndex)
                return;
            _selectedTabIndex = index;
            for (int i = 0; i < _buttons.Length; i++)
                _buttons[i].Activated = i == index;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedTabIndex"));
        }
    }
}
