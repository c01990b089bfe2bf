/*
 * Maps a microscope to its profile store, with a default store.
 */
using System.Xml.Serialization;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Profiles
{
    public interface IProfileStoreMap
    {
        IProfileStore GetStore(MicroscopeBase microscope);

        IProfileStore GetDefaultStore();
    }
}
