/*
 * Each level builds its LogItem through Write, which also emits one timestamped trace line. Error
 * and Notify then raise the matching event with that same item on the engine's own LoggerEventSvc;
 * Dbg3 raises no event. Callers reach those events through EventSender, so handlers see an entry
 * only after its trace line is written.
 */
using System;
using System.Diagnostics;

namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// Writes each entry as one trace line and raises the error and notify events.
    /// </summary>
    public class LoggerEngine : ILogger
    {
        private string moduleName;
        /// <summary>
        /// Created once per engine, so subscribers receive only this engine's events.
        /// </summary>
        private LoggerEventSvc eventSender = new LoggerEventSvc();

        public LoggerEngine(string moduleName)
        {
            this.moduleName = moduleName;
        }

        public LoggerEventSvc EventSender
        {
            get { return this.eventSender; }
        }

        public LogItem Dbg3(uint code, string message)
        {
            return Write("DBG3", code, message);
        }

        public LogItem Error(uint code, string message)
        {
            LogItem item = Write("ERROR", code, message);
            eventSender.OnError(new LoggerEventArgs(item));
            return item;
        }

        public LogItem Notify(uint code, string message)
        {
            LogItem item = Write("NOTIFY", code, message);
            eventSender.OnNotify(new LoggerEventArgs(item));
            return item;
        }

        private LogItem Write(string level, uint code, string message)
        {
            LogItem item = new LogItem();
            item.Code = code;
            item.LogMessage = message;
            // For level NOTIFY, code 700000 and module "IXVEVO.Vision.MgrAct.Actions", the text
            // after the timestamp reads "NOTIFY 700000 IXVEVO.Vision.MgrAct.Actions: message".
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + code + " " + moduleName + ": " + message);
            return item;
        }
    }
}
