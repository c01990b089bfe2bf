using System;
using Unity.Lifetime;

namespace EVTARA.FIT.Applications.Unity {

    /// <summary>
    /// A lifetime manager for type registrations in the runtime IoC container
    /// that allows specification of delegates to invoke when the container
    /// wishes to retrieve, store or remove a value.
    /// </summary>
    public class CallbackLifetimeManager : LifetimeManager, ITypeLifetimeManager, IInstanceLifetimeManager {

        private Func<object> _getValueFunc = null;

		private Action<object> _setValueFunc = null;

		private Action _removeValueFunc = null;
        
        /// <summary>
		/// Initializes a new instance of the CallbackLifetimeManager class with
		/// the specified function to invoke when the value is requested and null
		/// set and remove value functions.
		/// </summary>
		/// <param name="getValueCallback">
		/// A function to invoke when a value is requested. If null, the manager 
		/// always returns null when getting the value.
		/// </param>
		public CallbackLifetimeManager( Func<object> getValueCallback )
			: this( getValueCallback, null, null ) {
		}

		/// <summary>
		/// Initializes a new instance of the CallbackLifetimeManager class with
		/// the specified functions to invoke when a value is requested, set, or
		/// removed.
		/// </summary>
		/// 
		/// <param name="getValueCallback">
		/// A function to invoke when a value is requested. If null, the manager 
		/// always returns null when getting the value.
		/// </param>
		/// 
		/// <param name="setValueCallback">
		/// An action to invoke when setting a value is requested. If null, the 
		/// manager simply ignores request to set the value.
		/// </param>
		/// 
		/// <param name="removeValueCallback">
		/// A function to invoke when removing a value is requested. If null, the
		/// manager simply ignores requests to remove the value.
		/// </param>
		public CallbackLifetimeManager( Func<object> getValueCallback,
            Action<object> setValueCallback, Action removeValueCallback ) {
			_getValueFunc = getValueCallback;
			_setValueFunc = setValueCallback;
			_removeValueFunc = removeValueCallback;
		}

		/// <summary>
		/// Retrieves a value from the backing store associated with this Lifetime Manager.
		/// </summary>
		/// 
		/// <returns>
		/// The desired object, or null if no such object is currently stored.
		/// </returns>
		public override object GetValue( ILifetimeContainer container = null ) {
			if( _getValueFunc != null ) {
				return _getValueFunc() ?? NoValue;
			}
			return NoValue;
		}

		/// <summary>
		/// Stores the given value into the backing store for retrieval later.
		/// </summary>
		/// 
		/// <param name="newValue">
		/// The object being stored.
		/// </param>
		public override void SetValue( object newValue, ILifetimeContainer container = null ) {
			if( _setValueFunc != null ) {
				_setValueFunc( newValue );
			}
		}

		/// <summary>
		/// Removes the given object from the backing store. This should 
		/// <em>not</em> call Dispose on the object.
		/// </summary>
		public override void RemoveValue( ILifetimeContainer container = null ) {
			if( _removeValueFunc != null ) {
				_removeValueFunc();
			}
		}

		protected override LifetimeManager OnCreateLifetimeManager() {
			return new CallbackLifetimeManager( _getValueFunc, _setValueFunc, _removeValueFunc );
		}

    }
}
