using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using App.WebService;
using ExtractCore.Utility;

namespace App
{
    /// <summary>
    /// Splits report PDFs into parts of at most a given size through lorneNix.exe's split mode;
    /// the parts are written as "&lt;name&gt;.partN.pdf" into the output directory.
    /// </summary>
    public class PdfSplitter
    {
        private List<string> iFiles;
        private int iMaxSizeMb;
        private string iOutputDirectory;
        private string iPassword;

        public PdfSplitter(List<string> aFiles, int aMaxSizeMb, string aOutputDirectory, string aPassword)
        {
            this.iFiles = aFiles;
            this.iMaxSizeMb = aMaxSizeMb;
            this.iOutputDirectory = aOutputDirectory;
            this.iPassword = aPassword;
        }

        /// <summary>
        /// The files of the set a part file belongs to, in part order: for "x.part2.pdf" every
        /// existing "x.partN.pdf" from part 1; a file that is not a part is returned alone.
        /// </summary>
        public static List<string> GetFilesFromPart(string aPartFile, out string aBaseName, out int aPartCount)
        {
            Match lMatch = Regex.Match(Path.GetFileName(aPartFile), @"^(.*)\.part\d+\.pdf$", RegexOptions.IgnoreCase);
            if (!lMatch.Success)
            {
                aBaseName = Path.GetFileNameWithoutExtension(aPartFile);
                aPartCount = 1;
                return new List<string> { aPartFile };
            }

            aBaseName = lMatch.Groups[1].Value;
            string lDirectory = Path.GetDirectoryName(aPartFile);
            List<string> lFiles = new List<string>();
            for (int i = 1; File.Exists(Path.Combine(lDirectory, aBaseName + ".part" + i + ".pdf")); i++)
            {
                lFiles.Add(Path.Combine(lDirectory, aBaseName + ".part" + i + ".pdf"));
            }
            aPartCount = lFiles.Count;
            return lFiles;
        }

        /// <summary>
        /// Runs the split in the background. aProgress gets the percentage of pages merged so far;
        /// aCompleted gets the part files written, or null when the split failed.
        /// </summary>
        public void RunAsync(Action<List<string>> aCompleted, Action<int> aProgress)
        {
            Task.Factory.StartNew(() => aCompleted(this.Run(aProgress)));
        }

        private List<string> Run(Action<int> aProgress)
        {
            try
            {
                string lPipeName = "lorneNixSplit_" + Guid.NewGuid().ToString("N");
                StringBuilder lArgs = new StringBuilder();
                lArgs.AppendFormat("-pipename={0} \"-limit={1}\" \"-splitoutput={2}\"", lPipeName, this.iMaxSizeMb * 1024, this.iOutputDirectory);
                foreach (string lFile in this.iFiles)
                {
                    lArgs.AppendFormat(" \"-split={0}\"", lFile);
                }
                if (!string.IsNullOrEmpty(this.iPassword))
                {
                    lArgs.AppendFormat(" \"-openpassword={0}\"", this.iPassword);
                }

                Process lProcess;
                // Bare file names are relative to the output directory.
                using (NamedPipeServerStream lPipe = ReportRenderer.StartHelper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorneNix.exe"), lArgs.ToString(), lPipeName, this.iOutputDirectory, out lProcess))
                {
                    if (lPipe == null)
                    {
                        return null;
                    }

                    // Messages: "%total=N|", "%current=i|", ":<part file>|", then 'y' or 'n'.
                    List<string> lParts = new List<string>();
                    StringBuilder lToken = new StringBuilder();
                    int lTotal = 0;
                    byte[] lBuffer = new byte[4096];
                    int lRead;
                    while ((lRead = lPipe.Read(lBuffer, 0, lBuffer.Length)) > 0)
                    {
                        foreach (char c in Encoding.UTF8.GetString(lBuffer, 0, lRead))
                        {
                            if (lToken.Length == 0 && (c == 'y' || c == 'n'))
                            {
                                lProcess.WaitForExit(10000);
                                return c == 'y' ? lParts : null;
                            }

                            if (c != '|')
                            {
                                lToken.Append(c);
                                continue;
                            }

                            string lMessage = lToken.ToString();
                            lToken.Clear();
                            if (lMessage.StartsWith(":"))
                            {
                                lParts.Add(lMessage.Substring(1));
                            }
                            else if (lMessage.StartsWith("%total="))
                            {
                                int.TryParse(lMessage.Substring(7), out lTotal);
                            }
                            else if (lMessage.StartsWith("%current=") && lTotal > 0)
                            {
                                int lCurrent;
                                if (int.TryParse(lMessage.Substring(9), out lCurrent))
                                    aProgress?.Invoke(lCurrent * 100 / lTotal);
                            }
                        }
                    }
                }

                RLog.Log("PdfSplitter: lorneNix closed the pipe without a result");
                return null;
            }
            catch (Exception e)
            {
                RLog.Log("PdfSplitter: split failed");
                RLog.Log(e.ToString());
                return null;
            }
        }
    }
}
