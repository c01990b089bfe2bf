using System;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Devices
{
	[Obsolete]
	public class DiscoveryEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DiscoveryEventArgs{T}"/> class.
		/// </summary>
		public DiscoveryEventArgs(T item, DiscoveryEventType eventType)
		{
			Item = item;
			EventType = eventType;
		}

		/// <summary>
		/// Gets device for which the event was raised.
		/// </summary>
		public T Item { get; protected set; }
		
		public DiscoveryEventType EventType { get; protected set; }
	}
	
	[Obsolete]
	public class DeviceDiscoveryEventArgs<T> : DiscoveryEventArgs<T>
		where T : IDeviceInterface
	{
		public DeviceDiscoveryEventArgs(T deviceInterface, DiscoveryEventType eventType)
			: base(deviceInterface, eventType)
		{
		}

		public T DeviceInterface
		{
			get { return Item; }
		}
	}

	public class Discoverable<T> : IDiscoverable, IEquatable<T>
	{
		private System.Collections.Generic.IEqualityComparer<T> _comparer;
		
		public Discoverable()
		{
			_comparer = System.Collections.Generic.EqualityComparer<T>.Default;
		}
		
		public Discoverable(T item)
		{
			_comparer = System.Collections.Generic.EqualityComparer<T>.Default;
			Item = item;
		}

		public T Item { get; set; }

		#region IEquatable<T> implementation
		
		bool IEquatable<T>.Equals(T other)
		{
			return _comparer.Equals(Item, other);
		}

		#endregion		
		
		public static implicit operator T(Discoverable<T> d)
		{
			return d.Item;
		}
		
		public static implicit operator Discoverable<T>(T item)
		{
			return new Discoverable<T>(item);
		}
	}

	public class DeviceInfo : IDeviceInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceInfo"/> class.
		/// </summary>
		public DeviceInfo()
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceInfo"/> class.
		/// </summary>
		public DeviceInfo(IDeviceInfo other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			Model = other.Model;
			SerialNumber = other.SerialNumber;
			FirmwareVersion = other.FirmwareVersion;
			CalibrationDate = other.CalibrationDate;
		}

		public string Model { get; set; }
		
		public string SerialNumber { get; set; }
		
		public Version FirmwareVersion { get; set; }
		
		public DateTime? CalibrationDate { get; set; }
	}

	/// <summary>
	/// Data object for messages sent to and received from the interface.
	/// </summary>
	[Obsolete("Use InterfaceMessage class in EVTARA.FIT.Communication project.")]
	public class InterfaceMessage : EVTARA.FIT.Communication.IMessage<string, object>, IDisposable
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="EVTARA.FIT.Devices.InterfaceMessage"/> class.
		/// </summary>
		public InterfaceMessage(object msgType)
			: this(msgType, null, false)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EVTARA.FIT.Devices.InterfaceMessage"/> class.
		/// </summary>
		public InterfaceMessage(object msgType, object data)
			: this(msgType, data, false)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EVTARA.FIT.Devices.InterfaceMessage"/> class.
		/// </summary>
		public InterfaceMessage(object msgType, object data, bool hasError)
		{
			MessageType = msgType;
			Data = data;
			HasError = hasError;
		}

		
		#endregion
		
		#region Supporting Methods

		private static bool IsCompatibleType(MessageType msgType, object data)
		{
			bool result = false;
			foreach (Type t in msgType.MessageDataTypes)
			{
				result |= IsCompatibleType(data, t);
			}
			return result;
		}
		
		private static bool IsCompatibleType(object obj, Type t)
		{
			bool result = false;
			try
			{
				Convert.ChangeType(obj, t);
				result = true;
			}
			catch
			{
			}
			return result;
		}
		
		#endregion

		#region Public Members

		/// <summary>
		/// Gets the message identifier.
		/// </summary>
		public object MessageType { get; protected set; }

		/// <summary>
		/// Gets data associated with the message, if any.
		/// </summary>
		public object Data { get; protected set; }

		/// <summary>
		/// Gets the message identifier as the header text (see <see cref="MessageType"/>).
		/// </summary>
		public string Header
		{
			get { return MessageType as string; }
		}

		/// <summary>
		/// Gets the message data (see <see cref="Data"/>).
		/// </summary>
		public object Payload
		{
			get { return Data; }
		}

		#region IDisposable implementation
		
		public void Dispose()
		{
			if (Data is IDisposable)
			{
				((IDisposable)Data).Dispose();
			}
		}

		#endregion
		
		/// <summary>
		/// Gets whether or not data in this message resulted from an error.
		/// </summary>
		public bool HasError { get; protected set; }

		#endregion
	}
}
