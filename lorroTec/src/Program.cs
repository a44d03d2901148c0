/*
 * Runs as a pipe-driven HTML-to-PDF worker: Main turns each "-name=value" command-line argument
 * into an Argument keyed by its name without leading dashes, checks that the required ones exist
 * and that the numeric ones parse as ints, and then calls RenderPDF. RenderPDF connects to a named
 * pipe as a client, reads a header block and an HTML block whose byte lengths came from the
 * arguments, and passes them to RenderInProcess. RenderInProcess converts them with TuesPechkin.
 * RenderPDF then writes a 4-byte length followed by the PDF bytes back down the same pipe.
 * DeploymentPath is the only shared state: Main sets it before rendering and RenderInProcess reads
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Security.Principal;
using System.Drawing.Printing;
using TuesPechkin;

namespace lorroTec
{
    class Program
    {
        /// <summary>
        /// Holds the optional deployPath argument value and stays empty when that argument is not
        /// given.
        /// </summary>
        private static string DeploymentPath = string.Empty;

        static void Main(string[] args)
        {
            try
            {
                // Argument requirements.
                string[] args_req = { "pipename", "headerlen", "datalen" };
                string[] args_test_int = { "headerlen", "datalen", "useJpeg", "jpegQuality" };

                RLog.Initialise(@"talveVo\pdfrender_new.txt");

                // Parse the arguments from the command line.
                Dictionary<string, Argument> arglist = new Dictionary<string, Argument>();
                foreach (string s in args)
                {
                    Argument parsed = Argument.Parse(s);
                    // Strips the dashes, so "-pipename=VitalsPDFPipe" is stored under "pipename".
                    // A repeated name makes Add throw, and the outer catch only logs that
                    // exception.
                    arglist.Add(parsed.Arg.TrimStart('-'), parsed);
                }

                // Check for required arguments. If one is missing print a message and abort.
                foreach (string req in args_req)
                {
                    // Keys are stored without their leading dashes and compared exactly against
                    // these names.
                    if (!arglist.ContainsKey(req))
                    {
                        lorroTec.RLog.Log("Missing required argument [" + req + "]");
                        return;
                    }
                }

                // Check for correct format for arguments that are expected to be ints.
                foreach (string tstint in args_test_int)
                {
                    // An argument whose value does not parse as an int keeps the default String
                    // type, so "-headerlen=abc", or "-useJpeg" given with no "=", stops the run
                    // here.
                    if (arglist.ContainsKey(tstint) && arglist[tstint].ArgType != Argument.ArgumentType.Int)
                    {
                        lorroTec.RLog.Log("Invalid format for argument [" + tstint + "]");
                        return;
                    }
                }

                // Limit the log file size. We assume that if the file is over a certain size it may have
                // been being used to debug a nasty problem - we don't want to delete such a file - however
                // if the file folows our rules for maximum sizing then delete it to cycle the log.
                try
                {
                    // FileInfo.Length throws when the log does not exist yet, and the empty catch
                    // swallows that. The file is deleted once it exceeds 1,048,576 bytes.
                    FileInfo fi = new FileInfo(RLog.LogFile);
                    if (fi.Length > 1024 * 1024 * 1) // 1 MB
                        fi.Delete();
                }
                catch (Exception)
                { }

                // If a deployment path for Wkthmltopdf was passed in the use said path.
                if(arglist.ContainsKey("deployPath"))
                {
                    DeploymentPath = arglist["deployPath"].Value;
                }

                // Set default values for argument-based variables.
                string pipename = arglist["pipename"].Value;
                // These IntValue reads are safe because both names were required above and checked
                // as ints.
                int headerlen = arglist["headerlen"].IntValue;
                int htmllen = arglist["datalen"].IntValue;
                int useJpeg = 0;
                int jpegQuality = 95;

                if (arglist.ContainsKey("useJpeg"))
                    useJpeg = arglist["useJpeg"].IntValue;
                if (arglist.ContainsKey("jpegQuality"))
                    jpegQuality = arglist["jpegQuality"].IntValue;

                lorroTec.RLog.Log("Starting PDF Renderer process");
                try
                {
                    // Only a useJpeg value of exactly 1 turns the flag on; 0 or 2 both pass false.
                    // Quality stays 95 unless it is given.
                    RenderPDF(pipename, headerlen, htmllen, (useJpeg == 1), jpegQuality);
                }
                catch (Exception except)
                {
                    lorroTec.RLog.Log(except.ToString());
                }
            }
            catch (Exception fatalError)
            {
                lorroTec.RLog.Log(fatalError.ToString());
            }

            // Exits with code 0 whenever this line is reached, including after a logged exception.
            System.Environment.Exit(0);
        } // Main

        private static int RenderPDF(string pipeName, int headerLength, int htmlLength, bool useJpeg, int jpegQuality)
        {
            // The "." server name means the local machine. Impersonation level lets the pipe
            // server act as this client's identity. Connect blocks with no timeout until the
            // server is listening.
            NamedPipeClientStream aPipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
            aPipeClient.Connect();

            aPipeClient.ReadMode = System.IO.Pipes.PipeTransmissionMode.Message;

            byte[] headerBytes = new byte[headerLength];
            byte[] htmlBytes = new byte[htmlLength];

            // The header must come first and the HTML second on the pipe. With headerlen=50 and
            // datalen=6530, the first 50 bytes become the header text and the next 6530 bytes the
            // HTML.
            aPipeClient.Read(headerBytes, 0, headerLength);
            aPipeClient.Read(htmlBytes, 0, htmlLength);

            byte[] pdf;

            RenderInProcess(Encoding.UTF8.GetString(headerBytes), htmlBytes, out pdf, useJpeg, jpegQuality);

            // BitConverter yields 4 bytes in the machine's byte order. The reply is those 4 bytes
            // and then the PDF, so a failed conversion sends a length of 0 and no data.
            byte[] lengthBytes = BitConverter.GetBytes(pdf.Length);

            byte[] responseHeader = BitConverter.GetBytes(htmlBytes.Length);

            aPipeClient.Write(lengthBytes, 0, lengthBytes.Length);
            aPipeClient.Write(pdf, 0, pdf.Length);

            // Everything works ok.
            return 0;
        }

        private static void RenderInProcess(string aHeaderText, byte[] htmlData, out byte[] aPdf, bool useJpeg, int quality)
        {
            GlobalSettings aGlobalSettings = new TuesPechkin.GlobalSettings();
            ObjectSettings aObjectSettings = new TuesPechkin.ObjectSettings();

            // Casts System.Drawing's A4 enum value straight into TuesPechkin's paper size type.
            aGlobalSettings.PaperSize = (PechkinPaperSize)PaperKind.A4;
            aGlobalSettings.UseCompression = true;

            aObjectSettings.LoadSettings.StopSlowScript = false;
            aObjectSettings.WebSettings.EnableJavascript = true;
            aObjectSettings.WebSettings.LoadImages = true;
            aObjectSettings.WebSettings.PrintBackground = true;
            aObjectSettings.WebSettings.PrintMediaType = true;
            aObjectSettings.WebSettings.EnableIntelligentShrinking = true;

            // The decoded header text is printed as right-aligned page header text.
            aObjectSettings.HeaderSettings.RightText = aHeaderText;
            aObjectSettings.IncludeInOutline = true;

            aGlobalSettings.DocumentTitle = "Report";
            // The HTML is handed over as raw bytes, so it is not decoded as the header is.
            aObjectSettings.RawData = htmlData;
            GC.Collect();

            HtmlToPdfDocument aConverterDocument = new HtmlToPdfDocument
            {
                GlobalSettings = aGlobalSettings,
                Objects = { aObjectSettings }
            };

            IConverter converter;
            if(!string.IsNullOrEmpty(DeploymentPath))
            {
                // Builds a converter around a toolset loaded from the deployment wrapped around
                // DeploymentPath.
                converter = new ThreadSafeConverter(new PdfToolset(new Win64_125_EmbeddedDeployment(new StaticDeployment(DeploymentPath))));
            }
            else
            {
                converter = new ThreadSafeConverter(new PdfToolset(new Win64_125_EmbeddedDeployment(new StaticDeployment(DeploymentPath))));
            }

            try
            {
                aPdf = converter.Convert(aConverterDocument);
            }
            catch (Exception except)
            {
                lorroTec.RLog.Log("Exception: ");
                lorroTec.RLog.Log(except.ToString());
                // Returns an empty array instead of throwing, so RenderPDF still answers the pipe
                // with a zero length.
                aPdf = new byte[0];
            }
        }
    } // Program
} // lorroTec
