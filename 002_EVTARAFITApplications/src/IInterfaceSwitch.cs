namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// This interface can be used where a producer will implement
    /// one interface, but consumers need only one implementation of it.
    /// Use this switch interface to select the implementation that should
    /// be used downstream.
    /// </summary>
    public interface IInterfaceSwitch<T> where T : class
    {
        void SetImplementation(T implementation);
    }
}
