/*
 * Declares the parameterless command contract; Execute and ExecuteNow take no arguments.
 */
namespace EVTARA.FIT.Applications.Commanding
{
    public interface ICATCommand : ICATCommandBase
    {
        void Execute();

        void ExecuteNow();
    }
}
