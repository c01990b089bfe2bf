using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace EVTARA.FIT.Applications.Utils {
	/// <summary>
	/// A class that allows one object to maintain strong references to
	/// other objects via weak references to the owner. This way, the
	/// owner can control the lifespan of those extra object references
	/// essentially cascading the GC lifetime to those references. In 
	/// this implementation, the GC only reclaims weakly referenced objects
	/// (owners here), and all ownees (references) will be cleaned up lazily
	/// in a purge event.
	/// </summary>
	/// <remarks>
	/// add usage: <code>KeepAliveRefs.Add( owner, value );</code>
	/// remove usage: <code>KeepAliveRefs.Remove( owner, value );</code>
	/// explicit purge: <code>KeepAliveRefs.PurgeNow();</code>
	/// </remarks>
	public class KeepAliveRefs {

		// represents a mapping of weakly referenced
		// owners to strongly referenced values
		private static IDictionary _Entries;

		// the timer that governs the purging behavior
		private static System.Timers.Timer _Timer;

		// the purging interval property field and default
		private static int _PurgeIntervalMS = 10000;

		// internal locking mechanism
		private static object _Lock = new object();

		
		/// <summary>
		/// Explicitly add an owner/reference combo. If it builds on the
		/// existing knowledge of any combo added previously, it will just
		/// add the reference (if non-existent).
		/// </summary>
		/// 
		/// <param name="owner">
		/// The owner to contain the weak reference
		/// </param>
		/// 
		/// <param name="reference">
		/// The strongly referenced value of the owner's lifetime
		/// </param>
		public static void Add( object owner, object reference ) {
			
			// do type checks
			if( owner == null || reference == null
				|| owner is ValueType || reference is ValueType ) {
				// Nulls and value types are ignored silently. A boxed value is a new object on
				// every call, so it could never be matched again by reference.
				return;
			}

			// check for first init
			if( _Entries == null ) {
				_Entries = new Hashtable();
			}
			if( _Timer == null ) {
				_Timer = new System.Timers.Timer( _PurgeIntervalMS );
				// Elapsed runs on a thread-pool thread, so purging takes the same lock as Add and
				// Remove.
				_Timer.Elapsed += new ElapsedEventHandler( _Timer_Elapsed );
			}
			
			// get the owner key
			int hashCode = owner.GetHashCode();

			// setup entry
			KeepAliveRefs.Entry entry = null;
			lock( _Lock ) {

				// find or add
				if( _Entries.Contains( hashCode ) ) {
					entry = ( _Entries[hashCode] as KeepAliveRefs.Entry );
				}
				// Different owners can share a hash code, so the bucket is a chain. Owners are
				// matched by identity, not Equals, and a collected owner has a null Target, so it
				// never matches.
				while( entry != null && !ReferenceEquals( entry.Owner.Target, owner ) ) {
					entry = entry.Next;
				}

				// prepare new
				if( entry == null ) {
					entry = new KeepAliveRefs.Entry();
					entry.Owner = new WeakReference( owner );
					entry.HashCode = hashCode;
					// The new owner is pushed at the head; other owners with the same hash stay
					// behind it.
					entry.Next = ( _Entries[hashCode] as KeepAliveRefs.Entry );
					_Entries[hashCode] = entry;
				}

				// add ref
				entry.References.Add( reference );
			}

			// start if needed
			if( !( _Timer.Enabled ) ) {
				_Timer.Start();
			}
		}

		/// <summary>
		/// Explicitly remove an owner/reference combo. The owner
		/// entry itself is released by the next purge once the
		/// owner has been collected.
		/// </summary>
		/// 
		/// <param name="owner">
		/// The owner whose value reference to remove
		/// </param>
		/// 
		/// <param name="reference">
		/// The strongly referenced value to release
		/// </param>
		public static void Remove( object owner, object reference ) {

			// param check
			if( owner == null || reference == null
				|| owner is ValueType || reference is ValueType || _Entries == null ) {
				return;
			}

			// get the owner key
			int hashCode = owner.GetHashCode();

			lock( _Lock ) {
				if( _Entries.Contains( hashCode ) ) {
					KeepAliveRefs.Entry entry = ( _Entries[hashCode] as KeepAliveRefs.Entry );
					while( entry != null && !ReferenceEquals( entry.Owner.Target, owner ) ) {
						entry = entry.Next;
					}
					if( entry != null ) {
						// ArrayList.Remove drops only the first Equals match. A value added twice
						// needs two removes. The entry stays even with no references left, until
						// its owner is collected.
						entry.References.Remove( reference );
					}
				}
			}
		}

		/// <summary>
		/// Explicitly purges the tables
		/// </summary>
		public static void PurgeNow() {
			if( _Entries != null ) {
				TryPurge();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the purging interval in ms. By
		/// default, this interval is set to 10000ms (10s). When owner attachments
		/// are expected to be high on most iterations, you should consider
		/// increasing this value.
		/// </summary>
		public static int PurgeIntervalMS {
			get { return _PurgeIntervalMS; }
			set { 
				if( _PurgeIntervalMS != value ) {
					_PurgeIntervalMS = value;
					if( _Timer != null ) {
						// System.Timers.Timer rejects an interval of zero or less with an
						// ArgumentException.
						_Timer.Interval = value;
					}
				}
			}
		}
		
		// timer callback
		private static void _Timer_Elapsed( object sender, ElapsedEventArgs e ) {
			TryPurge();
		}

		// Purges GC'ed track on the owners, releasing any
		// value objects.
		private static void TryPurge() {
			try {
				lock( _Lock ) {
					// get all the dead spots out of there
					List<int> deadKeys = null;
					// The keys are copied first, because the loop reassigns table slots and that
					// would invalidate a live enumeration.
					foreach( int key in new ArrayList( _Entries.Keys ) ) {
						KeepAliveRefs.Entry live = PruneDead( ( KeepAliveRefs.Entry )_Entries[key] );
						if( live == null ) {
							if( deadKeys == null ) {
								deadKeys = new List<int>();
							}
							deadKeys.Add( key );
						}
						else {
							// The head can change when the owner at the front of the chain was
							// collected.
							_Entries[key] = live;
						}
					}
					if( deadKeys != null ) {
						foreach( int key in deadKeys ) {
							_Entries.Remove( key );
						}
					}
					// kill the timer if nothing left in there
					if( _Entries.Count == 0 && _Timer != null ) {
						// Add restarts the timer when a new owner arrives.
						_Timer.Stop();
					}
				}
			}
			catch {
				// swallow exception just to be safe
				// in the event we have tricky threading
			}
		}

		// drops entries whose owners were collected from a chain
		private static KeepAliveRefs.Entry PruneDead( KeepAliveRefs.Entry entry ) {
			if( entry == null ) {
				return null;
			}
			// The recursion depth equals the number of owners sharing this hash code.
			entry.Next = PruneDead( entry.Next );
			// Skipping a dead node makes its References list unreachable, which releases the
			// values it kept alive.
			return entry.Owner.IsAlive ? entry : entry.Next;
		}

		/// <summary>
		/// One node per owner. The owner is held weakly and the values strongly. Next links owners
		/// whose hash codes collide.
		/// </summary>
		private class Entry {
			public WeakReference Owner;
			public ArrayList References = new ArrayList();
			public int HashCode;
			public Entry Next;
		}
	}
}
