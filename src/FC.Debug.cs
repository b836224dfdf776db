/*
 * Every public log call first writes a timestamped line to the session file under a lock, then
 * goes either to the engine console or to _handleLogCallback. The file is opened lazily: the first
 * write or GetLastLog call copies the previous session's file aside and starts a new, empty one.
 * Any failure to open or write sets _fileFailed, after which logging carries on without the file
 * for the rest of the session.
 */
using System;
using System.IO;
using UnityEngine;

namespace FC
{
    /// <summary>
    /// The game's logger. Every line goes to this session's log file, so that the next start can read
    /// what the previous session wrote before it ended (GetLastLog). Debug builds also print to the
    /// engine console, whose log event feeds ConsoleLog; other builds skip the console and hand the
    /// line to _handleLogCallback instead, so ConsoleLog gets every line exactly once.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Raised only in non-debug builds; in debug builds listeners are reached through the
        /// engine console instead.
        /// </summary>
        public static event Action<string, string, LogType> _handleLogCallback;

        const string SESSION_LOG_FILE = "session_log.txt";
        const string LAST_SESSION_LOG_FILE = "session_log_last.txt";

        /// <summary>
        /// Guards _writer and _fileFailed: every open of the file, every write and every read of
        /// the last log runs inside this lock.
        /// </summary>
        static readonly object _lock = new object();
        static StreamWriter _writer;
        /// <summary>
        /// Never reset once true, so a failed open or write stops all file logging until the next
        /// start.
        /// </summary>
        static bool _fileFailed;

        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        /// <summary>
        /// Same as Log(message), except that context is passed to the console in debug builds; the
        /// callback gets the text without it.
        /// </summary>
        public static void Log(object message, UnityEngine.Object context)
        {
            WriteToFile(LogType.Log, ToText(message));
            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log(message, context);
            }
            else
            {
                RaiseCallback(ToText(message), string.Empty, LogType.Log);
            }
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogError(object message, UnityEngine.Object context)
        {
            WriteToFile(LogType.Error, ToText(message));
            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.LogError(message, context);
            }
            else
            {
                RaiseCallback(ToText(message), string.Empty, LogType.Error);
            }
        }

        public static void LogFormat(string format, params object[] args)
        {
            // string.Format runs before anything is written, so a bad format string throws and
            // nothing is logged.
            Write(string.Format(format, args), LogType.Log);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(string.Format(format, args), LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            // The file gets exception.ToString(), with message and stack together. The callback
            // gets the type name and message, such as InvalidOperationException: text, with the
            // stack trace separate, or empty for an exception that was never thrown.
            WriteToFile(LogType.Exception, exception.ToString());
            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.LogException(exception);
            }
            else
            {
                RaiseCallback(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
            }
        }

        /// <summary>
        /// The log the previous session wrote, or an empty string when there is none.
        /// </summary>
        public static string GetLastLog()
        {
            lock (_lock)
            {
                // Opening first makes sure the rotation has happened, so even when nothing has
                // been logged yet this reads the previous session's file rather than an older one.
                OpenSessionLog();
                string path = GetPath(LAST_SESSION_LOG_FILE);
                // No data path, or no earlier session, gives an empty string, and so does an
                // IOException while reading.
                if (path == null || !File.Exists(path))
                {
                    return string.Empty;
                }
                try
                {
                    return File.ReadAllText(path);
                }
                catch (IOException)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Prints the previous session's log, line by line.
        /// </summary>
        public static void DumpLastLog()
        {
            string lastLog = GetLastLog();
            if (string.IsNullOrEmpty(lastLog))
            {
                Log("DumpLastLog: no log from the previous session");
                return;
            }

            // Splitting on \r\n before \n keeps a stray \r off the lines, and empty lines are
            // skipped.
            string[] lines = lastLog.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Length > 0)
                {
                    // Each line goes through Log, so it also lands in this session's file with the
                    // [last] prefix.
                    Log("[last] " + lines[i]);
                }
            }
        }

        static void Write(object message, LogType type)
        {
            string text = ToText(message);
            WriteToFile(type, text);
            if (UnityEngine.Debug.isDebugBuild)
            {
                // Write is only ever given Log, Warning or Error; exceptions take their own path
                // in LogException.
                switch (type)
                {
                    case LogType.Warning:
                        UnityEngine.Debug.LogWarning(message);
                        break;
                    case LogType.Error:
                        UnityEngine.Debug.LogError(message);
                        break;
                    default:
                        UnityEngine.Debug.Log(message);
                        break;
                }
            }
            else
            {
                RaiseCallback(text, string.Empty, type);
            }
        }

        static void RaiseCallback(string message, string stackTrace, LogType type)
        {
            // Copied to a local so that a listener leaving between the check and the call cannot
            // leave a null to invoke.
            Action<string, string, LogType> callback = _handleLogCallback;
            if (callback != null)
            {
                callback(message, stackTrace, type);
            }
        }

        static string ToText(object message)
        {
            // A null message is logged as the word Null.
            return message == null ? "Null" : message.ToString();
        }

        static void WriteToFile(LogType type, string text)
        {
            lock (_lock)
            {
                OpenSessionLog();
                if (_writer == null)
                {
                    return;
                }
                try
                {
                    // Line shape: the UTC time to the millisecond, then the log type in brackets,
                    // then the text.
                    _writer.Write(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    _writer.Write(" [");
                    _writer.Write(type.ToString());
                    _writer.Write("] ");
                    _writer.WriteLine(text);
                }
                catch (IOException)
                {
                    // A failed write closes the file for good, while the caller's log call still
                    // goes on to the console or the callback.
                    CloseOnFailure();
                }
                catch (ObjectDisposedException)
                {
                    CloseOnFailure();
                }
            }
        }

        /// <summary>
        /// On the first line of a session the previous session's file becomes the last log and a
        /// new file is started.
        /// </summary>
        static void OpenSessionLog()
        {
            // Both callers hold _lock, so only one thread can be opening the file at a time.
            if (_writer != null || _fileFailed)
            {
                return;
            }
            string sessionPath = GetPath(SESSION_LOG_FILE);
            string lastPath = GetPath(LAST_SESSION_LOG_FILE);
            if (sessionPath == null)
            {
                _fileFailed = true;
                return;
            }
            try
            {
                // The copy overwrites any older last log, and then FileMode.Create empties the
                // session file for this run.
                Directory.CreateDirectory(Path.GetDirectoryName(sessionPath));
                if (File.Exists(sessionPath))
                {
                    File.Copy(sessionPath, lastPath, true);
                }
                // FileShare.ReadWrite lets other readers open the file while it is in use.
                // AutoFlush sends each line to the file at once, so a crash still leaves every
                // line written before it.
                _writer = new StreamWriter(new FileStream(sessionPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
                _writer.AutoFlush = true;
            }
            catch (Exception)
            {
                // Any failure, such as missing write permission, leaves logging on the console or
                // the callback only.
                _fileFailed = true;
                _writer = null;
            }
        }

        static void CloseOnFailure()
        {
            // Set before disposing, so OpenSessionLog never reopens a writer that has just failed.
            _fileFailed = true;
            try
            {
                // Errors from disposing a broken stream are ignored, and the writer is dropped
                // either way.
                _writer.Dispose();
            }
            catch (Exception)
            {
            }
            _writer = null;
        }

        static string GetPath(string fileName)
        {
            string folder = Application.persistentDataPath;
            // An empty persistentDataPath means there is no file at all; callers treat the null
            // path as a failure or as having no last log.
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            return Path.Combine(folder, fileName);
        }
    }
}
