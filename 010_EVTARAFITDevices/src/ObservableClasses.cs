/*
 * Event arguments that carry a changed property's name together with its old and new values of
 * type T, which are fixed at construction and exposed read-only.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace EVTARA.FIT.Devices
{
	[Obsolete("Duplicate of class PropertyChangedEventArgs<T> in DotNetCommons.")]
	public class PropertyChangedEventArgs<T> : PropertyChangedEventArgs
	{
		private T _oldValue;
		
		private T _newValue;
		
		public PropertyChangedEventArgs(string propertyName, T oldValue, T newValue)
			: base(propertyName)
		{
			_oldValue = oldValue;
			_newValue = newValue;
		}

		/// <summary>
		/// OldValue becomes default(T) here, such as null or 0, so it cannot be told apart from a
		/// real default old value.
		/// </summary>
		public PropertyChangedEventArgs(string propertyName, T newValue)
			: this(propertyName, default(T), newValue)
		{
		}
		
		public T OldValue
		{
			get { return _oldValue; }
		}
		
		public T NewValue
		{
			get { return _newValue; }
		}
	}
}
