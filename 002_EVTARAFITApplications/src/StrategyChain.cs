using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications {
    /// <summary>
    /// Provides a default implementation of IStrategyChain&lt;T>.
    /// <para>
    /// This class maintains a collection of "chained" strategy instances,
    /// which themselves must be instances of StrategyChain&lt;T> (therefore
    /// chains must form a tree structure, <em>not</em> a cyclic graph). The
    /// "chaining function" for each instance in the tree is then invoked,
    /// starting at this instance and ending with the strategies nested
    /// deepest in the tree, such that the resulting value is taken to be
    /// the "effective value" of this instance. The value of any chained strategy
    /// effectively determines a new base value for its parent in the tree,
    /// and the chaining function determines how the child value will affect
    /// or limit its parent's value.
    /// </para>
    /// <para>
    /// Though definitions of "chaining function" can makes as much sense as one wishes,
    /// some common, though not <em>de Rigueur</em>, definitions would include:
    /// </para>
    /// <para>
    /// minimum chaining function:
    /// <code>
    ///     delegate(UInt32 parentValue, UInt32 chainedValue) {
    ///         return Math.Min(parentValue, chainedValue);
    ///     }
    /// </code>
    /// </para>
    /// <para>
    /// maximum chaining function:
    /// <code>
    ///     delegate(UInt32 parentValue, UInt32 chainedValue) {
    ///         return Math.Max(parentValue, chainedValue);
    ///     }
    /// </code>
    /// </para>
    /// </summary>
    /// 
    /// <typeparam name="T">
    /// The types of value that this strategy is presenting.
    /// For example the max Unity strategy could take an
    /// arbitrary strategy of UInt32 as an input and provide
    /// another strategy of the same type.
    /// </typeparam>
    public class StrategyChain<T> : IStrategyChain<T> {


        public static readonly Func<T, T, T> BaseValueChainingFunction =
            delegate(T previousValue, T baseValue) {
                return baseValue;
            };


        protected T _baseValue;


        protected T _effectiveValue;


        protected IEqualityComparer<T> _eqComp;


        protected Func<T, T, T> _chainingFunction;


        protected WeakReferenceCollection<IStrategyChain<T>> _chainedStrategies;


        public event EventHandler EffectiveValueChanged;



        /// <summary>
        /// Initializes a new instance of StrategyChain&lt;T> with the
        /// <see cref="BaseValueChainingFunction"/> "chaining function,"
        /// which passes this instance's <see cref="BaseValue"/> through
        /// as the value it contributes to the chain.
        /// </summary>
        public StrategyChain() : this(BaseValueChainingFunction) { }


        /// <summary>
        /// Initializes a new instance of StrategyChain&lt;T> with the
        /// specified "chaining function," which will be used to determine
        /// how any chained strategies will affect the effective value
        /// exposed by this instance. The specified function is invoked
        /// with BaseValue (or NextValue if this instance is being
        /// chained into another instance) as the seed value for the function.
        /// </summary>
        /// 
        /// <param name="chainingFunction">
        /// The delegate/function that will be called when effective value
        /// is computed, most notably: when one of the chained strategies'
        /// effective value changes, or whenever GetEffectiveValue() is called.
        /// </param>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if: <paramref name="chainingFunction"/> is null.
        /// </exception>
        public StrategyChain(Func<T, T, T> chainingFunction) : this(chainingFunction, default(T)) { }


        /// <summary>
        /// Initializes a new instance of StrategyChain&lt;T> with the
        /// specified "chaining function" and base value.
        /// 
        /// <see cref="StrategyChain&lt;T>(Func&lt;T, T, T>)"/>.
        /// </summary>
        /// 
        /// <param name="chainingFunction">
        /// The delegate/function that will be called when effective value
        /// is computed, most notably: when one of the chained strategies'
        /// effective value changes, or whenever GetEffectiveValue() is called.
        /// </param>
        /// 
        /// <param name="baseValue">
        /// The seed base value for this strategy in the absence of
        /// any chained strategies or if every chained instance chose
        /// to not affect the outer value (in the specific inheritance
        /// and implementation of chainingFunction).
        /// </param>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if: <paramref name="chainingFunction"/> is null.
        /// </exception>
        public StrategyChain(Func<T, T, T> chainingFunction, T baseValue) : this(chainingFunction, baseValue, EqualityComparer<T>.Default) { }


        /// <summary>
        /// Initializes a new instance of StrategyChain&lt;T> with the
        /// specified "chaining function," base value and equality comparer.
        /// </summary>
        /// 
        /// <param name="chainingFunction">
        /// The delegate/function that will be called when effective value
        /// is computed, most notably: when one of the chained strategies'
        /// effective value changes, or whenever GetEffectiveValue() is called.
        /// </param>
        /// 
        /// <param name="baseValue">
        /// The seed base value for this strategy in the absence of
        /// any chained strategies or if every chained instance chose
        /// to not affect the outer value (in the specific inheritance
        /// and implementation of chainingFunction).
        /// </param>
        /// 
        /// <param name="equalityComparer">
        /// Comparer used when setting a new effective value to determine
        /// if this strategy should fire a value change event.
        /// </param>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if: <paramref name="chainingFunction"/> is null;
        /// or if: <paramref name="equalityComparer"/> is null.
        /// </exception>
        public StrategyChain(Func<T, T, T> chainingFunction, T baseValue, IEqualityComparer<T> equalityComparer) {
            if (chainingFunction == null) {
                throw new ArgumentNullException("chainingFunction");
            }
            if (equalityComparer == null) {
                throw new ArgumentNullException("equalityComparer");
            }
            _chainingFunction = chainingFunction;
            _chainedStrategies = new WeakReferenceCollection<IStrategyChain<T>>();
            _effectiveValue = _baseValue = baseValue;
            _eqComp = equalityComparer;
        }


        /// <summary>
        /// Gets or sets the base value of this strategy; if
        /// the current value is different from the new value,
        /// the old value is replaced and the EffectiveValueChanged
        /// event is fired.
        /// </summary>
        /// 
        /// <remarks>
        /// If the new value is the same as the current value (compared
        /// using the equality comparer provided at construction),
        /// no action is taken.
        /// </remarks>
        public T BaseValue {
            get { return _baseValue; }
            set {
                if (!_eqComp.Equals(_baseValue, value)) {
                    _baseValue = value;
                    UpdateEffectiveValue();
                }
            }
        }


        /// <summary>
        /// Gets the effective value for this strategy, as determined by
        /// the "chaining function" provided at construction, which is
        /// typically an aggregate of the values of all chained strategies.
        /// If there are no chained strategies, EffectiveValue is exactly
        /// equal to BaseValue. If the new value is different from the
        /// current value, the old value is replaced and the EffectiveValueChanged
        /// event is fired.
        /// </summary>
        public T EffectiveValue {
            get { return _effectiveValue; }
            protected set {
                if (!_eqComp.Equals(_effectiveValue, value)) {
                    _effectiveValue = value;
                    if (EffectiveValueChanged != null) {
                        EffectiveValueChanged(this, EventArgs.Empty);
                    }
                }
            }
        }



        /// <summary>
        /// Computes the effective value for this strategy by calling
        /// the "chaining function" over all chained strategies, and
        /// using the resulting value (or <c>previousValue</c> if there
        /// are no chained strategies) to seed the computation with
        /// this instance's <see cref="BaseValue"/> property.
        /// </summary>
        /// 
        /// <param name="previousValue">
        /// If this instance is being chained into another strategy
        /// (i.e., has been passed as an argument to <c>Add()</c> on
        /// another instance), <c>previousValue</c> represents the
        /// target strategy's base value, which should be passed through
        /// the chaining function with this instance's <see cref="BaseValue"/>
        /// property; if this instance is not being chained into another,
        /// then previousValue can be set to a "neutral" or "ignored" value.
        /// </param>
        /// 
        /// <returns>
        /// The effective value of this instance.
        /// </returns>
        public T GetEffectiveValue(T previousValue) {
            var value = _chainingFunction(previousValue, _baseValue);
            foreach (var strategy in _chainedStrategies) {
                value = strategy.GetEffectiveValue(value);
            }
            return value;
        }



        /// <summary>
        /// Adds the specified strategy to this instance's collection
        /// of "chained" strategies. This <em>must</em> be a strategy
        /// that wraps this instance, as the "chaining function" is expected
        /// to use whatever base value was computed previously.
        /// </summary>
        /// 
        /// <param name="strategy">
        /// The strategy to add to the collection.
        /// </param>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if: <paramref name="strategy"/> is null.
        /// </exception>
        public void Add(IStrategyChain<T> strategy) {
            if (strategy == null) {
                throw new ArgumentNullException("strategy");
            }
            _chainedStrategies.Add(strategy);
            strategy.EffectiveValueChanged += chainedStgy_EffectiveValueChanged;
            UpdateEffectiveValue();
        }


        /// <summary>
        /// Removes the specified strategy from this instance's collection
        /// of "chained" strategies, if present.
        /// </summary>
        /// 
        /// <param name="strategy">
        /// The strategy to remove.
        /// </param>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if: <paramref name="strategy"/> is null.
        /// </exception>
        public void Remove(IStrategyChain<T> strategy) {
            if (strategy == null) {
                throw new ArgumentNullException("strategy");
            }
            _chainedStrategies.Remove(strategy);
            strategy.EffectiveValueChanged -= chainedStgy_EffectiveValueChanged;
            UpdateEffectiveValue();
        }



        /// <summary>
        /// Recomputes the effective value of this instance,
        /// and stores the value in the <see cref="EffectiveValue"/>
        /// property. If the new effective value is different from
        /// the old effective value, the <see cref="EffectiveValueChanged"/>
        /// event is fired.
        /// </summary>
        /// 
        /// <seealso cref="EffectiveValue"/>
        /// 
        /// <seealso cref="EffectiveValueChanged"/>
        /// 
        /// <seealso cref="GetEffectiveValue(T)"/>
        protected void UpdateEffectiveValue() {
            T value = _baseValue;
            foreach (var strategy in _chainedStrategies) {
                value = strategy.GetEffectiveValue(value);
            }
            EffectiveValue = value;
        }


        private void chainedStgy_EffectiveValueChanged(object sender, EventArgs e) {
            UpdateEffectiveValue();
        }

    }
}
