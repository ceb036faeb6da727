using System;

namespace LinkerUtil
{
    /// <summary>
    /// Abstract log, used as a base clas for all the possible logging files.
    /// </summary>
    public abstract class Log
    {
        /// <summary>
        /// Every log entry carries the time it was created; derived classes format it through the
        /// shared format string.
        /// </summary>
        public Log(DateTime timeStamp)
        {
            _dateTime = timeStamp;
        }

        private DateTime _dateTime;

        /// <summary>
        /// Gets the date and time of the log message.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _dateTime; }
        }

        /// <summary>
        /// Creates the log entry line with a time stamp prefix.
        /// </summary>
        /// <returns>The log entry</returns>
        public virtual string CreateLogLine()
        {
            // Base line holds only the formatted time stamp; subclasses override to add their
            // fields.
            string logline = String.Format(ResourceDecoder.DecodeString(940481325),
                _dateTime.ToString(ResourceDecoder.DecodeString(940481336)));

            return logline;
        }
    }
}
