/*
 * Routes commands to execution: CommandDispatcher hands each DispatchedCommand to a thread
 * marshaller, queued with InvokeAsync unless IsAsync is off or the command's priority is Send, in
 * which case Invoke is used. While a command runs it sits on a stack, so commands dispatched from
 * inside it record it as DispatchedBy, and ExecutingCommand reports the top.
 * NoDispatchCommandDispatcher runs each command directly on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace EVTARA.FIT.Applications.Commanding
{
	public interface ICommandDispatcher
	{
		void Dispatch(DispatchedCommand command);
		EVTARA.FIT.DotNetCommons.Threading.IThreadMarshaller Dispatcher { get; }
		Boolean IsAsync { get; set; }
	}

	/// <summary>
	/// Command Dispatcher
	/// </summary>
	public class CommandDispatcher : ICommandDispatcher
	{
		/// <summary>
		/// Process-wide default used by the command classes; the field is public and not readonly,
		/// so it can be replaced, for example with NoDispatchCommandDispatcher.
		/// </summary>
		public static ICommandDispatcher Current = new CommandDispatcher(new EVTARA.FIT.DotNetCommons.Threading.ThreadProcQueueThreadMarshaller("Commands"));

		/// <summary>
		/// DispatchedCommand Dispatcher
		/// </summary>
		protected EVTARA.FIT.DotNetCommons.Threading.IThreadMarshaller _dispatcher;
		/// <summary>
		/// Commands currently inside DispatchedExecute, innermost on top; a command dispatched
		/// while another runs nests above it.
		/// </summary>
		protected Stack<ICATCommandBase> _executingCommands;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dispatcher">Dispatcher</param>
		public CommandDispatcher(EVTARA.FIT.DotNetCommons.Threading.IThreadMarshaller dispatcher)
		{
			// Extract
			_dispatcher = dispatcher;
			IsAsync = true;
			_executingCommands = new Stack<ICATCommandBase>();
		}

		/// <summary>
		/// Dispatch a given DispatchedCommand 
		/// </summary>
		/// <param name="command"></param>
		public void Dispatch(DispatchedCommand command)
		{
			// Owner?
			if (_executingCommands.Count > 0)
			{
				// Only the top entry is recorded, so a command dispatched from within a nested
				// command is attributed to the innermost one running.
				command.DispatchedBy = _executingCommands.Peek();
			}

			// Send priority forces the Invoke path even when IsAsync is true; ExecuteNow sets Send
			// for this reason.
			if (command.DispatchedPriority != DispatcherPriority.Send && IsAsync)
			{
				_dispatcher.InvokeAsync(new Action<DispatchedCommand>(DispatchedExecute), command);
			}
			else
			{
				_dispatcher.Invoke(new Action<DispatchedCommand>(DispatchedExecute), command);
			}
		}
		/// <summary>
		/// Push before and pop after so the stack mirrors nesting; the Count check keeps Pop from
		/// throwing on an empty stack.
		/// </summary>
		private void DispatchedExecute(DispatchedCommand command)
		{
			// Push in
			_executingCommands.Push(command.Command);
			// DO it!!
			command.Execute();
			// Pop-off when done
			if (_executingCommands.Count > 0) { _executingCommands.Pop(); }
		}
		public ICATCommandBase ExecutingCommand
		{
			get
			{
				if (_executingCommands.Count > 0)
				{
					return _executingCommands.Peek();
				}
				return null;
			}
		}

		public Boolean IsAsync { get; set; }

		#region ICommandDispatcher Membs

		public EVTARA.FIT.DotNetCommons.Threading.IThreadMarshaller Dispatcher { get { return _dispatcher; } }

		#endregion

	}
}

namespace EVTARA.FIT.Applications.Commanding
{
	/// <summary>
	/// Command Dispatcher
	/// </summary>
	public class NoDispatchCommandDispatcher : ICommandDispatcher
	{
		/// <summary>
		/// Runs the command at once on the calling thread, with no DispatchedBy tracking.
		/// </summary>
		public void Dispatch(DispatchedCommand command)
		{
			command.Execute();
		}

		/// <summary>
		/// Always reports synchronous; assignments are ignored.
		/// </summary>
		public Boolean IsAsync { get { return false; } set { } }
		public EVTARA.FIT.DotNetCommons.Threading.IThreadMarshaller Dispatcher { get { return null; } }
	}
}
