/*
 * Holds one inspection setup as plain settable values: fiber geometry, detection sensitivities,
 * scratch options and a nested criteria object.
 */
using System.Xml.Serialization;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFInspectionProfile
    {
        public SCFInspectionProfile()
        {
            Criteria = new SCFInspectionCriteria();
        }

        public string Name { get; set; }
        public string FiberType { get; set; }
        public double CladdingDiameter { get; set; }
        public double CoreDiameter { get; set; }
        public double CladdingChipSensitivity { get; set; }
        public double CladdingDirtSensitivity { get; set; }
        public double FerruleDirtSensitivity { get; set; }
        public double ScratchSensitivity { get; set; }
        public bool FindScratches { get; set; }
        public bool FindDarkScratches { get; set; }
        public int MaximumNumScratches { get; set; }

        /// <summary>
        /// Only this class can assign this property, and the constructor assigns a new instance, so
        /// it is never null; callers edit that one instance rather than replacing it.
        /// </summary>
        public SCFInspectionCriteria Criteria { get; private set; }
   }
}
