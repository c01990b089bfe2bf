using System;
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	// NOTE: this class uses WeakReferences to avoid strong references to view/view-model instances (e.g. Window)
	//    to avoid preventing them from getting disposed when the user closes the view (e.g. setup window).
	public class MicroscopeOwnerMap : IMicroscopeOwnerMap
	{
		private class Entry
		{
			public Entry(MicroscopeBase microscope, object owner)
			{
				MicroscopeReference = new WeakReference(microscope);
				OwnerReference = new WeakReference(owner);
			}
			public WeakReference MicroscopeReference;
			public WeakReference OwnerReference;
		}

		private List<Entry> _entries = new List<Entry>();

		#region Public methods

		public object GetOwner(MicroscopeBase mic)
		{
			object owner = null;
			Entry entry = GetEntryForMic(mic);
			if (entry != null) {
				owner = entry.OwnerReference.Target;
			}
			return owner;
		}

		public void SetOwner(MicroscopeBase mic, object owner)
		{
			Entry entry = GetEntryForMic(mic);
			if (entry != null) {
				// NOTE: We don't necessarily want to remove the owner entry here
				//   since the user may have opened a preview, closed it, and then opened a setup window for the same mic.
				//   By not removing this owner entry, we can communicate with the original preview window
				//   used to open the setup window (so we can restore the preview after the setup window is closed).
				if (owner != null) {
					entry.OwnerReference = new WeakReference(owner);
				}
				else {
					_entries.Remove(entry);
				}
			}
			else if (owner != null) {
				_entries.Add(new Entry(mic, owner));
			}
		}

		public void RemoveOwner(MicroscopeBase mic)
		{
			SetOwner(mic, null);
		}

		#endregion

		private Entry GetEntryForMic(MicroscopeBase mic)
		{
			// Iterate the list backwards, removing any dead or null references
			for (int i = _entries.Count - 1; i >= 0; i--) {
				if ((!_entries[i].MicroscopeReference.IsAlive) || !_entries[i].OwnerReference.IsAlive) {
					_entries.RemoveAt(i);
				}
				else if (_entries[i].MicroscopeReference.Target == mic) {
					return _entries[i];
				}
			}
			return null;
		}
	}
}
