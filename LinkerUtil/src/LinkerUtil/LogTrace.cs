using System;

namespace LinkerUtil
{
    /// <summary>
    /// Instance of the log created by trace
    /// </summary>
    public class LogTrace : Log
    {
        private string _message = string.Empty;

        /// <summary>
        /// Creates the trace log object
        /// </summary>
        /// <param name="timeStamp">Date and time of the message</param>
        /// <param name="message">Message to be logged</param>
        public LogTrace(DateTime timeStamp, string message)
            : base(timeStamp)
        {
            _message = message;
        }

        /// <summary>
        /// Creates the log entry line.
        /// </summary>
        /// <returns>The log entry</returns>
        public override string CreateLogLine()
        {
            // Trace lines hold only the time stamp and the message text.
            string logline = string.Format(ResourceDecoder.DecodeString(940481553),
                TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)), _message);
            
            return logline;
        }
    }
}
