namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface ITestLabelProvider
    {
        bool IsFixedCount { get; }
        int Count { get; }

        /// <summary>
        /// Don't EVER return null
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        string GetTestLabel(int index);
    }
}
