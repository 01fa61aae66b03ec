namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// One logged entry: its code and message.
    /// </summary>
    public class LogItem
    {
        public uint Code { get; set; }
        public string LogMessage { get; set; }
    }
}
