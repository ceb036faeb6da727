/*
 * Process-wide logger that appends one line per entry to a single text file. Callers get the one
 * instance through GetInstance, set LogFilePath, then call the Save methods. Each Save method
 * builds a Log subclass and hands it to SaveLogEntry, where the entry's CreateLogLine produces the
 * text. Writes and ClearLog share one lock so they never interleave within this process. ClearLog
 * rewrites the file, keeping only recent entries.
 */
using System;
using System.Text;
using LinkerUtil.Utility;
using System.IO;

namespace LinkerUtil
{
    /// <summary>
    /// Class responsible for all the logging system
    /// </summary>
    public class LogManager
    {
        #region Attributes

        private static LogManager _instance;
        private string _logFilePath;
        /// <summary>
        /// Guards every file access by this instance; both SaveLogEntry and ClearLog take it.
        /// </summary>
        private object _lockObject = new object();

        #endregion

        #region Singleton

        private LogManager()
        { }

        private static object _semaphore = new object();

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists. The
        /// inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static LogManager GetInstance()
        {
            if (_instance == null)
            {
                lock (_semaphore)
                {
                    if (_instance == null)
                        _instance = new LogManager();
                }
            }
            return _instance;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the path to the Log File.
        /// </summary>
        public string LogFilePath
        {
            get { return _logFilePath; }
            set { _logFilePath = value; }
        }

        #endregion

        /// <summary>
        /// Saves the <see cref="Log"/> entry to the log file.
        /// </summary>
        /// <param name="log">
        /// The multilog instance that contains the log message.
        /// </param>
        public void SaveLogEntry(Log log)
        {
            // The file is opened, written and closed for every entry, so no handle stays open
            // between calls.
            StreamWriter logWriter = null;

            lock (_lockObject)
            {
                // Any failure is swallowed, such as an unset path, an unwritable file, or an
                // exception from CreateLogLine. Logging then never throws to the caller and the
                // entry is lost.
                try
                {
                    if (File.Exists(_logFilePath))
                        logWriter = File.AppendText(_logFilePath);
                    else
                        logWriter = File.CreateText(_logFilePath);
                    logWriter.WriteLine(log.CreateLogLine());
                }
                catch 
                { }
                finally
                {
                    if(logWriter != null)
                        logWriter.Close();
                }
            }
        }

        /// <summary>
        /// Saves the given <see cref="Exception"/> as a multilog.
        /// </summary>
        /// <param name="ex">
        /// The exception to be saved as a multilog entry.
        /// </param>        
        public void SaveLogException(Exception ex)
        {
            LogError log = new LogError(DateTime.Now, ex);
            SaveLogEntry(log);
        }

        #region Write User Activities

        public void SaveUserLog(LogUser.ActionType action, string fileName, string pathSource, string pathTarget)
        {
            LogUser log = new LogUser(DateTime.Now, action, fileName, pathSource, pathTarget);
            SaveLogEntry(log);
        }

        public void SaveUserLog(LogUser.ActionType action, string fileName, string path)
        {
            LogUser log = null;
            // INBOX_DELETE stores path in the inbox slot, and the four QuickLinks actions listed
            // store it in the QuickLinks slot.
            if (action == LogUser.ActionType.INBOX_DELETE)
            {
                log = new LogUser(DateTime.Now, action, fileName, path, null);
            }
            else if ((action == LogUser.ActionType.QUICKLINKS_CREATE_FOLDER) ||
                        (action == LogUser.ActionType.QUICKLINKS_DELETE) ||
                        (action == LogUser.ActionType.QUICKLINKS_RENAME) ||
                        (action == LogUser.ActionType.QUICKLINKS_MOVE))
            {
              log = new LogUser(DateTime.Now, action, fileName, null, path);  
            }
            SaveLogEntry(log);
        }

        #region Writing User Log
        private void SaveBackupLog(LogUser.ActionType action, string fileName)
        {
            LogUser log = new LogUser(DateTime.Now, action, fileName, null, null);
            SaveLogEntry(log);
        }

        #endregion

        #endregion

        #region Write Events

        public void SaveLogEvent(LogEvent.EventLogType type, string fileName, DateTime startProcess, DateTime endProcess)
        {
            // Only the entry time is taken here; both processing times come from the caller.
            LogEvent log = new LogEvent(DateTime.Now, type, fileName, startProcess, endProcess);
            SaveLogEntry(log);
        }

        #endregion

        #region Write Trace

        /// <summary>
        /// Saves the <see cref="Exception"/> as a multilog error taking the method that call on stacktrace.
        /// </summary>
        /// <param name="ex">
        /// The exception to be saved as a multilog entry.
        /// </param>  
        public void SaveLogError(Exception ex)
        {
            LogError log = new LogError(DateTime.Now, ex);
            SaveLogEntry(log);
        }

        /// <summary>
        /// Saves the message as a multilog trace entry.
        /// </summary>
        /// <param name="message">
        /// The message to be saved as a multilog entry.
        /// </param> 
        public void SaveTraceLog(string message)
        {
            LogTrace log = new LogTrace(DateTime.Now, message);
            SaveLogEntry(log);
        }

        #endregion

        #region Clear Log

        /// <summary>
        /// Clears the log file.
        /// </summary>
        public void ClearLog()
        {
            // logline carries the entry being assembled across loop passes. logDate keeps the last
            // successfully parsed date and starts at MinValue, so text before any dated line is
            // dropped.
            string logline = string.Empty;
            DateTime logDate = DateTime.MinValue;
            StreamWriter logWriter = null;
            lock (_lockObject)
            {
                try
                {
                    if (File.Exists(_logFilePath))
                    {
                        //Read All Log Lines and save in a string
                        StreamReader sr = new StreamReader(_logFilePath);
                        string txtLog;
                        StringBuilder filteredLines = new StringBuilder();
                        System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("pt-PT");
                        while ((txtLog = sr.ReadLine()) != null)
                        {
                            string date = string.Empty;
                            try
                            {
                                // Takes the text after the first '[' up to the character before
                                // ']', then the part before " - " as the date.
                                date = txtLog.Substring(txtLog.IndexOf('[') + 1, txtLog.IndexOf(']') - 1);
                                date = date.Substring(0, date.IndexOf(" - "));
                                string[] dates = date.Split(new char[] { ',', '.', '/'});
                                // The three parts p0, p1 and p2 are reordered to "p2/p0/p1" and
                                // parsed with pt-PT day/month/year rules.
                                date = string.Format("{1}/{2}/{0}", dates[1], dates[2], dates[0]);
                                
                                logDate = DateTime.Parse(date, culture, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
                                logline = txtLog;
                            }
                            catch
                            {
                                // A line without a parsable date is appended, with no separator,
                                // to the pending text and judged by the last parsed date.
                                logline += txtLog;
                            }
                            // An entry is kept while its day plus three is still after today. One
                            // dated two days ago is kept; one dated three days ago is dropped.
                            if (DateTime.Now.Date < logDate.Date.AddDays(3))
                            {
                                filteredLines.Append(logline);
                                filteredLines.Append(Environment.NewLine);
                                // Clearing after each kept line means dropped text only lingers
                                // until the next dated line replaces it.
                                logline = string.Empty;
                            }
                        }

                        sr.Close();
                        sr.Dispose();

                        // The file is replaced by the kept lines only after reading has finished
                        // and the reader is closed.
                        File.Delete(_logFilePath);
                        logWriter = File.CreateText(_logFilePath);
                        logWriter.Write(filteredLines.ToString());
                    }
                }
                catch (Exception ex) 
                {
                    // SaveLogException takes the same lock again on this thread; Monitor locks are
                    // reentrant, so this does not deadlock.
                    GetInstance().SaveLogException(ex);
                }
                finally
                {
                    if (logWriter != null)
                        logWriter.Close();
                }
            }
        }

        #endregion
    }
}
