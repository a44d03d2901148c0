using System;
using System.IO;

namespace lorroTec
{
    public class RLog
    {
        protected static string iLogFile;
        protected static bool iAllowDebug = false;

        public static string LogFile { get { return iLogFile; } }

        /// <summary>
        /// Must be called before Log or LogFile are used. The file name is appended to the folder
        /// unchanged, so a name holding a subfolder needs that subfolder to exist already.
        /// </summary>
        public static void Initialise(string aLogFileName)
        {
            iAllowDebug = false;
            // The default location of the log file is the current users ApplicationData.
            // Niche has no .NET dependencies and thus can only write to the current users working folder, otherwise via
            // Win32 calls.
            iLogFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            iLogFile += @"\Niche\";

            try
            {
                // Failure is ignored; Log then fails silently too, since it swallows write errors.
                Directory.CreateDirectory(iLogFile);
            }
            catch (Exception)
            { }

            iLogFile += aLogFileName;

        } // Initialise

        public static void AllowDebug()
        {
            iAllowDebug = true;
        }

        public static void Log(string aString)
        {
            System.Text.StringBuilder sLog = new System.Text.StringBuilder();
            sLog.Append(DateTime.Now.ToString("dd/MM/yy HH:mm:ss "));
            // Throws on a null message. Trailing whitespace is dropped because a single line break
            // is always appended.
            sLog.Append(aString.TrimEnd());
            sLog.AppendLine();

            // Locks on the path string itself, so Log must not run before Initialise has set
            // iLogFile; a null lock target throws.
            lock (iLogFile)
            {
                try
                {
                    File.AppendAllText(iLogFile, sLog.ToString());
                }
                catch
                {
                }
            }

        } // Log

        public static void Debug(string aString)
        {
            if (!iAllowDebug)
                return;

            Log(aString);

        } // Debug

    } // RLog
} // lorroTec
