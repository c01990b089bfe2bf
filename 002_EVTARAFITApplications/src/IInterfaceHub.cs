namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// This interface can be used where a producer will implement
    /// one interface, but multiple consumers need to consume it.
    /// Use this hub interface to expose multiple implementations
    /// and forward calls to them all.
    /// </summary>
    public interface IInterfaceHub<T> where T : class
    {
        void AddImplementation(T impl);
        void RemoveImplementation(T impl);
    }
}
