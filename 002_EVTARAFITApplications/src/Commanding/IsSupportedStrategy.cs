/*
 * Declares the is-supported strategy contract and a StrategyChain<bool> implementation of it.
 * IsSupportedChanged is only an alias that adds and removes handlers on the chain's
 * EffectiveValueChanged.
 */
using System;

namespace EVTARA.FIT.Applications.Commanding
{
    public interface IIsSupportedStrategy : IStrategyChain<bool>
    {
        event EventHandler IsSupportedChanged;
    }

    public class IsSupportedStrategy : StrategyChain<bool>, IIsSupportedStrategy
    {
        /// <summary>
        /// Defaults to ChainingFunctions.BaseValue; the other constructor lets the caller choose
        /// the combining function.
        /// </summary>
        public IsSupportedStrategy()
            : base(ChainingFunctions.BaseValue, true)
        {
        }

        public IsSupportedStrategy(Func<bool, bool, bool> chainingFunction) :
            base(chainingFunction, true) { }

        public event EventHandler IsSupportedChanged
        {
            add { EffectiveValueChanged += value; }
            remove { EffectiveValueChanged -= value; }
        }
    }
}
