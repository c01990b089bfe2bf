using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Interface for an object that tracks microscope assignments via
	/// a map.
	/// </summary>
	public interface IMicroscopeOwnerMap
	{
		/// <summary>
		/// Gets the current owner for a microscope.
		/// </summary>
		object GetOwner(MicroscopeBase mic);
		/// <summary>
		/// Sets the current owner for a microscope.
		/// </summary>
		void SetOwner(MicroscopeBase mic, object owner);
		/// <summary>
		/// Clears any existing owner for a microscope.
		/// </summary>
		void RemoveOwner(MicroscopeBase mic);
	}
}
