/*
 * Binds a generic device command to one device so it can be used as a plain ICATCommand and as a
 * WPF ICommand. The wrapper keeps only the device and a display name. Every other member forwards
 * to the inner command, and each execute call passes it the stored device.
 */
namespace EVTARA.FIT.FiberChek.Application.Devices
{
	using System;
	using System.Windows.Input;
	using System.Windows.Threading;

	using EVTARA.FIT.Applications;
	using EVTARA.FIT.Applications.Commanding;

	/// <summary>
	/// Command for Device Setup.
	/// Decorator class for command that needs to be executed on GUI thread only and it has an event that should be called on GUI thread,
	/// like IsSupportedChanged, CanExecuteChanged
	///  Used for devices like ILX, Probe, Prober, Switch
	/// </summary>
	/// <typeparam name="TDevice">device type</typeparam>
	public class DeviceSetupCommandWrapper<TDevice> : ICATCommand, ICommand
	{
		/// <summary>
		/// Never null after construction, since every member dereferences it.
		/// </summary>
		private ICATCommand<TDevice> _deviceSetupCommand;

		public DeviceSetupCommandWrapper(ICATCommand<TDevice> deviceSetupCommand, TDevice device, string deviceDisplayName)
		{
			// Only the command is checked; a null device or display name is accepted and passed on
			// as is.
			if (deviceSetupCommand == null)
			{
				throw new ArgumentNullException("deviceSetupCommand");
			}

			_deviceSetupCommand = deviceSetupCommand;
			Device = device;
			Name = deviceDisplayName;
		}

		public TDevice Device { get; private set; }

		public void Execute()
		{
			_deviceSetupCommand.Execute(Device);
		}

		public void ExecuteNow()
		{
			_deviceSetupCommand.ExecuteNow(Device);
		}

		/// <summary>
		/// Handlers are attached to the inner command's event, so the inner command raises them and
		/// removing them here detaches them there.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add
			{
				_deviceSetupCommand.CanExecuteChanged += value;
			}
			remove
			{
				_deviceSetupCommand.CanExecuteChanged -= value;
			}
		}

		public bool CanExecute
		{
			get
			{
				return _deviceSetupCommand.CanExecute;
			}
		}

		public void AddCanExecuteStrategy(IStrategyChain<bool> strategy)
		{
			_deviceSetupCommand.AddCanExecuteStrategy(strategy);
		}

		public void RemoveCanExecuteStrategy(IStrategyChain<bool> strategy)
		{
			_deviceSetupCommand.RemoveCanExecuteStrategy(strategy);
		}

		public void PushCanExecuteValue(object requester, bool value, Func<bool, bool, bool> chainingFunction)
		{
			_deviceSetupCommand.PushCanExecuteValue(requester, value, chainingFunction);
		}

		public void PopCanExecuteValues(object requester)
		{
			_deviceSetupCommand.PopCanExecuteValues(requester);
		}


		public event EventHandler IsSupportedChanged
		{
			add
			{
				_deviceSetupCommand.IsSupportedChanged += value;
			}
			remove
			{
				_deviceSetupCommand.IsSupportedChanged -= value;
			}
		}

		public bool IsSupported
		{
			get
			{
				return _deviceSetupCommand.IsSupported;
			}
		}

		public void AddIsSupportedStrategy(IStrategyChain<bool> strategy)
		{
			_deviceSetupCommand.AddIsSupportedStrategy(strategy);
		}

		public void RemoveIsSupportedStrategy(IStrategyChain<bool> strategy)
		{
			_deviceSetupCommand.RemoveIsSupportedStrategy(strategy);
		}

		/// <summary>
		/// Set from the constructor's display name rather than taken from the inner command, unlike
		/// OwnerName.
		/// </summary>
		public string Name { get; private set; }

		public string OwnerName
		{
			get
			{
				return _deviceSetupCommand.OwnerName;
			}
		}

		public DispatcherPriority DispatchedPriority
		{
			get
			{
				return _deviceSetupCommand.DispatchedPriority;
			}
		}

		#region ICommand

		/// <summary>
		/// The WPF parameter is ignored; the answer comes from the inner command's state, not from
		/// the argument.
		/// </summary>
		bool ICommand.CanExecute(object parameter)
		{
			return _deviceSetupCommand.CanExecute;
		}

		/// <summary>
		/// The parameter is ignored, so a bound CommandParameter never reaches the device command;
		/// the stored Device is always used.
		/// </summary>
		public void Execute(object parameter)
		{
			_deviceSetupCommand.Execute(Device);
		}

		#endregion
	}
}
