/*
 * Starts the clinical process: it sets up logging, raises log detail or launches a debugger when
 * marker files exist under application data, then passes the second argument and an optional
 * parent number to ClinicalSystemAsyncClient. It exits 0 once that constructor returns, and 1 on a
 * wrong argument count or any exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using ExtractCore.Utility;
using Extract.Clinical;

namespace iGPRClinical
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // make sure that logs work for sure
                RLog.Initialise("/iGPR/clinicallog.txt");
                // Both loggers share one file and start first, so any later failure in Main can be
                // logged.
                Logger.Initialise("/iGPR/clinicallog.txt", Logger.LogLevel.Debug);

                // check for debug flag
                string debug = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Niche/iGPR/clinical_debug.txt";
                if (File.Exists(debug))
                {
                    RLog.AllowDebug();
                    Logger.SetLevel(Logger.LogLevel.Trace);
                }

                // is there a debugger breakpoint ?
                string dbg = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Niche/iGPR/clinical_break.txt";
                if (File.Exists(dbg))
                {
                    Debugger.Launch();
                }

                RLog.Debug("--------------------------------------------");
                RLog.Debug("------------- CLINICAL STARTED -------------");
                RLog.Debug("--------------------------------------------");

                if (args.Length == 0)
                {
                    RLog.Debug("No arguments provided");
                }
                
                if (args.Length == 2 || args.Length == 3)
                {
                    RLog.Debug("Console mode disabled");

                    int parent = -1;
                    // args[0] is never read. Without a third argument parent stays -1, but a
                    // non-numeric one such as "x" leaves 0, since TryParse zeroes it on failure.
                    if (args.Length > 2) int.TryParse(args[2], out parent);

                    new ClinicalSystemAsyncClient(args[1], parent);

                    Environment.Exit(0);
                }
                else
                {
                    // Also reached with no arguments.
                    RLog.Debug("Missing required arguments");
                    Environment.Exit(1);
                }
            }
            catch (Exception ex)
            {
                RLog.Log("Exception: " + ex.Message);
                Environment.Exit(1);
            }
        }
    }
}
