/*
 * Keeps connection path IDs as resurrection candidates; adding and removing each return a boolean
 * outcome.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.Devices
{
    public interface ISupportResurrection
    {
        bool AddResurrectionCandidate(object connectionPathID);
        bool RemoveResurrectionCandidate(object connectionPathID);

        IEnumerable<object> ResurrectionCandidates { get; }
    }
}
