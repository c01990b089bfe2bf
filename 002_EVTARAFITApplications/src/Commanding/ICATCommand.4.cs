namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// CAT Command that takes three parameters.
    /// </summary>
    public interface ICATCommand<T1, T2, T3> : ICATCommandBase
    {
        void Execute(T1 param1, T2 param2, T3 param3);
    }
}
