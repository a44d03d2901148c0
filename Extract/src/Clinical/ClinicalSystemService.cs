namespace Extract.Clinical
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    using System.Text;
    using System.Xml;
    using ExtractCore;
    using ExtractCore.Utility;

    /// <summary>
    /// Implmentation of the clinical services wcf service
    /// </summary>
    [System.ServiceModel.ServiceBehavior(IncludeExceptionDetailInFaults=true)]
    public class ClinicalSystemService : IClinicalSystemService
    {
        /// <summary>
        /// The current clinical system instance
        /// </summary>
        private ClinicalSystem _system;

        /// <summary>
        /// Converts the exportable item passed into an xml string
        /// </summary>
        /// <param name="item">The item to be exported to xml</param>
        /// <returns>The xml representation of item as a string</returns>
        private static string ToXml(IExportable item)
        {
            // Without a BOM, the decoded string does not start with a byte-order-mark character.
            MemoryStream memoryStream = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(memoryStream, new XmlWriterSettings()
            {
                Encoding = new UTF8Encoding(false),
                Indent = true
            });

            item.WriteXml(writer, null);
            // The writer must be closed, which flushes it, before ToArray. Otherwise buffered
            // output would be missing from the result.
            writer.Close();

            return Encoding.UTF8.GetString(memoryStream.ToArray());
        }

        #region IClinicalSystemService Members

        /// <summary>
        /// Gets the attachment filenames that can be passed into the writeback directory
        /// </summary>
        /// <param name="patientId">The patient id to get the attachments from</param>
        /// <param name="documentId">The document id to get the attachments from</param>
        /// <returns>List of filenames that represent the attachment for the given patient and document</returns>
        public List<string> GetAttachmentFilenames(string patientId, string documentId)
        {
            try
            {
                // _system is null until Initialize succeeds. A call made earlier fails with a
                // NullReferenceException, which reaches the client as an "UnknownException" fault.
                return _system.GetAttachmentStreams(patientId, documentId);
            }
            catch (FaultException ex)
            {
                // Faults are rethrown as they are so the client sees the original code. Every
                // other exception is wrapped with its full ToString text under the
                // "UnknownException" code. All service methods below follow this pattern.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Gets the attachment data in the form of a string.
        /// The attachment will be returned as it is encoded. This should be a base64 encoded string.
        /// </summary>
        /// <param name="patientId">The patient id of the patient to get the attachment for</param>
        /// <param name="documentId">The document id representing the attachment to retrieve</param>
        /// <returns>A base64 encoded string representing the attachment</returns>
        public string GetAttachment(string patientId, string documentId)
        {
            try
            {
                return _system.GetAttachmentData(patientId, documentId);
            }
            catch (FaultException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Gets the currenty logged in user.
        /// </summary>
        /// <returns>The xml represenatation of the current user</returns>
        [LogData("GetCurrentUser(Service)")]
        public string GetCurrentUser()
        {
            try
            {
                RLog.Debug("GetCurrentUser (Service)");
                return ToXml(_system.GetCurrentUser());
            }
            catch (FaultException ex)
            {
                RLog.Debug("GetCurrentUser (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                RLog.Debug("GetCurrentUser (Service) - Exception");
                RLog.Debug(ex.ToString());
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Gets a string value reprenenting the current logged in status
        /// </summary>
        /// <returns>A string rep of what the current state is</returns>
        public string GetCurrentStatus()
        {
            try
            {
                RLog.Debug("GetCurrentStatus (Service)");
                ClinicalSystem.ClientStatus status = _system.GetCurrentStatus();
                // The client receives the enum member name, not its numeric value.
                return status.ToString();
            }
            catch (FaultException ex)
            {
                RLog.Debug("GetCurrentStatus (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                RLog.Debug("GetCurrentStatus (Service) - Exception");
                RLog.Debug(ex.ToString());
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Gets a patient based on the search options
        /// </summary>
        /// <param name="patientId">The patient Id to retrieve</param>
        /// <param name="demographicsOnly">Whether to bring back the list of episodesl, problems etc.</param>
        /// <returns>The xml String representation of the patient</returns>
        public string GetPatient(string patientId, bool demographicsOnly)
        {
            try
            {
                RLog.Debug("GetPatient (Service)");
                string result = ToXml(_system.GetPatient(patientId, demographicsOnly));
                return result;
            }
            catch (FaultException ex)
            {
                RLog.Debug("GetPatient (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                RLog.Debug("GetPatient (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Gets a patient in the raw api format the api expects.
        /// </summary>
        /// <param name="patientId">The patient Id to retrieve</param>
        /// <param name="demographicsOnly">Whether to bring back the list of episodesl, problems etc.</param>
        /// <returns>The xml String expecte by the api</returns>
        public string GetPatientXml(string patientId, bool demographicsOnly)
        {
            try
            {
                RLog.Debug("GetPatientXml (Service)");
                string result = _system.GetPatientXml(patientId, demographicsOnly);
                return result;
            }
            catch (FaultException ex)
            {
                RLog.Debug("GetPatientXml (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                RLog.Debug("GetPatientXml (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }
        
        /// <summary>
        /// Gets a list of patients as an xml string based on the search options
        /// </summary>
        /// <param name="searchOptions">The options the patient list should have</param>
        /// <returns>The xml string representation of the patient list</returns>
        public string GetPatientList(ClinicalSystem.PatientSearchOptions searchOptions)
        {
            try
            {
                RLog.Debug("GetPatientList (Service)");
                return ToXml(_system.GetPatientList(searchOptions));
            }
            catch (FaultException ex)
            {
                RLog.Debug("GetPatientList (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                RLog.Debug("GetPatientList (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }
        
        /// <summary>
        /// Gets the practice detatils in xml format based on what the ClinicalSystem object has defined
        /// </summary>
        /// <returns>An xml string containing practice details</returns>
        public string GetPracticeDetails()
        {
            try
            {
                RLog.Debug("GetPracticeDetails (Service)");
                // Practice details serialise through their own ToXml, not the static helper, so
                // the encoding and indentation may differ.
                return _system.GetPracticeDetails().ToXml();
            }
            catch (FaultException ex)
            {
                RLog.Debug("GetPracticeDetails (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                RLog.Debug("GetPracticeDetails (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Gets the list of possible users that could potentially
        /// log in.
        /// </summary>
        /// <returns>An xml string representation of the possible users</returns>
        public string GetUsers()
        {
            try
            {
                RLog.Debug("GetUsers (Service)");
                return ToXml(_system.GetUsers());
            }
            catch (FaultException ex)
            {
                RLog.Debug("GetUsers (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw ex;
            }
            catch (Exception ex)
            {
                RLog.Debug("GetUsers (Service) - FaultException");
                RLog.Debug(ex.ToString());
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Initializes the clinical system based on the configuration passed in.
        /// This call should only be called once per sub client process because of architectural restrictions.
        /// To get around this limitation a sub process will be launched for each call.
        /// </summary>
        /// <param name="system">The clinical system to use</param>
        /// <param name="apikey">The api key for the clinical system</param>
        /// <param name="server">The server name</param>
        /// <param name="cdb">The database the clinical system uses</param>
        /// <param name="enableDebugLog">True if debugging should be enabled on the subprocess</param>
        public void Initialize(string system, string apikey, string server, string cdb, bool enableDebugLog = false)
        {
            // Debug is enabled before the log line below so that this call is itself recorded.
            if (enableDebugLog)
            {
                RLog.AllowDebug();
            }

            RLog.Debug("Initialize (Service) Called: " + system + "," + server + "," + cdb);

            // Names are matched exactly and are case-sensitive. An unknown name throws a fault and
            // leaves any previous _system in place. A later successful call replaces the current
            // instance.
            switch (system)
            {
                case "remote":
                    // Only some systems are given the Aggregating exception type; the others are
                    // built with their own constructors' choices.
                    _system = new RemoteEmis(server, cdb, ClinicalSystem.ExceptionType.Aggregating);
                    break;
                case "web":
                    _system = new Emis(cdb, apikey, server, Emis.EmisSystemType.Web, ClinicalSystem.ExceptionType.Aggregating);
                    break;
                case "webim1":
                    _system = new EmisIM1(cdb, apikey, server);
                    break;
                case "pcs":
                    _system = new PCS(cdb, apikey, server);
                    break;
                case "systmone":
                    _system = new SystmOne(apikey, server, ClinicalSystem.ExceptionType.Aggregating);
                    break;
                case "vision":
                    _system = new Vision();
                    break;
                case "microtest":
                    _system = new Microtest(apikey, server, cdb);
                    break;
                case "local":
                    _system = new LocalFile();
                    break;
                default:
                    throw new FaultException("Unknown clinical system");
            }
        }

        /// <summary>
        /// Deprecated use Writeback instead.
        /// </summary>
        /// <param name="patientId">The patient id to do the writeback for</param>
        /// <param name="code">The code to use</param>
        /// <param name="term">The description of the code</param>
        /// <param name="freetext">The freetext to insert into the clinical system</param>
        /// <param name="attachmentFreetext">The freetext to insert as an attachment</param>
        /// <param name="data">Data to attach</param>
        /// <returns>True if the attachment was successful.</returns>
        public bool WritebackDetails(string patientId, string code, string term, string freetext, string attachmentFreetext, byte[] data)
        {
            try
            {
                return _system.WritebackDetails(patientId, code, term, freetext, attachmentFreetext, data);
            }
            catch (FaultException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Does the writeback for the specified patientId upto the clinical system.
        /// All the writeback information will be stored in the payload and any attachmnets should the stored in the attachmentdir.
        /// It is up to the writeback implementation to do with the files as it desires.
        /// </summary>
        /// <param name="patientId">The patientId to uploadto the clinical system with</param>
        /// <param name="payload">The payload data</param>
        /// <param name="attachmentDir">The directory of all the attachments</param>
        /// <returns>True if the writeback was successfull</returns>
        public bool Writeback(string patientId, string payload, string attachmentDir)
        {
            try
            {
                return _system.Writeback(patientId, payload, attachmentDir);
            }
            catch (FaultException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.ToString(), new FaultCode("UnknownException"));
            }
        }

        /// <summary>
        /// Runs the garbage collection
        /// </summary>
        public void RunGC()
        {
            // A full forced collection blocks this call until it finishes.
            GC.Collect();
        }

        /// <summary>
        /// Deprecated
        /// </summary>
        public void Login()
        {
        }

        /// <summary>
        /// Shutsdown the clinical services sub process this wcf service is running on
        /// </summary>
        public void Shutdown()
        {
            RLog.Debug("Shutdown");
            // This only clears the host loop's flag, so this reply can still be sent. The host
            // closes on the loop's next pass, about a second later.
            ClinicalSystemAsyncClient.Shutdown();
        }

        /// <summary>
        /// Gets the pid of the current process this service is running on.
        /// </summary>
        /// <returns>The process id</returns>
        public int GetPid()
        {
            // With one service host per sub process, this identifies the process the client is
            // talking to.
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// Sets the debug mode of messages passed into the ExtractCore.Utility.RLog
        /// </summary>
        /// <param name="enabled">Whether debugging should be enabled or not</param>
        public void SetDebugMode(bool enabled)
        {
            // Passing false does nothing, so debug logging cannot be turned off once enabled.
            if (enabled)
            {
                ExtractCore.Utility.RLog.AllowDebug();
            }
        }
        #endregion
    }
}
