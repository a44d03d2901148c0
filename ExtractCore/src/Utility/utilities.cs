/*
 * File logging: Logger appends timestamped lines to one file, filtered by a level threshold and a
 * debug switch. Each line is prefixed with tags taken from LogData attributes on the calling
 * methods. RLog is a static front end that forwards to Logger and keeps its own debug switch. All
 * state is static and shared by every caller. Logger.Initialise must run before any write, because
 * each write locks on the stored file path and appends to it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace ExtractCore.Utility
{
    /// <summary>
    /// Marks a method whose name Logger.Log adds as a tag to lines written while that method is on
    /// the call stack.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class LogData : Attribute
    {
        string MethodName = String.Empty;
        /// <summary>
        /// Without a name, the tag is the name of the method the attribute is on.
        /// </summary>
        public LogData([System.Runtime.CompilerServices.CallerMemberName] string method = "")
        {
            MethodName = method;
        }

        public override string ToString()
        {
            // Gives the bracketed form, e.g. "[GetPatient]", that Log concatenates into the line's
            // tag.
            return "[" + MethodName + "]";
        }
    }

    /// <summary>
    /// Static front end over Logger; creating an instance only resets the shared static fields.
    /// </summary>
    public class RLog
    {
        protected static String iLogFile; /// path to log file
        protected static bool iAllowDebug;
        protected static int iCurrentLevel;

        public static string LogFile 
        { 
            get { return iLogFile; }
        }


        public RLog()
        {
            iCurrentLevel = 0;
            iAllowDebug = false;
        }

        public static void Initialise(string aLogFileName)
        {
        }

        public static void InitialiseAbsolute(string logfileName, bool allowDebug = false)
        {
        }

        /// <summary>
        /// Turns on debug in both classes, since RLog.Debug and Logger.LogDebug each check their
        /// own flag.
        /// </summary>
        public static void AllowDebug()
        {
            iAllowDebug = true;
            Logger.AllowDebug();
        }

        public static void Log(string aString)
        {
            // Goes to Logger at Info level with the default Core tag.
            Logger.Log(aString);
        }

        [Obsolete]
        public static void LogEnter(string tag)
        {
        }
        [Obsolete]
        public static void LogExit()
        {
        }

        /// <summary>
        /// Write to log if opened within debug mode (not from installed folder).
        /// </summary>
        /// <param name="aString"></param>
        public static void Debug(string aString)
        {
            if (!iAllowDebug)
                return;

            Logger.LogDebug(aString);
        }
    }

    public class Logger
    {
        protected static String _logFile; /// path to log file
        protected static bool _allowDebug;
        protected static LogLevel _level;
        private static readonly string DEFAULT_TAG = "Core";

        public static String LogFile
        {
            get { return _logFile; }
        }

        /// <summary>
        /// Lower values are more important; Log keeps a message only when its value is at or below
        /// the configured level.
        /// </summary>
        public enum LogLevel
        {
            Error   = 0x1,
            Info    = 0x2,
            Warning = 0x4,
            Verbose = 0x8,
            Debug   = 0x10,
            Trace   = 0x20
        }

        public Logger()
        {
            _allowDebug = false;
        }

        /// <summary>
        /// Initialises the log file in the application data folder.
        /// The log folder will be created if it doesnt already exist
        /// </summary>
        public static void Initialise(string filename, LogLevel level = LogLevel.Debug)
        {
            // Debug output stays off after every Initialise until AllowDebug is called again.
            _allowDebug = false;

            // The path is the user's application data folder plus a fixed subfolder and the given
            // name. Only the folder is created here, and failures are ignored; the file itself is
            // created by the first append.
            _logFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Niche/" + filename;
            // The default Debug level (0x10) lets through everything except Trace.
            _level = level;

            String path = System.IO.Path.GetDirectoryName(_logFile);
            try
            {
                System.IO.Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
            }
        }

        public static void SetLevel(LogLevel level)
        {
            _level = level;
        }

        public static void AllowDebug()
        {
            _allowDebug = true;
        }

        public static void Log(string log)
        {
            Log(DEFAULT_TAG, log, LogLevel.Info);
        }

        public static void Log(string log, LogLevel level)
        {
            Log(DEFAULT_TAG, log, level);
        }

        public static void Log(string tag, string log, LogLevel level)
        {
            // Example: at level Warning (0x4), Error and Info pass and Verbose is dropped. Debug
            // messages also need AllowDebug, even when the level admits them.
            if (level > _level || (level == LogLevel.Debug && !_allowDebug))
                return;

            string time = DateTime.Now.ToString("dd/MM/yy HH:mm:ss");
            if (!String.IsNullOrEmpty(tag))
                tag = "[" + tag + "]";

            ArrayList stack = new ArrayList();
            try
            {
                StackTrace st = new StackTrace();
                stack.Capacity = st.FrameCount;
                // Frame 0 is this method, so the walk starts at its caller; calls through
                // overloads such as LogError put an untagged overload frame first.
                for (int i = 1; i < st.FrameCount; ++i)
                {
                    try
                    {
                        object[] attributes =
                            st.GetFrame(i).GetMethod().GetCustomAttributes(typeof(LogData), true);

                        // Without debug, the walk stops at the first untagged frame, so a tag
                        // appears only when the direct caller carries LogData. With debug,
                        // untagged frames are skipped and every tagged frame up the stack is
                        // collected.
                        if (!attributes.Any<object>())
                        {
                            if (_allowDebug)
                                continue;
                            else
                                break;
                        }
                           
                        string str = ((LogData)attributes[0]).ToString();
                        stack.Add(str);

                        // Outside debug mode at most one tag is collected.
                        if (!_allowDebug)
                            break;
                    }
                    catch { }
                }
                StringBuilder tags = new StringBuilder();
                // Frames were gathered innermost first; reversing puts the outermost method's tag
                // first, e.g. [Outer][Inner].
                for (int i = stack.Count - 1; i >= 0; --i)
                    tags.Append(stack[i]);

                tag += tags.ToString();
            }
            catch { }

            // Writes are serialised by locking on the path string, so _logFile must already have
            // been set by Initialise.
            lock (_logFile)
            {
                try
                {
                    // Each line reads [dd/MM/yy HH:mm:ss][level name][tag][method tags] message.
                    // Trailing whitespace is trimmed from the message and CRLF is appended; failed
                    // writes are dropped.
                    File.AppendAllText(_logFile, String.Format("[{0}][{1}]{2} {3}\r\n", time, level, tag, log.TrimEnd()));
                }
                catch (Exception)
                {
                }
            }
        }

        public static void LogError(string log)
        {
            Log(DEFAULT_TAG, log, LogLevel.Error);
        }

        public static void LogError(string tag, string log)
        {
            Log(tag, log, LogLevel.Error);
        }

        public static void LogException(Exception ex)
        {
            // ex.ToString() carries the exception type, message, stack trace and inner exceptions.
            Log(DEFAULT_TAG, ex.ToString(), LogLevel.Error);
        }

        public static void LogWarning(string log)
        {
            Log(DEFAULT_TAG, log, LogLevel.Warning);
        }

        public static void LogWarning(string tag, string log)
        {
            Log(tag, log, LogLevel.Warning);
        }

        public static void LogVerbose(string log)
        {
            Log(DEFAULT_TAG, log, LogLevel.Verbose);
        }

        public static void LogVerbose(string tag, string log)
        {
            Log(tag, log, LogLevel.Verbose);
        }

        public static void LogDebug(string log)
        {
            // Checked here as well as in Log, so a call costs nothing when debug is off; the
            // message gets the default Core tag.
            if (!_allowDebug)
                return;

            Log(log, LogLevel.Debug);
        }
    }
}
