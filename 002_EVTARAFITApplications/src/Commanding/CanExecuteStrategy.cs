/*
 * A can-execute strategy: a boolean strategy chain whose base value starts at true, exposing the
 * chain's effective-value change event as CanExecuteChanged.
 */
using System;

namespace EVTARA.FIT.Applications.Commanding
{
	public class CanExecuteStrategy : StrategyChain<bool>, ICanExecuteStrategy
	{
		#region IsEnabled Members

		public CanExecuteStrategy() : base(ChainingFunctions.BaseValue, true) { }
		public CanExecuteStrategy(Func<bool, bool, bool> chainingFunction) : base(chainingFunction, true) { }

		public event EventHandler CanExecuteChanged
		{
			add { EffectiveValueChanged += value; }
			remove { EffectiveValueChanged -= value; }
		}


		#endregion
	}

}
