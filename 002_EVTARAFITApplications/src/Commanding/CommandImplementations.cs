using System;
using System.Windows.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.Applications.Commanding
{
	#region Base

	/// <summary>
	/// CAT action command.
	/// </summary>
	public class CATActionCommand : CATCommandBase, ICATCommand
	{
		Action _action;

		public CATActionCommand(Object owner, String name, Action action, ICanExecuteStrategy strategy, ILogger logger)
			: base(owner, name, strategy, logger) { _action = action; }

		public CATActionCommand(Object owner, String name, Action action, ILogger logger = null)
			: this(owner, name, action, new CanExecuteStrategy(), logger) { }

		public virtual void Execute()
		{
			// Log
			Logger.Trace("{0}.{1} Dispatching command...", _ownerTypeName, _name);
			CommandDispatcher.Current.Dispatch(DispatchedCommand.Create(this, _action, Logger));
		}

		public virtual void ExecuteNow()
		{
			// Log
			Logger.Trace("{0}.{1} Invoking command...", _ownerTypeName, _name);
			DispatchedCommand command = DispatchedCommand.Create(this, _action, Logger);
			command.DispatchedPriority = DispatcherPriority.Send;
			CommandDispatcher.Current.Dispatch(command);
		}

		protected override void ICommand_Execute(Object parameter)
		{
			// Invoke
			// Spec says to ignore the parameter unless T is a delegate type
			Execute();
		}

	}
	#endregion Base


	#region Single Parameter (Invoking SINGLE argument delegates)

	/// <summary>
	/// CAT action command.
	/// </summary>
	public class CATActionCommand<T> : CATCommandBase, ICATCommand<T>
	{
		Action<T> _action;

		public CATActionCommand(Object owner, String name, Action<T> action, ILogger logger = null)
			: base(owner, name, null, logger) { _action = action; }

		public virtual void Execute(T parameter)
		{

			// Log
			Logger.Trace("{0}.{1} Dispatching command...", _ownerTypeName, _name);
			CommandDispatcher.Current.Dispatch(DispatchedCommand.Create(this, _action, parameter, Logger));
		}

		public virtual void ExecuteNow(T parameter)
		{
			DispatchedCommand command = DispatchedCommand.Create(this, _action, parameter, Logger);
			command.DispatchedPriority = DispatcherPriority.Send;
			CommandDispatcher.Current.Dispatch(command);
		}

		protected override void ICommand_Execute(Object parameter)
		{
			// Invoke
			Execute((T)parameter);
		}

	}


	#region Selection Command

	/// <summary>
	/// SelectionCommand is a general purpose Command that has two modes of operation:
	/// 1. When HandleUISelection=TRUE, the command's parameter is managed internally. That is, 
	/// the default operation will handle "remembering" the parameter that was last passed in
	/// by the binding when the Command itself is executed by some UI control.
	/// Thus, in this mode, effectively either UI or programatic selection will still perform
	/// a selection change!
	/// 2. When HandleUISelection=FALSE, client should handle UI selection. This means that the
	/// command's parameter isnt managed internally. If/When the UI references the command
	/// through simple binding, there will be no selection change at all!
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class SelectionCommand<T> : CATActionCommand<T>, ISelectionCommand
	{
		public SelectionCommand(Object owner, String name, Action<T> action, Boolean handleUISelection, ILogger logger)
			: base(owner, name, action, logger) { HandleUISelection = handleUISelection; }

		public SelectionCommand(Object owner, String name, Action<T> action, ILogger logger)
			: this(owner, name, action, true, logger) { }

		#region ISelectionCommand Membs

		public bool HandleUISelection { get; private set; }

		#endregion
	}
	#endregion Selection Command


	public class ParameterizedCATActionCommand<T> : CATActionCommand<T>, IParameterizedCATCommand<T>
	{
		public ParameterizedCATActionCommand(Object owner, String name, Action<T> action, ILogger logger) : base(owner, name, action, logger) { }

		protected override void ICommand_Execute(Object parameter) { base.Execute(Param); }

		private T _param;
		public T Param
		{
			get { return _param; }
			set
			{
				if (!EqualityComparer<T>.Default.Equals(_param, value))
				{
					_param = value;
					NotifyPropertyChanged("Param");
				}
			}
		}

		public void Execute() { base.Execute(Param); }

		public void ExecuteNow() { base.ExecuteNow(Param); }
	}
	#endregion Single Parameter Variant


	#region 2-Parameters Variant <T1, T2>

	/// <summary>
	/// CAT action command.
	/// </summary>
	public class CATActionCommand<T1, T2> : CATCommandBase, ICATCommand<T1, T2>
	{
		Action<T1, T2> _action;

		public CATActionCommand(Object owner, String name, Action<T1, T2> action, ILogger logger)
			: base(owner, name, null, logger) { _action = action; }

		protected override void ICommand_Execute(Object parameter) { throw new NotSupportedException(); }

		public void Execute(T1 param1, T2 param2)
		{
			// Log
			Logger.Trace("{0}.{1} Dispatching command...", _ownerTypeName, _name);
			CommandDispatcher.Current.Dispatch(DispatchedCommand.Create(this, _action, param1, param2, Logger));
		}

		public void ExecuteNow(T1 param1, T2 param2)
		{
			DispatchedCommand command = DispatchedCommand.Create(this, _action, param1, param2, Logger);
			command.DispatchedPriority = DispatcherPriority.Send;
			CommandDispatcher.Current.Dispatch(command);
		}
	}

	public class ParameterizedCATActionCommand<T1, T2> : CATActionCommand<T1, T2>, IParameterizedCATCommand<T1, T2>
	{
		public ParameterizedCATActionCommand(Object owner, String name, Action<T1, T2> action, ILogger logger) : base(owner, name, action, logger) { }

		protected override void ICommand_Execute(Object parameter) { Execute(Param1, Param2); }

		private T1 _param1;
		public T1 Param1
		{
			get { return _param1; }
			set
			{
				if (!EqualityComparer<T1>.Default.Equals(_param1, value))
				{
					_param1 = value;
					NotifyPropertyChanged("Param1");
				}
			}
		}

		private T2 _param2;
		public T2 Param2
		{
			get { return _param2; }
			set
			{
				if (!EqualityComparer<T2>.Default.Equals(_param2, value))
				{
					_param2 = value;
					NotifyPropertyChanged("Param2");
				}
			}
		}

		public void Execute() { Execute(Param1, Param2); }

		public void ExecuteNow() { ExecuteNow(Param1, Param2); }
	}
	#endregion 2-Parameters Variant


	#region 3-Parameters Variant <T1, T2, T3>

	/// <summary>
	/// CAT action command.
	/// </summary>
	public class CATActionCommand<T1, T2, T3> : CATCommandBase, ICATCommand<T1, T2, T3>
	{
		Action<T1, T2, T3> _action;

		public CATActionCommand(Object owner, String name, Action<T1, T2, T3> action, ILogger logger)
			: base(owner, name, null, logger) { _action = action; }

		protected override void ICommand_Execute(Object parameter) { throw new NotSupportedException(); }

		public void Execute(T1 param1, T2 param2, T3 param3)
		{

			// Log
			Logger.Trace("{0}.{1} Dispatching command...", _ownerTypeName, _name);
			CommandDispatcher.Current.Dispatch(DispatchedCommand.Create(this, _action, param1, param2, param3, Logger));
		}

	}
	#endregion 3-Parameters Variant

}
