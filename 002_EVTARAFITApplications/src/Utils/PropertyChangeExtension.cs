using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Utils {
	/// <summary>
	/// Forwards PropertyChanged for one property name to a handler that is held only weakly, so
	/// subscribing does not keep the handler's target alive.
	/// </summary>
	public static class PropertyChangeExtension {

		// used to map the sources to handlers (avoid weak chains)
		private static Dictionary<int, PropertyChangeExtension.HandlerItem> _HandlerItems;

		// the timer that governs the purging behavior
		private static System.Timers.Timer _Timer;

		// the purging interval property field and default
		private static int _PurgeIntervalMS = 10000;

		// internal locking mechanism
		private static object _Lock = new object();

		// the inner helper class that holds the mapping
		// of the source and the handler
		private class HandlerItem {

			// internal fields
			private WeakReference _source;
			private WeakDelegateReference _handler;
			private string _propertyName;
			private int _hashCode;

			public HandlerItem( INotifyPropertyChanged source, 
				PropertyChangedEventHandler handler, string propertyName ) {
				_source = new WeakReference( source );
				_handler = new WeakDelegateReference( handler, false );
				_propertyName = propertyName;
				// The source's event now holds this item strongly through the delegate, and the
				// map holds it too; only the handler is weak.
				source.PropertyChanged += OnPropertyChanged;
				_hashCode = ComputeHashCode( source, handler, propertyName );
			}

			// chain the event
			private void OnPropertyChanged( object sender, PropertyChangedEventArgs e ) {
				// The name is compared case-sensitively. An event raised with a null or empty name
				// is forwarded only if this item was registered with that same name.
				if( e.PropertyName == _propertyName ) {
					PropertyChangedEventHandler handler
						= ( _handler.Target as PropertyChangedEventHandler );
					if( handler != null ) {
						handler( sender, e );
					}
					else {
						// Once the handler is collected, the first matching event unsubscribes
						// this item. Its map slot is cleared later by a purge.
						Dispose();
					}
				}
			}

			// determines if this item chains the given handler
			public bool IsFor( INotifyPropertyChanged source, PropertyChangedEventHandler handler, string propertyName ) {
				// The source is compared by reference. The handler uses delegate equality, which
				// means the same target and method.
				return _source.Target == source && handler.Equals( _handler.Target ) && _propertyName == propertyName;
			}

			// determines if the reference is alive
			public bool IsAlive {
				// Only the handler's liveness counts. An item whose source died stays mapped until
				// its handler dies or it is removed.
				get { return _handler.IsAlive; }
			}

			// detach ourselves from the source
			public void Dispose() {
				INotifyPropertyChanged source = ( _source.Target as INotifyPropertyChanged );
				if( source != null ) {
					source.PropertyChanged -= OnPropertyChanged;
				}
			}

			// get the hash code from the tuple
			public override int GetHashCode() {
				return _hashCode;
			}

			// makes a hashcode from the tuple
			public static int ComputeHashCode( INotifyPropertyChanged source, 
				PropertyChangedEventHandler handler, string propertyName ) {
				object target = handler.Target;
				// Every component is XORed, so the same source, handler target, method and name
				// always yield the same key. That lets Remove rebuild the key without the item. A
				// static handler has a null target and contributes 0.
				return source.GetHashCode() ^
					( target != null ? target.GetHashCode() : 0 ) ^
					handler.Method.GetHashCode() ^ propertyName.GetHashCode();
			}
		}

		/// <summary>
		/// Extends the INotifyPropertyChanged interface to add a handler
		/// for a specific property name using weak references to the
		/// source and delegate.
		/// </summary>
		/// 
		/// <param name="source">
		/// The object that is a weak reference source, whose lifetime
		/// will not be manipulated by a strong reference here.
		/// </param>
		/// 
		/// <param name="handler">
		/// The lifetime managed delegate that defines the event handling mechanism.
		/// </param>
		/// 
		/// <param name="propertyName">
		/// The property name that this event handling is tied to.
		/// </param>
		public static void AddPropertyChangedHandler(
			this INotifyPropertyChanged source, PropertyChangedEventHandler handler,
			string propertyName ) {

			// check init state
			if( _HandlerItems == null ) {
				_HandlerItems = new Dictionary<int, PropertyChangeExtension.HandlerItem>();
			}
			if( _Timer == null ) {
				_Timer = new System.Timers.Timer( _PurgeIntervalMS );
				_Timer.Elapsed += new ElapsedEventHandler( _Timer_Elapsed );
			}
			lock( _Lock ) {
				// add to the map, should auto wire
				HandlerItem item = new HandlerItem( source, handler, propertyName );
				HandlerItem existing;
				// Registering the identical tuple again unsubscribes the old item. Without this,
				// the source would fire the handler twice, since the new item subscribed in its
				// constructor.
				if( _HandlerItems.TryGetValue( item.GetHashCode(), out existing ) && existing.IsFor( source, handler, propertyName ) ) {
					existing.Dispose();
				}
				// The new item takes the slot after any identical old one was unsubscribed.
				_HandlerItems[ item.GetHashCode() ] = item;
			}
			// start if needed
			if( !( _Timer.Enabled ) ) {
				_Timer.Start();
			}
		}

		/// <summary>
		/// Removes the handler from the source.
		/// </summary>
		/// 
		/// <param name="source">
		/// The weak reference source.
		/// </param>
		/// 
		/// <param name="handler">
		/// The handler to detach from the source.
		/// </param>
		/// 
		/// <param name="propertyName">
		/// The property name tied to the delegate's functionality.
		/// </param>
		public static void RemovePropertyChangedHandler(
			this INotifyPropertyChanged source, PropertyChangedEventHandler handler,
			string propertyName ) {
			// remove event
			int count = 0;
			lock( _Lock ) {
				if( _HandlerItems != null ) {
					// This is the same key that AddPropertyChangedHandler stored for this tuple.
					int key = HandlerItem.ComputeHashCode( source, handler, propertyName );
					HandlerItem item;
					if( _HandlerItems.TryGetValue( key, out item ) ) {
						item.Dispose();
					}
					_HandlerItems.Remove( key );
					count = _HandlerItems.Count;
				}
			}
			// stop if needed
			if( count == 0 && _Timer != null ) {
				// The next AddPropertyChangedHandler call restarts the timer.
				_Timer.Stop();
			}
		}

		/// <summary>
		/// Gets or sets the purging interval in milliseconds for whether or not to 
		/// try and purge any event handling in progress where the source or target
		/// lifetime has been stopped.
		/// </summary>
		public static int PurgeIntervalMS {
			get { return _PurgeIntervalMS; }
			set {
				if( _PurgeIntervalMS != value ) {
					_PurgeIntervalMS = value;
					if( _Timer != null ) {
						// A value of zero or less makes the timer throw an ArgumentException.
						_Timer.Interval = value;
					}
				}
			}
		}

		// timer callback
		private static void _Timer_Elapsed( object sender, ElapsedEventArgs e ) {
			TryPurge();
		}

		// the actual callback logic
		private static void TryPurge() {
			try {
				if( _HandlerItems == null ) {
					return;
				}
				lock( _Lock ) {
					// get dead spots
					List<int> deadKeys = null;
					// Removal is deferred until after the loop, because changing a Dictionary
					// while enumerating its Values throws.
					foreach( HandlerItem item in _HandlerItems.Values ) {
						if( !( item.IsAlive ) ) {
							if( deadKeys == null ) {
								deadKeys = new List<int>();
							}
							deadKeys.Add( item.GetHashCode() );
							item.Dispose();
						}
					}
					// remove them
					if( deadKeys != null ) {
						foreach( int key in deadKeys ) {
							_HandlerItems.Remove( key );
						}
					}
					// kill the timer if nothing left
					if( _HandlerItems.Count == 0 && _Timer != null ) {
						_Timer.Stop();
					}
				}
			}
			catch {
				// just in case of a race condition
			}
		}
	}
}
