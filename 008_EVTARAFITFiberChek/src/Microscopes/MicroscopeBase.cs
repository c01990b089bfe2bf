namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Base of the microscope models (SCFMicroscope).
    /// </summary>
    public abstract class MicroscopeBase
    {
        /// <summary>
        /// What the microscope's capture button does.
        /// </summary>
        public enum ButtonBehavior
        {
            Test,
            FreezeAndTest,
            FreezeImageOnly,
        }
    }
}
