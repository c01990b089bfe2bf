/*
 * Wraps one pending command invocation. A factory method captures the command, its action, its
 * arguments, and the command's CanExecute, IsSupported and priority at creation time; Execute
 * later runs the action with those cached arguments. Execute checks the captured flags rather than
 * the command's current ones, so a state change between creation and execution is not seen.
 * Failures from the action are logged with a generated id through a logger shared by all
 * instances. They are also reported on a shared CommandException event, which the static
 * constructor resolves once. DispatchedBy can be set before Execute so the log names the command
 * that dispatched this one.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;
using Unity;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// Encapsulates the underlying execution of an ICATCommand action, and caches the parameters.
    /// </summary>
    /// <remarks>
    /// Private constructor bcuase fields cannot be made read-only if the constructor doesn't initialize them.
    /// </remarks>
    public class DispatchedCommand
    {
        #region Static Constructor

        /// <summary>
        /// Runs once before first use and fills the two static fields that every instance reports
        /// through. Any failure in the container lookups, even one after the logger has resolved,
        /// replaces both fields with the local fallback logger and a NullEvent. The event field is
        /// therefore null only if GetRaisableEvent itself returns null.
        /// </summary>
        static DispatchedCommand()
        {
            // Try to get the logger from the container.
            // If that fails, create a null implementation,
            // because we otherwise have no way to
            // emit the debug messaging for badly handled exceptions.
            try
            {
                _ExceptionLogger = CATUnityExtensions.RootContainer.Resolve<EVTARA.FIT.Logging.ILogger>("ExceptionLogger");

                IEventScope topScope = CATUnityExtensions.RootContainer.Resolve<IEventScope>();

                // The event is later raised with the failing DispatchedCommand as both sender and
                // payload, so handlers can read ExceptionObject and ExceptionString from it.
                _ExceptionEvent = topScope.GetRaisableEvent<DispatchedCommand>("CommandException");
            }
            catch
            {
                _ExceptionLogger = LoggingService.GetLogger(typeof(DispatchedCommand));
                _ExceptionEvent = new NullEvent<DispatchedCommand>();
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Each overload pairs a command with an action of the same arity. Construction only goes
        /// through these, since the constructor is private and Init must run to fill the fields.
        /// </summary>
        public static DispatchedCommand Create(ICATCommand command, Action execAction, ILogger logger)
        {
            return new DispatchedCommand().Init(command, execAction, logger);
        }

        public static DispatchedCommand Create<T>(ICATCommand<T> command, Action<T> execAction, T param, ILogger logger)
        {
            return new DispatchedCommand().Init(command, execAction, param, logger);
        }

        public static DispatchedCommand Create<T1, T2>(ICATCommand<T1, T2> command, Action<T1, T2> execAction, T1 param1, T2 param2, ILogger logger)
        {
            return new DispatchedCommand().Init(command, execAction, param1, param2, logger);
        }

        public static DispatchedCommand Create<T1, T2, T3>(ICATCommand<T1, T2, T3> command, Action<T1, T2, T3> execAction, T1 param1, T2 param2, T3 param3, ILogger logger)
        {
            return new DispatchedCommand().Init(command, execAction, param1, param2, param3, logger);
        }

        #endregion

        #region Construction / Initialization

        private DispatchedCommand()
        {
        }

        /// <summary>
        /// Each Init overload stores the arguments in delegate order in _parameters, keeps the
        /// action as a plain Delegate, and snapshots CanExecute, IsSupported and DispatchedPriority
        /// from the command. The parameterless form stores an empty array, which DynamicInvoke
        /// accepts for a no-argument action.
        /// </summary>
        private DispatchedCommand Init(ICATCommand command, Action execAction, ILogger logger)
        {
            _parameters = new object[] { };
            _command = command;
            _execDelegate = execAction;
            _logger = logger;

            _canExecute = command.CanExecute;
            _isSupported = command.IsSupported;
            DispatchedPriority = command.DispatchedPriority;
    
            return this;
        }

        private DispatchedCommand Init<T>(ICATCommand<T> command, Action<T> execAction, T param, ILogger logger)
        {
            // Storing the argument as object boxes a value type, so a struct argument is copied
            // here and later changes to the caller's variable are not seen.
            _parameters = new object[] { param };
            _command = command;
            _execDelegate = execAction;
            _logger = logger;

            _canExecute = command.CanExecute;
            _isSupported = command.IsSupported;
            DispatchedPriority = command.DispatchedPriority;

            return this;
        }

        private DispatchedCommand Init<T1, T2>(ICATCommand<T1, T2> command, Action<T1, T2> execAction, T1 param1, T2 param2, ILogger logger)
        {
            _parameters = new object[] { param1, param2 };
            _command = command;
            _execDelegate = execAction;
            _logger = logger;

            _canExecute = command.CanExecute;
            _isSupported = command.IsSupported;
            DispatchedPriority = command.DispatchedPriority;

            return this;
        }

        private DispatchedCommand Init<T1, T2, T3>(ICATCommand<T1, T2, T3> command, Action<T1, T2, T3> execAction, T1 param1, T2 param2, T3 param3, ILogger logger)
        {
            _parameters = new object[] { param1, param2, param3 };
            _command = command;
            _execDelegate = execAction;
            _logger = logger;

            _canExecute = command.CanExecute;
            _isSupported = command.IsSupported;
            DispatchedPriority = command.DispatchedPriority;

            return this;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Tracing is optional: a null logger passed to Create skips these messages, while failures
        /// still go to the static exception logger.
        /// </summary>
        private void Trace(string s, params object[] args)
        {
            if (_logger != null)
            {
                _logger.Trace(s, args);
            }
        }

        /// <summary>
        /// Splits only on CRLF and drops empty entries, so a trace that uses bare LF line endings
        /// comes back as a single element.
        /// </summary>
        private static string[] ParseStackTrace(string stackTrace)
        {
            return stackTrace.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Produces the type's full name, then ": " and the message when the message is not empty,
        /// then a new line and the given trace. An empty message leaves just the type name on the
        /// first line.
        /// </summary>
        private static string FormatException(Exception e, string stackTrace)
        {
            string retVal = e.GetType().FullName;
            if (!string.IsNullOrEmpty(e.Message))
            {
                retVal += ": " + e.Message;
            }
            retVal += Environment.NewLine + stackTrace;
            return retVal;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns without running when either captured flag is false, checking CanExecute first. A
        /// command that is both disabled and unsupported therefore traces only the CanExecute
        /// message.
        /// </summary>
        public void Execute()
        {
            if (!_canExecute)
            {
                Trace("{0}.{1} Execute called but CanExecute is false.", _command.OwnerName, _command.Name);
                return;
            }

            if (!_isSupported)
            {
                Trace("{0}.{1} Execute called but IsSupported is false.", _command.OwnerName, _command.Name);
                return;
            }

            try
            {
                Trace("{0}.{1} Executing...", _command.OwnerName, _command.Name);
                // DynamicInvoke wraps anything the action throws in a TargetInvocationException,
                // which is why the handler below reads InnerException for the real error.
                _execDelegate.DynamicInvoke(_parameters);
                Trace("{0}.{1} Execution Finished.", _command.OwnerName, _command.Name);
            }
            catch (Exception ex)
            {
                var topOfExceptionStack = new System.Diagnostics.StackTrace(ex); // ignore the re-throw

                //Report the exception that is thrown from the command,
                //we get this from inner exception property.
                ExceptionObject = ex.InnerException;
                ExceptionString = ex.InnerException.ToString();

                // stash the exception info in the data property we use to report exceptions so
                // that if this is re-thrown it will be logged in the same way
                DateTime now = DateTime.Now;
                // Stamping the exception's Data dictionary lets any later logger that sees this
                // same exception object report the same time.
                ExceptionObject.Data["Timestamp"] = now;

                // The id is two hex fields joined by a hyphen: 8 digits of the hash of at most the
                // first 750 characters of the inner exception text, then 16 digits of
                // DateTime.ToBinary. Within one process, identical failures share the prefix and
                // differ in the suffix.
                string binaryTime = now.ToBinary().ToString("X16", CultureInfo.InvariantCulture);
                string exceptionTitleHash = ex.InnerException.ToString();
                if (exceptionTitleHash.Length > 750)
                {
                    exceptionTitleHash = exceptionTitleHash.Substring(0, 750);
                }
                exceptionTitleHash = exceptionTitleHash.GetHashCode().ToString("X8", CultureInfo.InvariantCulture);
                string exceptionId = string.Format("{0}-{1}", exceptionTitleHash, binaryTime);

                // Log the error message including the stack trace
                string dispatchedByStr = "";

                // The trailing space keeps the log line evenly spaced in both cases, whether it
                // reads "Owner.Name (dispatched by X.Y) threw" or, with an empty string,
                // "Owner.Name threw".
                if (_dispatchedBy != null)
                {
                    dispatchedByStr = string.Format("(dispatched by {0}.{1}) ", _dispatchedBy.OwnerName, _dispatchedBy.Name);
                }

                // Argument indices are not in reading order: the dispatcher text {3} and the id
                // {4} land in the first line, and the full exception text {2} comes after the line
                // break.
                _ExceptionLogger.Error("The command {0}.{1} {3}threw an exception (id={4}):\n{2}", _command.OwnerName, _command.Name, ExceptionString, dispatchedByStr, exceptionId);

                // Trigger our end of the exception handling event;
                // if it's not handled the catch will rethrow the exception so the system
                // doesn't try to continue
                if (_ExceptionEvent != null)
                {
                    // When an event is present, the exception stops here after logging and
                    // raising, and Execute returns normally.
                    _ExceptionEvent.RaiseEvent(new CATEventArgs<DispatchedCommand>(this, this));
                }
                else
                {
                    // Reached only when the scope returned a null event. This rethrows the
                    // wrapping TargetInvocationException, not the inner exception, with its stack
                    // intact.
                    throw;
                }

            }
        }
        #endregion

        #region Public Properties

        public ICATCommandBase Command
        {
            get { return _command; }
        }

        /// <summary>
        /// Set by whoever dispatches this command from inside another command; it is read only when
        /// building the error log line.
        /// </summary>
        public ICATCommandBase DispatchedBy
        {
            get { return _dispatchedBy; }
            set { _dispatchedBy = value; }
        }

        /// <summary>
        /// Copied from the command at creation but settable, so a dispatcher can change the
        /// priority of this one invocation without touching the command.
        /// </summary>
        public DispatcherPriority DispatchedPriority
        {
            get;
            set;
        }
        /// <summary>
        /// Both stay null until Execute catches a failure; they then hold the inner exception and
        /// its ToString text.
        /// </summary>
        public string ExceptionString
        {
            get;
            private set;
        }
        public Exception ExceptionObject
        {
            get;
            private set;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The event that is fired to allow exception handling to report exceptions
        /// </summary>
        private static EVTARA.FIT.Applications.Events.IRaisableEvent<DispatchedCommand> _ExceptionEvent;
        private static EVTARA.FIT.Logging.ILogger _ExceptionLogger;

        private ICATCommandBase _command;
        private ICATCommandBase _dispatchedBy;
        /// <summary>
        /// Typed as Delegate so all four arities share one field and one DynamicInvoke path.
        /// </summary>
        private Delegate _execDelegate;
        private EVTARA.FIT.Logging.ILogger _logger;

        // Add fields to cache the command invocation parameters.
        private object[] _parameters;

        /// <summary>
        /// Snapshots taken in Init; Execute never rereads the command's live values.
        /// </summary>
        private bool _canExecute;
        private bool _isSupported;

        #endregion
    }
}
