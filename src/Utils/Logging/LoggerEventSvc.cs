/*
 * Holds five log events, each with one raiser method. Each raiser calls its event's handlers
 * synchronously on the caller's thread with this service as sender, and does nothing when no
 * handler is attached.
 */
using System;

namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// Raises the log events that a module hands on to the HMI.
    /// </summary>
    public class LoggerEventSvc
    {
        public event EventHandler<LoggerEventArgs> Result;
        public event EventHandler<LoggerEventArgs> Notify;
        public event EventHandler<LoggerEventArgs> Error;
        public event EventHandler<LoggerEventArgs> Warning;
        public event EventHandler<LoggerEventArgs> PercentageUpdate;

        public void OnResult(LoggerEventArgs e)
        {
            // A handler that throws stops the later handlers and passes the exception to the
            // raiser's caller.
            Result?.Invoke(this, e);
        }

        public void OnNotify(LoggerEventArgs e)
        {
            Notify?.Invoke(this, e);
        }

        public void OnError(LoggerEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        public void OnWarning(LoggerEventArgs e)
        {
            Warning?.Invoke(this, e);
        }

        public void OnPercentageUpdate(LoggerEventArgs e)
        {
            PercentageUpdate?.Invoke(this, e);
        }
    }
}
