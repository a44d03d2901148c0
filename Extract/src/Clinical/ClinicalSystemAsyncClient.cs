namespace Extract.Clinical
{
    using System;
    using System.Diagnostics;
    using System.IO.Pipes;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Threading;
    using System.Xml;
    using ExtractCore;
    using ExtractCore.Utility;
    using Microsoft.Win32;

    /// <summary>
    /// Asynchronous client used by the clinical services wcf service to process
    /// multiple requests at a time.
    /// </summary>
    public class ClinicalSystemAsyncClient
    {
        /// <summary>
        /// The pipe name of the connection
        /// </summary>
        private const string DEFAULT_PIPE_NAME = "NicheExtractCommPipe";

        /// <summary>
        /// The calls that can be made into this sub process
        /// </summary>
        private enum Calls
        {
            Initialize,
            GetAttachment,
            GetCurrentUser,
            GetOrganisation,
            GetPatient,
            GetPatientListSearchString,
            GetPatientListByDetails,
            GetPracticeDetails,
            GetUsers,
            IsLoggedIn,
            Writeback
        }

        /// <summary>
        /// All the calls as a string array
        /// </summary>
        private string[] AVAILABLE_CALLS = new string[] { "Initialize", "GetAttachment",
            "GetCurrentUser", "GetOrganisation", "GetPatient", "GetPatientListSearchString",
            "GetPatientListByDetails", "GetPracticeDetails", "GetUsers", "IsLoggedIn", "Writeback"};

        /// <summary>
        /// Service host instance for handling requests
        /// </summary>
        private ServiceHost _service;

        /// <summary>
        /// Flag to indicate that we should provide a NetTCP endpoint.
        /// The pipe name will include the port on which the connection will be provided.
        /// </summary>
        bool _useTcp;

        /// <summary>
        /// Whether the client should continue to execute on the worker thread
        /// </summary>
        private static bool _keepRunning = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClinicalSystemAsyncClient"/> class.
        /// </summary>
        /// <param name="pipeName">Name of the pipe.</param>
        /// <param name="parentProcessId">The parent process id.</param>
        public ClinicalSystemAsyncClient(string pipeName, int parentProcessId)
        {
            try
            {
                if (string.IsNullOrEmpty(pipeName))
                {
                    pipeName = DEFAULT_PIPE_NAME;
                }

                if (pipeName.StartsWith("tcp"))
                {
                    _useTcp = true;
                    // Erase the tcp from the uri
                    pipeName = pipeName.Replace("tcp.", "");
                }

                Uri baseAddress =
                    new Uri(string.Format("net.pipe://localhost/{0}_{1}", DEFAULT_PIPE_NAME, parentProcessId));

                if (_useTcp)
                {
                    baseAddress = new Uri("net.tcp://localhost:" + pipeName);
                }

                _service = new ServiceHost(typeof(ClinicalSystemService), baseAddress);
                ServiceMetadataBehavior smb = new ServiceMetadataBehavior();
                _service.Description.Behaviors.Add(smb);

                RLog.Debug("Starting pipe listener using: " + baseAddress.ToString());

                // Default the reader quotas.
                XmlDictionaryReaderQuotas readerQuotas =
                    new XmlDictionaryReaderQuotas();
                // The quotas and message sizes are raised to their maximums so large patient XML
                // or attachment strings are not rejected by the default limits.
                readerQuotas.MaxStringContentLength = int.MaxValue;
                readerQuotas.MaxArrayLength = int.MaxValue;
                readerQuotas.MaxDepth = int.MaxValue;

                System.ServiceModel.Channels.Binding binding = null;
                if (_useTcp)
                {
                    NetTcpBinding tcpBinding = new NetTcpBinding();

                    tcpBinding.MaxReceivedMessageSize = int.MaxValue;
                    tcpBinding.ReceiveTimeout = TimeSpan.MaxValue;
                    tcpBinding.SendTimeout = TimeSpan.MaxValue;

                    // ReaderQuotas is assigned by reflection on both bindings; the same quota
                    // object is used whichever binding is built.
                    tcpBinding.GetType().GetProperty("ReaderQuotas").SetValue(tcpBinding, readerQuotas, null);
                    // TCP uses message security with Windows credentials, and host names must
                    // match exactly.
                    tcpBinding.Security.Mode = SecurityMode.Message;
                    tcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
                    tcpBinding.HostNameComparisonMode = HostNameComparisonMode.Exact;

                    binding = tcpBinding;
                }
                else
                {
                    NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding();
                    pipeBinding.MaxReceivedMessageSize = int.MaxValue;
                    pipeBinding.ReceiveTimeout = TimeSpan.MaxValue;
                    pipeBinding.SendTimeout = TimeSpan.MaxValue;

                    pipeBinding.GetType().GetProperty("ReaderQuotas").SetValue(pipeBinding, readerQuotas, null);

                    binding = pipeBinding;
                }

                RLog.Debug("Creating endpoint with name: " + pipeName);

                // Create an end point with a pipename that the communication authenticator will use to connect
                // to the reciever subsystem.
                if (_useTcp)
                {
                    _service.AddServiceEndpoint(typeof(IClinicalSystemService), binding, DEFAULT_PIPE_NAME);
                }
                else
                {
                    _service.AddServiceEndpoint(typeof(IClinicalSystemService), binding, pipeName);
                }              

                _service.Open();

                RLog.Debug(string.Format("Success! Parent process id: {0}", parentProcessId));
                Console.WriteLine("Started!");

                // The constructor blocks here until Shutdown is called or the parent exits,
                // polling once a second.
                while (_keepRunning)
                {
                    Thread.Sleep(1000);

                    // A parent id of -1 turns off parent watching, so only Shutdown ends the loop.
                    if (parentProcessId != -1)
                    {
                        try
                        {
                            // GetProcessById throws once the parent has exited, and that ends the
                            // loop. The Process is disposed each time: under Mono an open one keeps the
                            // lookup answering after the parent is gone.
                            Process.GetProcessById(parentProcessId).Dispose();
                        }
                        catch (Exception e)
                        {
                            RLog.Debug(string.Format("GetProcesById Failed {0}", parentProcessId));
                            RLog.Debug(e.ToString());
                            _keepRunning = false;
                        }
                    }
                }

                _service.Close();

                Process.GetCurrentProcess().Close();
            }
            catch (Exception e)
            {
                RLog.Debug("Exception in subsystem: " + e.ToString());
                Process.GetCurrentProcess().Close();
            }
        }

        /// <summary>
        /// Shutsdown the clinical system client
        /// </summary>
        public static void Shutdown()
        {
            // The flag is static, so this stops every instance's loop. The loop sees the change
            // within about one second.
            _keepRunning = false;
        }
    }
}
