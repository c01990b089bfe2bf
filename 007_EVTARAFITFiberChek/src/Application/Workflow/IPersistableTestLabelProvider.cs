namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// This is a label provider that uses a local CSV file to keep track of test results (for restart
    /// and for maintaining the state even if the app crashes...
    /// </summary>
    public interface IPersistableTestLabelProvider : ITestLabelProvider
    {
        string PersistenceFile { get; set; }
        void LoadFromFile(string persistenceFile);
    }
}
