using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using EVTARA.FIT.USBPowerMeter;
using System.Timers;

namespace EVTARA.FIT.SmartClassFiber
{
	public class PacuDeviceHost : SCFDeviceHostBase, IDiscovery<TCPDeviceStream>
	{
		#region Fields

		internal const String DefaultIPAddress = "192.168.0.100";

		private ReadOnlyDeviceProperty<HardwareID[]> _usbStatusProp;

		/// <summary>
		/// Port A (5004) tcp device stream discovery object.
		/// This will discover our ports as we bring them up and
		/// allow us to advertise available TCPDeviceStreams
		/// to interested consumers.
		/// </summary>
		private TCPDeviceStreamDiscovery _portADisco;

		/// <summary>
		/// Port B (5005) tcp device stream discovery object.
		/// This will discover our ports as we bring them up and
		/// allow us to advertise available TCPDeviceStreams
		/// to interested consumers.
		/// </summary>
		private TCPDeviceStreamDiscovery _portBDisco;

		private HardwareID _portAConnection;
		private HardwareID _portBConnection;

		private Func<string> _ipAddressFunc;

		private Int32 _lostHeartbeatCount = 0;

		private DeviceEvent _powerOffEvent;

		private ReadOnlyDeviceProperty<int> _batteryLevel;
		private ReadOnlyDeviceProperty<double> _batteryLevelVolts;
		private ReadOnlyDeviceProperty<BatteryChargeState?> _batteryChargeState;
		private ReadOnlyDeviceProperty<BatteryHealth?> _batteryHealth;

		private System.Timers.Timer _batteryLevelPollTimer;
		private int _batteryPollStartTime;
		private const int BatteryPollInterval = 60 * 1000;

		#endregion

		#region Constructor

		/// <summary>
		/// Create a device host
		/// for the given SCF device interface
		/// </summary>
		/// <param name="deviceInterface">Device interface over the SCF binary msg stream</param>
		/// <param name="getIPAddressFunc">Supplies the IP address of the device ports</param>
		public PacuDeviceHost(SCFDeviceInterfaceBase deviceInterface, Func<String> getIPAddressFunc)
			: base(deviceInterface)
		{
			_usbStatusProp = new ReadOnlyDeviceProperty<HardwareID[]>("USBStatus", "USBStatus", _deviceInterface);
			_usbStatusProp.PropertyChanged += new PropertyChangeEventHandler<HardwareID[]>(usbStatusProp_PropertyChanged);

			_powerOffEvent = new DeviceEvent("Power");
			_powerOffEvent.MessageReceived += new Action(powerOffEvent_MessageReceived);

			_batteryLevel = new ReadOnlyDeviceProperty<int>("BatteryLevel", "BatteryLevel", _deviceInterface, -1, null);
			_batteryLevelVolts = new ReadOnlyDeviceProperty<double>("BatteryLevelVolts", "BatteryLevelVolts", _deviceInterface, _abortAllWaitingHandle);
			_batteryChargeState = new ReadOnlyDeviceProperty<BatteryChargeState?>("BatteryChargeState", "BatteryChargeState", _deviceInterface, _abortAllWaitingHandle);
			_batteryHealth = new ReadOnlyDeviceProperty<BatteryHealth?>("BatteryHealtH", "BatteryHealth", _deviceInterface, _abortAllWaitingHandle);
			_autoOffOnBatteryProp = new DeviceProperty<AutoOffTime?>("AutoOffOnBattery", "AutoOff_OnBattery", _deviceInterface, _abortAllWaitingHandle);
			_autoOffOnPowerProp = new DeviceProperty<AutoOffTime?>("AutoOffOnPower", "AutoOff_OnPower", _deviceInterface, _abortAllWaitingHandle);

			RegisterAllMembers(typeof(PacuDeviceHost));

			_portADisco = new TCPDeviceStreamDiscovery(5004);
			_portADisco.RestartDelayMS = DEFAULT_UNLOCK_TIMEOUT;

			_portADisco.ItemArrived += new EventHandler45<TCPDeviceStream>(portDisco_ItemArrived);
			_portADisco.ItemRemoved += new EventHandler45<TCPDeviceStream>(portDisco_ItemRemoved);

			_portBDisco = new TCPDeviceStreamDiscovery(5005);
			_portBDisco.RestartDelayMS = DEFAULT_UNLOCK_TIMEOUT;

			_portBDisco.ItemArrived += new EventHandler45<TCPDeviceStream>(portDisco_ItemArrived);
			_portBDisco.ItemRemoved += new EventHandler45<TCPDeviceStream>(portDisco_ItemRemoved);

			_ipAddressFunc = getIPAddressFunc ?? (() => DefaultIPAddress);

			var sdi = deviceInterface as SCFDeviceInterfaceBase;
			if (sdi != null)
			{
				sdi.LostHeartbeat += new CancelEventHandler(scfDevInt_LostHeartbeat);
				sdi.RegainedHeartbeat += new EventHandler(scfDevInt_RegainedHeartbeat);

				sdi.ConnectionTypeChanged += (o, e) => NotifyPropertyChanged("ConnectionType");
			}

			Connect();

			_batteryLevelPollTimer = new System.Timers.Timer(5 * 1000);
			_batteryLevelPollTimer.Elapsed += new ElapsedEventHandler(batteryLevelPollTimer_Elapsed);

			PortsReceiveBufferSize = 4096;
		}

