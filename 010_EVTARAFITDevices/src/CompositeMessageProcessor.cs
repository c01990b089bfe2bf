using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Combines multiple <see cref="IMessageProcessor"/> objects into one.
	/// </summary>
	[Obsolete]
	public class CompositeMessageProcessor : IMessageProcessor
	{
		#region IMessageProcessor implementation

		/// <summary>
		/// See <see cref="IDeviceMessageProcessor.DeviceMessageReady"/>.
		/// </summary>
		public event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;

		/// <summary>
		/// Invoked when the concrete implementation has an <see cref="InterfaceMessage"/> to
		/// send to the device.
		/// </summary>
		public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;

		/// <summary>
		/// See <see cref="IInterfaceMessageProcessor.ProcessMessage"/>.
		/// </summary>
		public void ProcessMessage(InterfaceMessage interfaceMsg)
		{
			// Children run in the order they were added, and each receives the same message
			// instance.
			foreach (IMessageProcessor child in _children)
			{
				child.ProcessMessage(interfaceMsg);
			}
		}

		/// <summary>
		/// See <see cref="IDeviceMessageProcessor.ProcessMessage"/>.
		/// </summary>
		public void ProcessMessage(DeviceMessage deviceMsg)
		{
			foreach (IMessageProcessor child in _children)
			{
				child.ProcessMessage(deviceMsg);
			}
		}

		#endregion

		/// <summary>
		/// The list of child <see cref="IMessageProcessor"/> objects.
		/// </summary>
		public ReadOnlyCollection<IMessageProcessor> Children { get; private set; }

		private IList<IMessageProcessor> _children;

		/// <summary>
		/// Initializes a new <see cref="CompositeMessageProcessor"/> object.
		/// </summary>
		public CompositeMessageProcessor()
		{
			// Children wraps this same list, so it is a live read-only view that reflects later
			// AddChild and RemoveChild calls.
			_children = new List<IMessageProcessor>();
			Children = new ReadOnlyCollection<IMessageProcessor>(_children);
		}

		/// <summary>
		/// Adds a child <see cref="IMessageProcessor"/>.
		/// </summary>
		public void AddChild(IMessageProcessor child)
		{
			// A child added twice is listed twice and subscribed twice, so it processes each
			// message twice and its events are forwarded twice.
			_children.Add(child);
			child.InterfaceMessageReady += child_InterfaceMessageReady;
			child.DeviceMessageReady += child_DeviceMessageReady;
		}

		/// <summary>
		/// Removes a child <see cref="IMessageProcessor"/> object.
		/// </summary>
		public void RemoveChild(IMessageProcessor child)
		{
			// Removes only the first occurrence and one subscription. A child that is not present
			// is ignored.
			int index = _children.IndexOf(child);
			if (index >= 0)
			{
				_children.RemoveAt(index);
				child.InterfaceMessageReady -= child_InterfaceMessageReady;
				child.DeviceMessageReady -= child_DeviceMessageReady;
			}
		}

		//
		// Handles InterfaceMessageReady for all child IMessageProcessor objects.
		//
		private void child_InterfaceMessageReady(object sender, InterfaceMessageEventArgs e)
		{
			if (InterfaceMessageReady != null)
			{
				// Passes the child as sender, not this composite, so handlers can tell which child
				// raised the message.
				InterfaceMessageReady(sender, e);
			}
		}

		//
		// Handles DeviceMessageReady for all child IMessageProcessor objects.
		//
		private void child_DeviceMessageReady(object sender, DeviceMessageEventArgs e)
		{
			if (DeviceMessageReady != null)
			{
				DeviceMessageReady(sender, e);
			}
		}
	}
}
