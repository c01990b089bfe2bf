/*
 * Chooses where profiles for a microscope are stored. The microscope's ORCA device is used when
 * the container can supply an IOrcaDeviceMap and that map finds the device. Otherwise the core
 * database FCProCore.DB is used.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using Unity;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public class ProfileStoreMap : IProfileStoreMap
	{
		private IUnityContainer _container;
		private IOrcaDeviceMap _orcaDeviceMap;

		public ProfileStoreMap (IUnityContainer container)
		{
			_container = container;
		}

		private IOrcaDeviceMap DeviceMap {
			get {
				// Only a non-null result is cached, so if resolving fails, it is tried again on
				// each access.
				if (_orcaDeviceMap == null) {
					_orcaDeviceMap = _container.TryResolve<IOrcaDeviceMap> ();
				}
				return _orcaDeviceMap;
			}
		}

		#region IProfileStoreMap Implementation

		public IProfileStore GetStore (FiberChek.Microscopes.MicroscopeBase microscope)
		{
			IOrcaDevice orca = null;
			if (DeviceMap != null) {
				orca = DeviceMap.TryFindPhysicalDevice (microscope);
			}
			// The found ORCA device is cast to IProfileStore.
			return (orca != null) ? (IProfileStore)orca : FCProCore.DB;
		}

		public IProfileStore GetDefaultStore ()
		{
			return FCProCore.DB;
		}

		#endregion
	}
}