		public void InitConnections()
		{
			if (!IsUnlocked)
			{
				TryUnlock();
			}

			_usbStatusProp.RequestValue();
			_batteryLevel.RequestValue();
			_batteryLevelPollTimer.Start();
			_batteryPollStartTime = Environment.TickCount;
		}

		public Int32 PortsReceiveBufferSize
		{ get; set; }

		public bool PortsUseDedicatedReadThread
		{ get; set; }

		#endregion

		#region Private Methods

		private void portDisco_ItemArrived(object sender, TCPDeviceStream e)
		{
			ResumeHeartbeat();

			if (ItemArrived != null)
			{
				ItemArrived(this, e);
			}
		}

		private void portDisco_ItemRemoved(object sender, TCPDeviceStream e)
		{
			if (ItemRemoved != null)
			{
				ItemRemoved(this, e);
			}
		}

		private void usbStatusProp_PropertyChanged(object sender, PropertyChangedEventArgs<HardwareID[]> args)
		{
			var usbState = args.NewValue;

			if (usbState.Length < 2)
			{
				return;
			}

			PortAConnection = usbState[0];
			PortBConnection = usbState[1];
		}

		private HardwareID PortAConnection
		{
			get
			{
				return _portAConnection;
			}
			set
			{
				if (_portAConnection != value)
				{
					_portAConnection = value;
					bool hasHardware = _portAConnection != HardwareID.None;

					if (hasHardware)
					{
						//Give ourselves a grace period to detect a device that was plugged in
						//slowly
						SlowHeartbeat();
					}

					_portADisco.HardwareID = _portAConnection;
					_portADisco.StreamFormat = GetStreamFormat(_portAConnection);
					_portADisco.ReceiveBufferSize = PortsReceiveBufferSize;
					_portADisco.UseDedicatedReadThread = PortsUseDedicatedReadThread;
					_portADisco.IPAddress = hasHardware ? _ipAddressFunc() : null;
				}
			}
		}

		private HardwareID PortBConnection
		{
			get
			{
				return _portBConnection;
			}
			set
			{
				if (_portBConnection != value)
				{
					_portBConnection = value;
					bool hasHardware = _portBConnection != HardwareID.None;

					if (hasHardware)
					{
						//Give ourselves a grace period to detect a device that was plugged in
						//slowly
						SlowHeartbeat();
					}

					_portBDisco.HardwareID = _portBConnection;
					_portBDisco.StreamFormat = GetStreamFormat(_portBConnection);
					_portBDisco.ReceiveBufferSize = PortsReceiveBufferSize;
					_portBDisco.UseDedicatedReadThread = PortsUseDedicatedReadThread;
					_portBDisco.IPAddress = hasHardware ? _ipAddressFunc() : null;
				}
			}
		}

		/// <summary>
		/// Returns DeviceStreatFormat value for given HW ID.
		/// IF the HwID doesn't have a specific mapping, but
		/// it is one of the HwIDs used for SCF and Pacus,
		/// will return "SCF" format. Else returns null to
		/// use default dataPortFormat for the discovery.
		/// </summary>
		private static string GetStreamFormat(HardwareID hardwareID)
		{
			if (hardwareID == OPMHardwareIDs.Minnow[0]) return "Minnow";

			if (hardwareID == OPMHardwareIDs.PowerChek[0]) return "PowerChek";

			if (HardwareIDs.All.Contains(hardwareID)) return "SCF";

			return null;
		}

		/// <summary>
		/// Give us some number of lost heartbeats that
		/// we will ignore...once we lose hearts much greater
		/// than this amount, we will disconnect
		/// </summary>
		private void scfDevInt_LostHeartbeat(object sender, CancelEventArgs e)
		{
			if (_lostHeartbeatCount < 2)
			{
				e.Cancel = true;
				_lostHeartbeatCount++;
			}
		}

		private void scfDevInt_RegainedHeartbeat(object sender, EventArgs e)
		{
			_lostHeartbeatCount = 0;
		}

