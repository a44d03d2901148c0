// Stands in for TuesPechkin's IToolset and PdfToolset (TuesPechkin): runs the wkhtmltopdf program of its
// deployment on one document and returns the PDF bytes. A failure of the engine is thrown to the caller.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TuesPechkin
{
    public interface IToolset
    {
        byte[] Convert(HtmlToPdfDocument document);
    }

    public class PdfToolset : IToolset
    {
        private readonly IDeployment iDeployment;

        public PdfToolset(IDeployment deployment)
        {
            iDeployment = deployment;
        }

        public byte[] Convert(HtmlToPdfDocument document)
        {
            string lFolder = Path.Combine(Path.GetTempPath(), "wkhtmltopdf_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lFolder);
            try
            {
                GlobalSettings lGlobal = document.GlobalSettings;
                List<string> lArgs = new List<string> { "-q", "--page-size", lGlobal.PaperSize.ToString() };
                if (!lGlobal.UseCompression)
                    lArgs.Add("--no-pdf-compression");
                if (!string.IsNullOrEmpty(lGlobal.DocumentTitle))
                    lArgs.AddRange(new[] { "--title", lGlobal.DocumentTitle });

                for (int i = 0; i < document.Objects.Count; i++)
                {
                    ObjectSettings lObject = document.Objects[i];
                    string lPage = Path.Combine(lFolder, "page" + i + ".html");
                    File.WriteAllBytes(lPage, lObject.RawData ?? new byte[0]);
                    lArgs.Add(lPage);
                    lArgs.Add(lObject.WebSettings.EnableJavascript ? "--enable-javascript" : "--disable-javascript");
                    lArgs.Add(lObject.LoadSettings.StopSlowScript ? "--stop-slow-scripts" : "--no-stop-slow-scripts");
                    if (!lObject.WebSettings.LoadImages)
                        lArgs.Add("--no-images");
                    lArgs.Add(lObject.WebSettings.PrintBackground ? "--background" : "--no-background");
                    lArgs.Add(lObject.WebSettings.PrintMediaType ? "--print-media-type" : "--no-print-media-type");
                    lArgs.Add(lObject.WebSettings.EnableIntelligentShrinking ? "--enable-smart-shrinking" : "--disable-smart-shrinking");
                    lArgs.Add(lObject.IncludeInOutline ? "--include-in-outline" : "--exclude-from-outline");
                    if (!string.IsNullOrEmpty(lObject.HeaderSettings.RightText))
                        lArgs.AddRange(new[] { "--header-right", lObject.HeaderSettings.RightText });
                }

                string lOutput = Path.Combine(lFolder, "out.pdf");
                lArgs.Add(lOutput);

                string lEngine = Path.Combine(iDeployment.Path ?? "", "wkhtmltopdf");
                ProcessStartInfo lStart = new ProcessStartInfo(File.Exists(lEngine) ? lEngine : "wkhtmltopdf",
                    string.Join(" ", lArgs.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("QT_QPA_PLATFORM")))
                    lStart.EnvironmentVariables["QT_QPA_PLATFORM"] = "offscreen";

                using (Process lProcess = Process.Start(lStart))
                {
                    string lErrors = lProcess.StandardError.ReadToEnd();
                    lProcess.WaitForExit();
                    if (!File.Exists(lOutput) || new FileInfo(lOutput).Length == 0)
                        throw new InvalidOperationException("wkhtmltopdf exited with " + lProcess.ExitCode + ": " + lErrors);
                }
                return File.ReadAllBytes(lOutput);
            }
            finally
            {
                try { Directory.Delete(lFolder, true); } catch { }
            }
        }
    }
}
