/*
 * Plain data holder pairing a profile name with a boolean array.
 */
namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class ScopeAssociation
    {
        public string ProfileName { get; set; }
        public bool[] Scopes { get; set; }
    }
}
