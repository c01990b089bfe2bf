/*
 * Declares can-execute strategies as boolean strategy chains with a change event; the typed form
 * also takes a parameter.
 */
using System;

namespace EVTARA.FIT.Applications.Commanding
{
    public interface ICanExecuteStrategy : IStrategyChain<bool>
    {
        event EventHandler CanExecuteChanged;
    }

    public interface ICanExecuteStrategy<T> : ICanExecuteStrategy, IStrategyChain<bool>
    {
        bool CanExecute(bool? previousValue, T parameter);
    }
}
