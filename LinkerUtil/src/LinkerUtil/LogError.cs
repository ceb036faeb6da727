using System;

namespace LinkerUtil
{
    /// <summary>
    /// Instance of the log created in case of an error
    /// </summary>
    public class LogError : Log
    {
        private Exception _exception;

        /// <summary>
        /// Creates the exception object
        /// </summary>
        /// <param name="timeStamp">UTC date and time of the exception</param>
        /// <param name="exception">Exception to be logged</param>
        public LogError(DateTime timeStamp, Exception exception)
            : base(timeStamp)
        {
            _exception = exception;
        }

        /// <summary>
        /// Gets the exception that is logged
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
        }

        /// <summary>
        /// Creates the log entry line.
        /// </summary>
        /// <returns>The log entry</returns>
        public override string CreateLogLine()
        {
            // Line breaks in the stack trace and message are replaced with " - " so each error
            // stays on one line, which ClearLog relies on.
            string logline = string.Format(ResourceDecoder.DecodeString(940481509),
                TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                _exception.TargetSite.Name,
                _exception.StackTrace,
                _exception.Message).Replace(Environment.NewLine," - ");

            return logline;
        }
    }
}
