/*
 * Declares what every command exposes regardless of arity. CanExecute and IsSupported each have a
 * change event and add/remove methods for IStrategyChain<bool> strategies, alongside name, owner
 * and priority. DispatchedCommand copies the two flags and the priority at creation and logs Name
 * and OwnerName.
 */
using System;
using System.Windows.Threading;

namespace EVTARA.FIT.Applications.Commanding
{
    public interface ICATCommandBase
    {
        event EventHandler CanExecuteChanged;
        bool CanExecute { get; }
        void AddCanExecuteStrategy(IStrategyChain<bool> strategy);
        void RemoveCanExecuteStrategy(IStrategyChain<bool> strategy);
        /// <summary>
        /// The extension overload in CATCommandExtensions calls this with ChainingFunctions.AND.
        /// </summary>
        void PushCanExecuteValue(object requester, bool value, Func<bool, bool, bool> chainingFunction);
        void PopCanExecuteValues(object requester);

        event EventHandler IsSupportedChanged;
        bool IsSupported { get; }
        void AddIsSupportedStrategy(IStrategyChain<bool> strategy);
        void RemoveIsSupportedStrategy(IStrategyChain<bool> strategy);

        string Name { get; }
        string OwnerName { get; }

        /// <summary>
        /// The command's execution priority.
        /// </summary>
        DispatcherPriority DispatchedPriority { get; }
    }
}
