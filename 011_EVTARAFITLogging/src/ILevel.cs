/*
 * Describes a logging level as a numeric value paired with a name.
 */
namespace EVTARA.FIT.Logging
{
    public interface ILevel
    {
        int Value { get; }
        string Name { get; }
    }
}
