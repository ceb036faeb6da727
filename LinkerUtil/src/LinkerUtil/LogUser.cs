using System;
using LinkerUtil.Utility;

namespace LinkerUtil
{
    /// <summary>
    /// Class that gives you information about the file path and content that had some changes in User Log
    /// </summary>
    public class LogUser : Log
    {
        /// <summary>
        /// Action enumeration to describe the type of action
        /// </summary>
        public enum ActionType
        { 
            INBOX_QUICKLINKS_MOVE,
            INBOX_XBOX_MOVE,
            INBOX_CREATE,
            INBOX_DELETE,
            QUICKLINKS_CREATE_FOLDER,
            QUICKLINKS_DELETE,
            QUICKLINKS_RENAME,
            QUICKLINKS_MOVE,
            QUICKLINKS_CREATE,
            XBOX_CREATE,
            QUICKLINKS_XBOX_MOVE,
            SHORTCUT_OPENED
        }

        /// <summary>
        /// Creates the user log object
        /// </summary>
        /// <param name="timeStamp">UTC date and time of the user action</param>
        /// <param name="action">Type of user action</param>
        /// <param name="fileName">Name of the file that had the action</param>
        /// <param name="inboxPath">Path of the inbox where the file is located</param>
        /// <param name="quickLinksPath">Path of the quicklinks where the file is located</param>
        public LogUser (DateTime timeStamp, ActionType action, string fileName, string inboxPath, string quickLinksPath) : base (timeStamp)
        {
            _action = action;
            _fileName = fileName;
            _inboxPath = inboxPath;
            _quickLinksPath = quickLinksPath;
        }

        private ActionType _action;
        private string _fileName;
        private string _inboxPath;
        private string _quickLinksPath;

        /// <summary>
        /// Action type
        /// </summary>
        public ActionType Action
        {
            get { return _action; }
        }

        /// <summary>
        /// Name of the file that had an change (time log, name, path, etc)
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Path of the inbox where the file is located
        /// </summary>
        public string InboxPath
        {
            get { return _inboxPath; }
        }

        /// <summary>
        /// Path of the quicklinks where the file is located
        /// </summary>
        public string QuickLinksPath
        {
            get { return _quickLinksPath; }
        }

        /// <summary>
        /// Creates the log entry line.
        /// </summary>
        /// <returns>The log entry</returns>
        public override string CreateLogLine()
        {
            string logline = string.Empty;

            // Each action picks its own format; fields that action does not use are left out of
            // the line. An unlisted action such as SHORTCUT_OPENED gives an empty line.
            switch (_action)
            { 
                case ActionType.INBOX_QUICKLINKS_MOVE: 
                    logline = string.Format(ResourceDecoder.DecodeString(940481658),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _inboxPath,
                        _quickLinksPath);
                break;
                case ActionType.INBOX_XBOX_MOVE: 
                    logline = string.Format(ResourceDecoder.DecodeString(940481724),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _inboxPath);
                break;
                case ActionType.INBOX_CREATE: 
                    logline = string.Format(ResourceDecoder.DecodeString(940481764),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _inboxPath);
                break;
                case ActionType.INBOX_DELETE: 
                    logline = string.Format(ResourceDecoder.DecodeString(940479274),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _inboxPath);
                break;
                case ActionType.QUICKLINKS_CREATE_FOLDER: 
                    // Folder creation records only the quick-links path, not the file name.
                    logline = string.Format(ResourceDecoder.DecodeString(940479248),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _quickLinksPath);
                break;
                case ActionType.QUICKLINKS_DELETE: 
                    logline = string.Format(ResourceDecoder.DecodeString(940479297),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _quickLinksPath);
                break;
                case ActionType.QUICKLINKS_MOVE: 
                    logline = string.Format(ResourceDecoder.DecodeString(940479372),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _quickLinksPath);
                break;
                case ActionType.QUICKLINKS_RENAME:
                    logline = string.Format(ResourceDecoder.DecodeString(940479433),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _quickLinksPath);
                break;
                case ActionType.QUICKLINKS_CREATE: 
                    logline = string.Format(ResourceDecoder.DecodeString(940479028),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _quickLinksPath);
                break;
                case ActionType.XBOX_CREATE: 
                    // Uses the same format as INBOX_XBOX_MOVE, so the two actions are written
                    // identically.
                    logline = string.Format(ResourceDecoder.DecodeString(940481724),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _inboxPath);
                break;
                case ActionType.QUICKLINKS_XBOX_MOVE: 
                    logline = string.Format(ResourceDecoder.DecodeString(940479091),
                        TimeStamp.ToString(ResourceDecoder.DecodeString(940481336)),
                        _fileName,
                        _inboxPath);
                break;
            }

            return logline;
        }
    }
}
