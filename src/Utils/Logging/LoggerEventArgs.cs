using System;

namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// Event data carrying the logged entry.
    /// </summary>
    public class LoggerEventArgs : EventArgs
    {
        public LoggerEventArgs(LogItem logItem)
        {
            LogItem = logItem;
        }

        public LogItem LogItem { get; private set; }
    }
}
