/*
 * Logging contract: each level records a coded message and returns it as a LogItem, and
 * EventSender carries the resulting events.
 */
namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// ILogger
    /// </summary>
    public interface ILogger
    {
        LoggerEventSvc EventSender { get; }
        LogItem Dbg3(uint code, string message);
        LogItem Error(uint code, string message);
        LogItem Notify(uint code, string message);
    }
}
