/*
 * Inert commands, one parameterless and one generic, built with no owner, name, strategy or
 * logger, whose can-execute base value is set to false and whose execute methods do nothing.
 */
using System;

namespace EVTARA.FIT.Applications.Commanding
{
	public class NullCATCommand : CATCommandBase, ICATCommand
	{
		public NullCATCommand() : base(null, null, null, null) { CanExecuteStrategy.BaseValue = false; }

		protected override void ICommand_Execute(Object parameter) { }

		public void Execute() { }

		public void ExecuteNow() { }
	}

	public class NullCATCommand<T> : CATCommandBase, ICATCommand<T>
	{
		public NullCATCommand() : base(null, null, null, null) { CanExecuteStrategy.BaseValue = false; }

		protected override void ICommand_Execute(Object parameter) { }

		public void Execute(T param) { }

		public void ExecuteNow(T param) { }
	}
}
