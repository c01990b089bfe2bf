using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications.Commanding
{
	/// <summary>
	/// Base of the commands: owner and name, the CanExecute and IsSupported strategy chains,
	/// and ICommand for the views that bind to it.
	/// </summary>
	public abstract class CATCommandBase : ICATCommandBase, ICommand, INotifyPropertyChanged
	{
		protected string _ownerTypeName;
		protected string _name;
		protected ILogger Logger;

		// The chains hold their strategies weakly: the command keeps the ones it was given
		private List<IStrategyChain<bool>> _strategies = new List<IStrategyChain<bool>>();
		private Dictionary<object, List<IStrategyChain<bool>>> _pushedCanExecuteValues = new Dictionary<object, List<IStrategyChain<bool>>>();

		protected CATCommandBase(Object owner, String name, ICanExecuteStrategy strategy, ILogger logger)
		{
			_ownerTypeName = owner != null ? owner.GetType().Name.Replace("+", ".") : string.Empty;
			_name = name;
			Logger = logger ?? new NullLogger();
			CanExecuteStrategy = strategy ?? new CanExecuteStrategy();
			IsSupportedStrategy = new IsSupportedStrategy();
			DispatchedPriority = DispatcherPriority.Normal;
			CanExecuteStrategy.CanExecuteChanged += (s, e) => RaiseChanged(CanExecuteChanged, "CanExecute");
			IsSupportedStrategy.IsSupportedChanged += (s, e) => RaiseChanged(IsSupportedChanged, "IsSupported");
		}

		public event EventHandler CanExecuteChanged;
		public event EventHandler IsSupportedChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public ICanExecuteStrategy CanExecuteStrategy { get; private set; }
		public IsSupportedStrategy IsSupportedStrategy { get; private set; }

		public bool CanExecute { get { return CanExecuteStrategy.EffectiveValue; } }
		public bool IsSupported { get { return IsSupportedStrategy.EffectiveValue; } }

		public string Name { get { return _name; } }
		public string OwnerName { get { return _ownerTypeName; } }

		public DispatcherPriority DispatchedPriority { get; set; }

		public void AddCanExecuteStrategy(IStrategyChain<bool> strategy)
		{
			_strategies.Add(strategy);
			CanExecuteStrategy.Add(strategy);
		}

		public void RemoveCanExecuteStrategy(IStrategyChain<bool> strategy)
		{
			CanExecuteStrategy.Remove(strategy);
			_strategies.Remove(strategy);
		}

		public void AddIsSupportedStrategy(IStrategyChain<bool> strategy)
		{
			_strategies.Add(strategy);
			IsSupportedStrategy.Add(strategy);
		}

		public void RemoveIsSupportedStrategy(IStrategyChain<bool> strategy)
		{
			IsSupportedStrategy.Remove(strategy);
			_strategies.Remove(strategy);
		}

		/// <summary>
		/// Lets the evaluator set CanExecute's base value, now and each time one of its triggers changes.
		/// </summary>
		public void ConfigureCanExecuteStrategy(PropertyEvaluator<bool> evaluator)
		{
			evaluator.AddTarget(CanExecuteStrategy, "BaseValue");
			evaluator.Evaluate();
		}

		/// <summary>
		/// Lets the evaluator set IsSupported's base value, now and each time one of its triggers changes.
		/// </summary>
		public void ConfigureIsSupportedStrategy(PropertyEvaluator<bool> evaluator)
		{
			evaluator.AddTarget(IsSupportedStrategy, "BaseValue");
			evaluator.Evaluate();
		}

		/// <summary>
		/// Chains the requester's value into CanExecute until the requester pops its values.
		/// </summary>
		public void PushCanExecuteValue(object requester, bool value, Func<bool, bool, bool> chainingFunction)
		{
			List<IStrategyChain<bool>> values;
			if (!_pushedCanExecuteValues.TryGetValue(requester, out values))
			{
				values = new List<IStrategyChain<bool>>();
				_pushedCanExecuteValues.Add(requester, values);
			}
			var strategy = new StrategyChain<bool>(chainingFunction, value);
			values.Add(strategy);
			CanExecuteStrategy.Add(strategy);
		}

		public void PopCanExecuteValues(object requester)
		{
			List<IStrategyChain<bool>> values;
			if (_pushedCanExecuteValues.TryGetValue(requester, out values))
			{
				_pushedCanExecuteValues.Remove(requester);
				values.ForEach(CanExecuteStrategy.Remove);
			}
		}

		bool ICommand.CanExecute(object parameter)
		{
			return CanExecute;
		}

		void ICommand.Execute(object parameter)
		{
			ICommand_Execute(parameter);
		}

		protected abstract void ICommand_Execute(Object parameter);

		protected void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void RaiseChanged(EventHandler changed, string propertyName)
		{
			if (changed != null)
			{
				changed(this, EventArgs.Empty);
			}
			NotifyPropertyChanged(propertyName);
		}
	}
}
