/*
 * Log entry for a file event. It records the kind of event, the file name, and when processing
 * started and ended, and CreateLogLine renders these into one line. The line is built from decoded
 * format and label strings, with the entry time stamp and both processing times formatted alike.
 */
using System;
using LinkerUtil.Utility;

namespace LinkerUtil
{
    /// <summary>
    /// Instance of the log created in case of an event
    /// </summary>
    public class LogEvent : Log
    {
        #region Enum

        public enum EventLogType
        {
            NEW,
            RENAME,
            DELETE,
            CHANGE,
            DELETE_SHORTCUT
        }

        #endregion

        /// <summary>
        /// The time stamp handed to the base is when the entry is made; startProcess and endProcess
        /// are separate times supplied by the caller.
        /// </summary>
        public LogEvent(DateTime timeStamp, EventLogType type, string fileName, DateTime startProcess, DateTime endProcess)
            : base(timeStamp)
        {
            _type = type;
            _fileName = fileName;
            _startProcess = startProcess;
            _endProcess = endProcess;
        }

        private EventLogType _type;
        private string _fileName;
        private DateTime _startProcess;
        private DateTime _endProcess;

        public EventLogType Type
        {
            get { return _type; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public DateTime StartProcess
        {
            get { return _startProcess; }
        }

        public DateTime EndProcess
        {
            get { return _endProcess; }
        }

        /// <summary>
        /// Creates the log entry line.
        /// </summary>
        /// <returns>The log entry</returns>
        public override string CreateLogLine()
        {
            string logline;
            string eventType = string.Empty;

            // Each enum value maps to its own decoded label; a value outside the five members
            // leaves the label empty rather than failing.
            switch (_type)
            {
                case EventLogType.NEW: eventType = ResourceDecoder.DecodeString(940481284); break;
                case EventLogType.RENAME: eventType = ResourceDecoder.DecodeString(940481310); break;
                case EventLogType.DELETE: eventType = ResourceDecoder.DecodeString(940481389); break;
                case EventLogType.CHANGE: eventType = ResourceDecoder.DecodeString(940481400); break;
                case EventLogType.DELETE_SHORTCUT: eventType = ResourceDecoder.DecodeString(940481399); break;
            }

            // Five arguments fill the decoded template: entry time, label, file name, start time
            // and end time. All three times use the same decoded date format.
            logline = string.Format(ResourceDecoder.DecodeString(940481373),
                TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                eventType,
                _fileName,
                _startProcess.ToString(ResourceDecoder.DecodeString(940481336)),
                _endProcess.ToString(ResourceDecoder.DecodeString(940481336)));

            return logline;
        }
    }
}
