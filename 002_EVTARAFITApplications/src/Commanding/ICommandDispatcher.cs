using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Applications.Commanding
{
    public interface ICommandDispatcher
    {
        /// <summary>
        /// Dispatches the provided command on the underlying MarshalContext.
        /// </summary>
        /// <param name="command">The command to dispatch.</param>
        void Dispatch(DispatchedCommand command);

        /// <summary>
        /// Gets or sets a value indicating whether we wait for the UI to execute the action
        /// or dispatch and just move in.
        /// </summary>
        bool IsAsync { get; set; }

        /// <summary>
        /// Gets an IThreadMarshaller used to marshal CAT Command calls to
        /// the appropriate thread for the specific CommandDispatcher type.
        /// </summary>
        IThreadMarshaller Dispatcher { get; }
    }
}
