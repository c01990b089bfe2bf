/*
 * Creates ILogger instances keyed either by a Type or by a name.
 */
namespace EVTARA.FIT.Logging
{
    public interface ILoggerFactory
    {
        ILogger CreateLogger(System.Type type);
        ILogger CreateLogger(string name);
    }
}
