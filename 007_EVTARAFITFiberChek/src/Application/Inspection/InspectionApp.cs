using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Microscopes;
using log4net.Repository.Hierarchy;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	internal class NullNotificationService:INotificationService
	{

		#region INotificationService implementation

		public void PostBusyItem(BusyItem item)
		{
			
		}

		public void PostErrorNotification(ErrorNotification item)
		{
			
		}

		public void DismissAllBusyItems()
		{
			
		}

		public void PostToast(ToastNotification item)
		{
			
		}

		#endregion


	}

	/// <summary>
	/// This class is an ephermeral way of creating an instance of IMicroscopeDeviceDiscovery given
	/// an instance of IMicroscope. That is, we already have an instance of IMicroscope based on a 
	/// selection the user has made, and we simply need to create an object that provides a device
	/// discovery interface.
	/// </summary>
	internal class SingleMicroscopeDiscovery: IMicroscopeDeviceDiscovery
	{

		#region Constructors

		public SingleMicroscopeDiscovery(MicroscopeBase microscope)
		{
			_microscope = microscope;
		}

		#endregion

		#region IMicroscopeDeviceDiscovery implementation

		public IEnumerable<MicroscopeBase> GetAvailableItems ()
		{
			return new MicroscopeBase[] { _microscope };
		}

		public event System.EventHandler45<MicroscopeBase> ItemArrived;

		public event System.EventHandler45<MicroscopeBase> ItemRemoved;

		#endregion

		#region Private members

		private MicroscopeBase _microscope;
		#endregion
	}

	internal class NullMicroscopeOwnerMap: IMicroscopeOwnerMap
	{

		#region IOwnerMap implementation

		public object GetOwner (MicroscopeBase mic)
		{
			return null;
		}

		public void SetOwner (MicroscopeBase mic, object owner)
		{
		}

		public void RemoveOwner (MicroscopeBase mic)
		{
		}

		#endregion

	}
}
