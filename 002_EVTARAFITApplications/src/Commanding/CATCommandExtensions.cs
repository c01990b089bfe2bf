namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// Helper class containing convenience methods for
    /// the CAT command system.
    /// </summary>
    public static class CATCommandExtensions
    {
        public static void PushCanExecuteValue(this ICATCommandBase command, object requester, bool value)
        {
            command.PushCanExecuteValue(requester, value, ChainingFunctions.AND);
        }
    }
}
