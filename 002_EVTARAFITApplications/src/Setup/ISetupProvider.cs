/*
 * Declares a provider that contributes its setup to a given setup group.
 */
namespace EVTARA.FIT.Applications.Setup
{
    public interface ISetupProvider
    {
        void ProvideSetup(ISetupGroup setupGroup);
    }
}
