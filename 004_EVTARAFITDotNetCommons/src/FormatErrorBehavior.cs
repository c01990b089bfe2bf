/*
 * Two choices on a format error: return a string, or throw.
 */
namespace EVTARA.FIT.DotNetCommons
{
    public enum FormatErrorBehavior
    {
        ReturnString,
        ThrowException
    }
}