		private void SlowHeartbeat()
		{
			var sdi = _deviceInterface as SCFDeviceInterfaceBase;
			if (sdi != null)
			{
				var bms = sdi.MsgStream as SCFBinaryMsgStream;
				if (bms != null)
				{
					//When slowly connected, use a longer heartbeat interval
					bms.HeartbeatIntervalMS = 5000; //5 second heartbeat interval
				}
			}
		}

		private void ResumeHeartbeat()
		{
			var sdi = _deviceInterface as SCFDeviceInterfaceBase;
			if (sdi != null)
			{
				var bms = sdi.MsgStream as SCFBinaryMsgStream;
				if (bms != null)
				{
					//Back to shorter heartbeat interval now that things are up
					bms.HeartbeatIntervalMS = 1500;
				}
			}
		}

		private void powerOffEvent_MessageReceived()
		{
			// Dispose ASAP.
			Dispose();
		}

		#endregion

		#region IDiscovery Implementation

		public IEnumerable<TCPDeviceStream> GetAvailableItems()
		{
			return _portADisco.GetAvailableItems().Concat(_portBDisco.GetAvailableItems());
		}

		public event EventHandler45<TCPDeviceStream> ItemArrived;

		public event EventHandler45<TCPDeviceStream> ItemRemoved;

		#endregion

		#region Public Methods

		/// <summary>
		/// Calls Dispose on all discovery machines that we have
		/// running, causing them to get cleaned up.  Discovery machines
		/// will need to be recreated to start listening again
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			_portADisco.Dispose();
			_portBDisco.Dispose();

			_batteryLevelPollTimer.Stop();
		}

		public Version LatestFirmwareVersion
		{
			get { return FirmwareResources.Pacu.Version; }
		}

		public FirmwareResult UpdateFirmware()
		{
			return UpdateFirmware(FirmwareResources.Pacu.Data);
		}

		public override void Reset()
		{
			base.Reset();
			ThreadPool.QueueUserWorkItem((o) =>
			{
				Thread.Sleep(DEFAULT_TIMEOUT);
				Dispose();
			});
		}

		private void batteryLevelPollTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			_batteryLevel.RequestValue();

			// Poll quicker if we know the battery level, or if the initial duration has passed.
			if (_batteryLevel.Value >= 0 || (Environment.TickCount - _batteryPollStartTime) > BatteryPollInterval)
			{
				_batteryLevelPollTimer.Interval = BatteryPollInterval;
			}
		}

		public int BatteryLevel
		{
			get
			{
				return _batteryLevel.Value;
			}
		}

		public double BatteryLevelVolts
		{
			get
			{
				double value;
				_batteryLevelVolts.GetValue((WaitTimeOut)DEFAULT_TIMEOUT, out value);
				return value;
			}
		}

		public BatteryChargeState? BatteryChargeState
		{
			get
			{
				BatteryChargeState? value;
				return _batteryChargeState.GetValue((WaitTimeOut)DEFAULT_TIMEOUT, out value) ? value : null;
			}
		}

		public BatteryHealth? BatteryHealth
		{
			get
			{
				BatteryHealth? value;
				return _batteryHealth.GetValue((WaitTimeOut)DEFAULT_TIMEOUT, out value) ? value : null;
			}
		}

		private DeviceProperty<AutoOffTime?> _autoOffOnBatteryProp;
		private DeviceProperty<AutoOffTime?> _autoOffOnPowerProp;

		public AutoOffTime? AutoOffOnBattery
		{
			get
			{
				if (!_autoOffOnBatteryProp.ValueInitialized)
				{
					AutoOffTime? value;
					_autoOffOnBatteryProp.GetValue((WaitTimeOut)DEFAULT_TIMEOUT, out value);
				}
				return _autoOffOnBatteryProp.Value;
			}
			set
			{
				if (!value.HasValue)
					throw new ArgumentNullException("value");
				_autoOffOnBatteryProp.SetValue((WaitTimeOut)DEFAULT_TIMEOUT, value);
			}
		}

		public AutoOffTime? AutoOffOnPower
		{
			get
			{
				if (!_autoOffOnPowerProp.ValueInitialized)
				{
					AutoOffTime? value;
					_autoOffOnPowerProp.GetValue((WaitTimeOut)DEFAULT_TIMEOUT, out value);
				}
				return _autoOffOnPowerProp.Value;
			}
			set
			{
				if (!value.HasValue)
					throw new ArgumentNullException("value");
				_autoOffOnPowerProp.SetValue((WaitTimeOut)DEFAULT_TIMEOUT, value);
			}
		}

		#endregion
	}
}
