/*
 * Declares a command contract whose two execute methods each take two typed arguments.
 */
namespace EVTARA.FIT.Applications.Commanding
{
    public interface ICATCommand<T1, T2> : ICATCommandBase
    {
        void Execute(T1 param1, T2 param2);
        void ExecuteNow(T1 param1, T2 param2);
    }
}
