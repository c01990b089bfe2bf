/*
 * Two choices for a missing key: return the key, or throw.
 */
namespace EVTARA.FIT.DotNetCommons
{
    public enum KeyNotFoundBehavior
    {
        ReturnKey,
        ThrowException
    }
}
