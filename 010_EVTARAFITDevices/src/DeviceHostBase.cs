using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Base of the device hosts: holds the device interface, routes each message arriving from it to the members
	/// registered for the message's type, and raises a member property's change as its own, under the member's name.
	/// </summary>
	public abstract class DeviceHostBase : INotifyPropertyChanged
	{
		protected IDeviceInterface _deviceInterface;

		private IDictionary<object, List<IInputMessageHandler>> _inputHandlers = new Dictionary<object, List<IInputMessageHandler>>();

		protected DeviceHostBase(IDeviceInterface deviceInterface)
		{
			_deviceInterface = deviceInterface;
			_deviceInterface.InterfaceMessageReceived += deviceInterface_InterfaceMessageReceived;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Routes the member's messages to it and raises its property changes (if any) under its name.
		/// </summary>
		protected void RegisterMember(IInputMessageHandler member)
		{
			RegisterInputHandler(member);

			var notify = member as INotifyPropertyChanged;
			if (notify != null)
			{
				notify.PropertyChanged += member_PropertyChanged;
			}
		}

		/// <summary>
		/// Routes the messages of the handler's message type to it.
		/// </summary>
		protected void RegisterInputHandler(IInputMessageHandler handler)
		{
			lock (_inputHandlers)
			{
				List<IInputMessageHandler> handlers;
				if (!_inputHandlers.TryGetValue(handler.MessageType, out handlers))
				{
					handlers = new List<IInputMessageHandler>();
					_inputHandlers.Add(handler.MessageType, handlers);
				}
				handlers.Add(handler);
			}
		}

		/// <summary>
		/// Hands a message arriving from the device to the members registered for its type.
		/// </summary>
		protected virtual void OnInputMessage(InterfaceMessage msg)
		{
			IInputMessageHandler[] handlers;
			lock (_inputHandlers)
			{
				List<IInputMessageHandler> registered;
				if (msg.MessageType == null || !_inputHandlers.TryGetValue(msg.MessageType, out registered))
				{
					return;
				}
				handlers = registered.ToArray();
			}

			foreach (var handler in handlers)
			{
				handler.OnInputMessage(msg);
			}
		}

		protected void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void member_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(e.PropertyName);
		}

		private void deviceInterface_InterfaceMessageReceived(object sender, InterfaceMessageEventArgs e)
		{
			OnInputMessage(e.Message);
		}
	}
}
