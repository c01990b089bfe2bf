/*
 * Declares a module with a single Load entry point.
 */
namespace EVTARA.FIT.Applications
{
    public interface IModule
    {
        void Load();
    }
}
