using System;
using Microsoft.Practices.Prism.Events;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A delegate reference that by default does not keep the delegate's target alive.
    /// </summary>
    public class WeakDelegateReference : DelegateReference
    {
        public WeakDelegateReference(Delegate @delegate)
            : this(@delegate, false)
        {
        }

        public WeakDelegateReference(Delegate @delegate, bool keepReferenceAlive)
            : base(@delegate, keepReferenceAlive)
        {
        }

        /// <summary>
        /// Tells whether the delegate can still be called.
        /// </summary>
        public bool IsAlive
        {
            get { return Target != null; }
        }
    }
}
