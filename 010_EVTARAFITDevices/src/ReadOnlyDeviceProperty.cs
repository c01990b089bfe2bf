using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A value kept by the device: reading it sends a query of the property's message type and waits for the
	/// reply; every arriving message of that type updates the value and raises <see cref="PropertyChanged"/>
	/// when it differs from the previous one.
	/// </summary>
	public class ReadOnlyDeviceProperty<T> : DeviceMember, IReadOnlyDeviceProperty<T>
	{
		/// <summary>
		/// The value last received from the device.
		/// </summary>
		protected T _returnedValue;

		/// <summary>
		/// The value the last change was raised with.
		/// </summary>
		protected T _oldValue;

		/// <summary>
		/// The handlers of both PropertyChanged events, each called with (sender, <see cref="PropertyChangedEventArgs{T}"/>).
		/// </summary>
		protected List<Delegate> _propertyChangedHandlers = new List<Delegate>();

		public ReadOnlyDeviceProperty(string name, object msgType, ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle = null)
			: this(name, msgType, msgSender, default(T), cancelWaitHandle)
		{
		}

		public ReadOnlyDeviceProperty(string name, object msgType, ISendInterfaceMessage msgSender, T initialValue, EventWaitHandle cancelWaitHandle)
			: base(msgType, msgSender, cancelWaitHandle)
		{
			Name = name;
			_returnedValue = initialValue;
			_oldValue = initialValue;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Gets the value last received from the device (the initial value until then).
		/// </summary>
		public T Value
		{
			get { return _returnedValue; }
		}

		/// <summary>
		/// Gets whether a value was received from the device.
		/// </summary>
		public bool ValueInitialized { get; protected set; }

		/// <summary>
		/// Gets whether the device's last reply was an error (e.g. a query it does not support).
		/// </summary>
		public bool ReturnedError { get; private set; }

		/// <summary>
		/// Forgets that the value was received, so that the next read asks the device again.
		/// </summary>
		public void ClearCachedValue()
		{
			ValueInitialized = false;
		}

		/// <summary>
		/// Asks the device for the value; the reply updates <see cref="Value"/> later.
		/// </summary>
		public void RequestValue()
		{
			Send(null);
		}

		/// <summary>
		/// Asks the device for the value and waits for the reply.
		/// </summary>
		/// <returns>True if the reply arrived in time.</returns>
		public bool GetValue(WaitTimeOut timeOut, out T value)
		{
			bool result = SendAndWait(timeOut, null);
			value = _returnedValue;
			return result;
		}

		public event PropertyChangeEventHandler<T> PropertyChanged
		{
			add { AddHandler(value); }
			remove { RemoveHandler(value); }
		}

		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add { AddHandler(value); }
			remove { RemoveHandler(value); }
		}

		protected override void HandleMessage(InterfaceMessage msg)
		{
			T value = DataOf<T>(msg);
			_returnedValue = value;
			ValueInitialized = true;
			ReturnedError = msg.HasError;

			if (!EqualityComparer<T>.Default.Equals(value, _oldValue))
			{
				var args = new PropertyChangedEventArgs<T>(Name, _oldValue, value);
				foreach (Delegate handler in HandlersCopy())
				{
					handler.DynamicInvoke(new object[] { this, args });
				}
			}
			_oldValue = value;
		}

		private void AddHandler(Delegate handler)
		{
			lock (_propertyChangedHandlers)
			{
				_propertyChangedHandlers.Add(handler);
			}
		}

		private void RemoveHandler(Delegate handler)
		{
			lock (_propertyChangedHandlers)
			{
				_propertyChangedHandlers.Remove(handler);
			}
		}

		private Delegate[] HandlersCopy()
		{
			lock (_propertyChangedHandlers)
			{
				return _propertyChangedHandlers.ToArray();
			}
		}
	}
}
