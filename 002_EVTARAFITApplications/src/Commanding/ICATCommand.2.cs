/*
 * Declares a command contract whose two execute methods each take one typed argument.
 */
namespace EVTARA.FIT.Applications.Commanding
{
    public interface ICATCommand<T> : ICATCommandBase
    {
        void Execute(T param);
        void ExecuteNow(T param);
    }
}
