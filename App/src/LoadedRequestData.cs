/*
 * Holds the data loaded for one request, which is either a web-service Request or an
 * InteractiveReport, and exposes whichever one is set as an exportable report.
 */
using App.WebService;
using App.Reports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Threading;
using ExtractCore.Utility;
using Thread = System.Threading.Thread;

namespace App
    {
    public class LoadedRequestData
        {
        /// <summary>
        /// Prefers Request when both are set, and returns null when neither is.
        /// </summary>
        public Reports.IExportableReport Report
            {
            get
                {
                if (Request != null)
                    {
                    return Request;
                    }
                if (InteractiveRequest != null)
                    {
                    return InteractiveRequest;
                    }
                return null;
                }
            }

        /// <summary>
        /// True whenever InteractiveRequest is set, even if Request is also set and Report returns
        /// Request.
        /// </summary>
        public bool IsInteractive => InteractiveRequest != null;

        public bool DCHasSpace;
        public Request Request;
        public InteractiveReport InteractiveRequest;
        public string AttachmentStateData;
        }
    }
