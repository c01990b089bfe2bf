/*
 * Keeps a settable zone count; the constructors take a profile and, optionally, existing names but
 * keep neither.
 */
using System.Collections.Generic;

using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class ProfileEditor
    {
        public ProfileEditor(InspectionProfile profile)
        {
        }

        public ProfileEditor(InspectionProfile profile, IEnumerable<string> existingNames)
        {
        }

        /// <summary>
        /// Auto-property that starts at zero until set.
        /// </summary>
        public int NumberOfZones { get; set; }
        public void UpdateSource() { }
        public void Close() { }
    }
}
