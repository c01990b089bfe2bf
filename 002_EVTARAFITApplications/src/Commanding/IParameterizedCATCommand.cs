/*
 * Declares commands that carry their arguments as settable properties and also expose the
 * parameterless ICATCommand members.
 */
namespace EVTARA.FIT.Applications.Commanding
{
    public interface IParameterizedCATCommand<T> : ICATCommand, ICATCommandBase, ICATCommand<T>
    {
        T Param { get; set; }
    }

    public interface IParameterizedCATCommand<T1, T2> : ICATCommand, ICATCommandBase, ICATCommand<T1, T2>
    {
        T1 Param1 { get; set; }
        T2 Param2 { get; set; }
    }
}
