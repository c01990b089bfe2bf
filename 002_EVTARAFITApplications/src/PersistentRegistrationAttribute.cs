/*
 * Parameterless marker attribute that the compiler allows only on interface declarations.
 */
using System;

namespace EVTARA.FIT.Applications
{
    [AttributeUsage(AttributeTargets.Interface)]
    public class PersistentRegistrationAttribute : System.Attribute
    {
        public PersistentRegistrationAttribute() { }
    }
}
