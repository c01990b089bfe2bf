/*
 * Declares a chain of strategies over T, with a base value, an effective value, and links that can
 * be added or removed.
 */
using System;

namespace EVTARA.FIT.Applications
{
    public interface IStrategyChain<T>
    {
        T BaseValue { get; set; }
        T EffectiveValue { get; }
        T GetEffectiveValue(T previousValue);
        
        event EventHandler EffectiveValueChanged;

        void Add(IStrategyChain<T> strategy);
        void Remove(IStrategyChain<T> strategy);
    }
}
