/*
 * Static file logger. Initialise builds the log path under the user's application-data folder,
 * creates that folder, and deletes an existing log larger than 50 MB. Log appends timestamped
 * lines to that path, and Debug writes only after AllowDebug has been called. Initialise must run
 * before Log, because Log locks on the path string and a null path throws before the try block is
 * reached.
 */
using System;
using System.IO;
using System.Text;

namespace Niche.Utility
{
	public class RLog
	{
		protected static string iLogFile;
	    protected static bool iAllowDebug;

		public static string LogFile
		{
			get
			{
				return iLogFile;
			}
		}

	    public static bool IsDebug { get { return iAllowDebug; } }

        public static void Initialise(string aLogFileName)
		{
		    iAllowDebug = false;

			iLogFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			iLogFile += @"\Fabrikam\";

			// Create the directory if it doesn't exist
			try
			{
				Directory.CreateDirectory(iLogFile);
			}
			catch(Exception)
			{
			}
	

			// Check the size of the existing log
			try
			{
				// FileInfo.Length throws when the log does not exist yet; the empty catch lets a
				// first run continue.
				FileInfo anInfo = new FileInfo(iLogFile + aLogFileName);
				if(anInfo.Length > 52428800) // 50MB
				{
					File.Delete(iLogFile + aLogFileName);
				}
			}
			catch
			{}

			// The file name is appended only after the size check, so from here on LogFile holds
			// the full path.
			iLogFile += aLogFileName;
		}

        public static void AllowDebug()
        {
            iAllowDebug = true;
        }


		public static void Log(string aString)
		{
			StringBuilder aMessage = new StringBuilder();
            aMessage.Append( DateTime.Now.ToString("dd/MM/yy HH:mm:ss ") );
			// Trailing whitespace and newlines are stripped, so AppendLine ends each entry with
			// one line break.
			aMessage.Append( aString.TrimEnd() );
			aMessage.AppendLine();

			// Locking on the shared path string serialises writers within this process; write
			// failures are discarded.
			lock(iLogFile)
			{
                try
                {
                    File.AppendAllText(iLogFile, aMessage.ToString());
                }
				catch(Exception )
				{
				}
			}
		}

	    public static void Debug(string aString)
	    {
            if(iAllowDebug)
	            Log(aString);
	    }
	}
}
