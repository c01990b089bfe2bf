/*
 * Inflates the Bluetooth setup layout and hands it to the fragment manager as this fragment's
 * view.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	public class BluetoothSetupFragment : Fragment
	{
		Switch bluetoothSwitch;
		ListView pairedDevicesList;
		Button searchBtn;
		ListView availableDevicesList;
		Button connectBtn;

		BluetoothManager bluetoothManager;
		BluetoothAdapter bluetoothAdapter;

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}
				
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{

			// Passing false for attachToRoot leaves attaching to the fragment manager, while the
			// container still supplies the layout parameters for the inflated root.
			var v = inflater.Inflate(Resource.Layout.BluetoothSetup_layout, container, false);

			return v;
		}

        void OnSettingChanged()
        {
        }
	}
}
