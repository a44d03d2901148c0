/*
 * Drives a clinical-system service over WCF, usually hosted in a subprocess that this class
 * launches. Each service operation is offered twice: a blocking ...Sync method and a callback
 * method that runs on a BackgroundWorker. The constructor takes the pipe name from the subprocess
 * arguments. Start launches the subprocess, waits for its ready line and opens a channel over
 * named pipes or TCP. InitClinicalSystem then picks the system type, which is kept in _type and
 * decides how attachments are looked up. Replies arrive as strings and are inflated into patient,
 * user, list and practice objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;

using Newtonsoft.Json;

using ExtractCore.Patient;
using ExtractCore.Patient.Extract;
using ExtractCore.Utility;

using System.Reflection;



namespace ExtractCore.Clinical
{
  /// <summary>
  /// The pipe name is static and shared by all instances, so constructing a second instance with a
  /// pipe-name argument changes the endpoint that every instance's Start and
  /// ShutdownExistingInstances use.
  /// </summary>
  public class ClinicalSystemAsync
  {
    /// <summary>
    /// Parses the status text the service sends (ClientStatus.ToString(), e.g. "LoggedIn, Running"
    /// or any other name of a value) back into ClientStatus. An empty or unrecognised string yields
    /// LoggedOut.
    /// </summary>
    public static ClinicalSystem.ClientStatus ClientStatusFromString(string value)
    {
      try
      {
        // Enum.Parse here is case-sensitive. It also accepts a numeric string such as "2", which
        // converts even when no member has that value.
        return (ClinicalSystem.ClientStatus)Enum.Parse(typeof(ClinicalSystem.ClientStatus), value);
      }
      catch (Exception)
      {
        // A null value also lands here, because Enum.Parse throws on null.
        return ClinicalSystem.ClientStatus.LoggedOut;
      }
    }

    string _subprocessPath;
    /// <summary>
    /// Passed whole to the subprocess as its command line; its second space-separated token also
    /// names the pipe.
    /// </summary>
    string _subprocessArg;
    const string DEFAULT_PIPE_NAME = "NicheExtractCommPipe";
    /// <summary>
    /// Set by the constructor, stripped of its tcp. prefix by Start, and read by
    /// ShutdownExistingInstances.
    /// </summary>
    private static string _pipeName = DEFAULT_PIPE_NAME;

    /// <summary>
    /// The five alias members share values with the first eight, so an alias passed to
    /// InitClinicalSystem falls into the same switch case as the member it aliases.
    /// </summary>
    public enum ClinicalSystemType : int
    {
      EmisWeb = 0,
      EmisPcs,
      SystmOne,
      Vision,
      Microtest,
      Local,
      Remote,
      EmisWebIm1,
      // The names the App uses for the same systems.
      Emis = EmisWeb,
      PCS = EmisPcs,
      LocalFile = Local,
      RemoteEmis = Remote,
      EmisIM1 = EmisWebIm1
    }

    /// <summary>
    /// Numbers the service operations from Initialize = 0 to Writeback = 8.
    /// </summary>
    public enum AcceptedCalls : int
    {
      Initialize = 0,
      GetAttachment,
      GetCurrentStatus,
      GetCurrentUser,
      GetUsers,
      GetPatientList,
      GetPatient,
      GetPracticeDetails,
      Writeback
    }

    /// <summary>
    /// Null when no subprocess path was given, in which case Start returns -1 and Shutdown has
    /// nothing to close.
    /// </summary>
    Process _subProcess;
    /// <summary>
    /// Proxy created by Start; every instance method calls through it, so Start must have run
    /// first.
    /// </summary>
    IClinicalSystemService _clinicalService;
    /// <summary>
    /// Set by InitClinicalSystem; until then it holds the default 0, which is EmisWeb.
    /// </summary>
    ClinicalSystemType _type;
    Action<Exception> _exceptionHandler;
    /// <summary>
    /// Chosen by Start from the pipe name and never reset to false.
    /// </summary>
    bool _useTcp;

    /// <summary>
    /// Example: an argument "-x tcp.8001" splits into two tokens, so the pipe name becomes
    /// "tcp.8001". A one-token or empty argument leaves the previous pipe name, and a null argument
    /// throws at Split.
    /// </summary>
    public ClinicalSystemAsync(string subprocessPath, string subprocessArg)
    {
      _subprocessPath = subprocessPath;
      _subprocessArg = subprocessArg;

      string[] splitArgs = _subprocessArg.Split(new char[] { ' ' });
      if (splitArgs.Length >= 2)
      {
        _pipeName = splitArgs[1];
      }
    }

    /// <summary>
    /// Returns the launched subprocess's id, or -1 when no path was given and the service is
    /// expected to be running already. The handler is stored, but nothing in this class calls it.
    /// </summary>
    public int Start(Action<Exception> exceptionHandler)
    {
      _exceptionHandler = exceptionHandler;

      if (!string.IsNullOrEmpty(_subprocessPath))
      {
        // Standard output can only be redirected when UseShellExecute is false, and the redirect
        // is what lets the ready handshake below read it.
        var subStartInfo = new ProcessStartInfo(_subprocessPath, _subprocessArg)
        {
          RedirectStandardOutput = true,
          Arguments = _subprocessArg,
          UseShellExecute = false,
          WorkingDirectory = Path.GetDirectoryName(_subprocessPath)
        };
        _subProcess = new Process { StartInfo = subStartInfo };
        // After this call, Start blocks until the subprocess writes its first line or closes its
        // output.
        _subProcess.Start();

        // Wait for the service to signal that it's ready
        _subProcess.StandardOutput.ReadLine();
      }

      RLog.Debug("Subprocess arguments: " + _subprocessArg);

      // With every quota at int.MaxValue, long strings, large arrays and deeply nested XML in
      // replies are not cut off by reader limits.
      System.Xml.XmlDictionaryReaderQuotas readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();
      readerQuotas.MaxStringContentLength = int.MaxValue;
      readerQuotas.MaxArrayLength = int.MaxValue;
      readerQuotas.MaxDepth = int.MaxValue;

      // A name such as tcp.8001 switches to TCP and is reduced to 8001, which is then used as the
      // port.
      if (_pipeName.StartsWith("tcp"))
      {
        _useTcp = true;
        _pipeName = _pipeName.Replace("tcp.", "");
      }

      Binding binding = null;
      if (_useTcp)
      {
        NetTcpBinding netTcpBinding = new NetTcpBinding();
        netTcpBinding.MaxReceivedMessageSize = int.MaxValue;
        netTcpBinding.ReceiveTimeout = TimeSpan.MaxValue;
        // ReaderQuotas is assigned through reflection on the binding's runtime type rather than
        // set directly.
        netTcpBinding.GetType().GetProperty("ReaderQuotas").SetValue(netTcpBinding, readerQuotas, null);
        // TCP uses message-level security with Windows credentials and exact host-name matching.
        // The pipe binding below sets no security options and matches host names with a weak
        // wildcard.
        netTcpBinding.Security.Mode = SecurityMode.Message;
        netTcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
        netTcpBinding.HostNameComparisonMode = HostNameComparisonMode.Exact;
        binding = netTcpBinding;
      }
      else
      {
        var namedPipeBinding = new NetNamedPipeBinding();
        namedPipeBinding.MaxReceivedMessageSize = int.MaxValue;
        namedPipeBinding.ReceiveTimeout = TimeSpan.MaxValue;
        namedPipeBinding.GetType().GetProperty("ReaderQuotas").SetValue(namedPipeBinding, readerQuotas, null);
        namedPipeBinding.HostNameComparisonMode = HostNameComparisonMode.WeakWildcard;
        binding = namedPipeBinding;
      }

      // Try 10 times with increasing delays if we can't connect
      for (int i = 0; i < 10; i++)
      {
        // Each failed attempt is logged and then waits 50 * i ms: 0, 50, … 450 ms, or 2.25 s in
        // all over ten attempts. If every attempt throws, _clinicalService keeps its previous
        // value.
        try
        {
          var client = new System.ServiceModel.EndpointAddress("net.pipe://localhost/"+
                                                               $"{DEFAULT_PIPE_NAME}_{Process.GetCurrentProcess().Id}" +
                                                               $"/{_pipeName}");

          if (_useTcp)
          {
            client = new System.ServiceModel.EndpointAddress("net.tcp://localhost:" + _pipeName + "/NicheExtractCommPipe");
          }

          var f = new System.ServiceModel.ChannelFactory<IClinicalSystemService>(binding, client);
          f.Endpoint.Contract.SessionMode = System.ServiceModel.SessionMode.Allowed;
          // ReceiveTimeout is unlimited, but once the five-minute operation timeout below is set,
          // any call on this proxy fails if no reply arrives within five minutes.
          _clinicalService = f.CreateChannel();

          ((IContextChannel)_clinicalService).OperationTimeout = TimeSpan.FromMinutes(5);
        }
        catch (Exception e)
        {
          RLog.Log("Start failed: " + e.Message);
          Thread.Sleep(50 * i);
          continue;
        }

        break;
      }

      if (_subProcess == null)
      {
        return -1;
      }
      else
      {
        return _subProcess.Id;
      }
    }

    public static void ShutdownExistingInstances()
    {
      try
      {
        ChannelFactory<IClinicalSystemService> f =
          new ChannelFactory<IClinicalSystemService>(new NetNamedPipeBinding(){ MaxReceivedMessageSize = int.MaxValue },
                                                     new System.ServiceModel.EndpointAddress("net.pipe://localhost/" + _pipeName));
        var p = Process.GetProcessById(f.CreateChannel().GetPid());
        p.Close();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Maps the type to the string the service's Initialize expects. The callback gets "true" or
    /// "false" synchronously, on the caller's thread, before the method returns the matching bool.
    /// </summary>
    public bool InitClinicalSystem(ClinicalSystemType clinicalSystem, string apikey, string cdb, string server, Action<string> callback, Action<Exception> execptionCallback, bool enableDebugLog = false)
    {
      try
      {
        switch (clinicalSystem)
        {
          case ClinicalSystemType.Remote:
            // _type is set before Initialize is called, so it keeps the new value even when
            // Initialize throws.
            _type = ClinicalSystemType.Remote;
            _clinicalService.Initialize("remote", apikey, server, cdb, enableDebugLog);
            break;

          case ClinicalSystemType.Microtest:
            _type = ClinicalSystemType.Microtest;
            _clinicalService.Initialize("microtest", apikey, server, cdb, enableDebugLog);
            break;

          case ClinicalSystemType.SystmOne:
            _type = ClinicalSystemType.SystmOne;
            _clinicalService.Initialize("systmone", apikey, server, cdb, enableDebugLog);
            break;

          case ClinicalSystemType.Vision:
            _type = ClinicalSystemType.Vision;
            // This type and Local send empty strings in place of the key, server and database
            // arguments.
            _clinicalService.Initialize("vision", "", "", "", enableDebugLog);
          break;

          case ClinicalSystemType.EmisPcs:
            _type = ClinicalSystemType.EmisPcs;
            _clinicalService.Initialize("pcs", apikey, server, cdb, enableDebugLog);
            break;

          case ClinicalSystemType.Local:
            _type = ClinicalSystemType.Local;
            _clinicalService.Initialize("local", "", "", "", enableDebugLog);
            break;

          case ClinicalSystemType.EmisWebIm1:
            _type = ClinicalSystemType.EmisWebIm1;
            _clinicalService.Initialize("webim1", apikey, server, cdb, enableDebugLog);
            break;

          case ClinicalSystemType.EmisWeb:
          // Any value outside the named members is treated as EmisWeb.
          default:
            _type = ClinicalSystemType.EmisWeb;
            _clinicalService.Initialize("web", apikey, server, cdb, enableDebugLog);
            break;

        }

        callback("true");
      }
      catch (Exception ex)
      {
        // Every exception is caught and logged, not only faults, so a broken channel also yields
        // false.
        RLog.Log("Exception from ExtractCore::InitClinicalSystem: " + ex.ToString());
        callback("false");
        return false;
      }
      return true;
    }

    /// <summary>
    /// No fault translation: any exception from the service propagates unchanged, and the method
    /// returns true whenever the call returns.
    /// </summary>
    public bool LoginSync()
    {
      _clinicalService.Login();
      return true;
    }

    /// <summary>
    /// Same pattern as every callback method below: DoWork runs the service call on a pool thread,
    /// and any exception it throws arrives in RunWorkerCompleted as e.Error. The completion handler
    /// then calls exactly one of the two callbacks. The returned true only means the work was
    /// queued.
    /// </summary>
    public bool Login(Action<string> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        _clinicalService.Login();
        e.Result = "success";
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((string)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();

      return true;
    }

    /// <summary>
    /// Returns the service's list of file names. One system type identifies the attachment by
    /// Filename.Value and all others by DocumentId. Only FaultException is wrapped in
    /// ExtractException; channel errors pass through unchanged.
    /// </summary>
    public List<string> GetAttachmentStreamsSync(string patientId, Attachment attachment)
    {
      try
      {
        if (_type == ClinicalSystemType.Microtest)
        {
          return _clinicalService.GetAttachmentFilenames(patientId, attachment.Filename.Value);
        }

        return _clinicalService.GetAttachmentFilenames(patientId, attachment.DocumentId);
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    /// <summary>
    /// Same lookup rule as GetAttachmentStreamsSync, but returns the single string the service
    /// gives back.
    /// </summary>
    public string GetAttachmentSync(string patientId, Attachment attachment)
    {
      try
      {
        if (_type == ClinicalSystemType.Microtest)
        {
          return _clinicalService.GetAttachment(patientId, attachment.Filename.Value);
        }

        return _clinicalService.GetAttachment(patientId, attachment.DocumentId);
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    /// <summary>
    /// Callback form of GetAttachmentSync. Faults reach exceptionCallback unwrapped, since nothing
    /// here converts them to ExtractException.
    /// </summary>
    public bool GetAttachment(string patientId, Attachment attachment, Action<string> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        String file;
        if (_type == ClinicalSystemType.Microtest)
        {
          file = _clinicalService.GetAttachment(patientId, attachment.Filename.Value);
        }
        else
        {
          file = _clinicalService.GetAttachment(patientId, attachment.DocumentId);
        } 

        e.Result = file;
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((string)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();

      return true;
    }

    /// <summary>
    /// Any status text the enum cannot parse comes back as LoggedOut rather than as an error.
    /// </summary>
    public ClinicalSystem.ClientStatus GetCurrentStatusSync()
    {
      try
      {
        return ClientStatusFromString(_clinicalService.GetCurrentStatus());
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    /// <summary>
    /// Status parsing happens on the worker thread, so the callback receives the parsed enum value.
    /// </summary>
    public bool GetCurrentStatus(Action<ClinicalSystem.ClientStatus> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        ClinicalSystem.ClientStatus status = ClientStatusFromString(_clinicalService.GetCurrentStatus());
        e.Result = status;
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((ClinicalSystem.ClientStatus)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();

      return true;
    }

    /// <summary>
    /// The service returns a serialized user, and UserExtract.Inflate turns it into a User.
    /// </summary>
    public User GetCurrentUserSync()
    {
      try
      {
        return UserExtract.Inflate(_clinicalService.GetCurrentUser());
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    public bool GetCurrentUser(Action<User> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        User currentUser = UserExtract.Inflate(_clinicalService.GetCurrentUser());
        e.Result = currentUser;
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((User)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();

      return true;
    }

    /// <summary>
    /// The returned object is the UserListExtract itself, filled in place by Inflate.
    /// </summary>
    public UserList GetUsersSync()
    {
      try
      {
        var userList = new UserListExtract();
        userList.Inflate(_clinicalService.GetUsers());
        return userList;
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    public bool GetUsers(Action<UserList> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        var userList = new UserListExtract();
        userList.Inflate(_clinicalService.GetUsers());
        e.Result = userList;
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((UserList)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();

      return true;
    }

    /// <summary>
    /// The same JSON string is passed both to the constructor and to Inflate, together with false.
    /// </summary>
    public Patient.Patient GetPatientSync(string id, bool demographicsOnly = false)
    {
      try
      {
        string json = _clinicalService.GetPatient(id, demographicsOnly);
        var patient = new PatientExtract(json, null);
        patient.Inflate(json, false);
        return patient;
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    public bool GetPatient(string id, bool demographicsOnly, Action<Patient.Patient> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        string json = _clinicalService.GetPatient(id, demographicsOnly);
        var patient = new PatientExtract(json, null);
        patient.Inflate(json, false);
        e.Result = patient;
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((Patient.Patient)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();

      return true;
    }

    /// <summary>
    /// Returns the service's text as is, with no inflation.
    /// </summary>
    public string GetPatientXmlSync(string id, bool demographicsOnly)
    {
      try
      {
        return _clinicalService.GetPatientXml(id, demographicsOnly);
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    /// <summary>
    /// Despite the local's name, the text is passed through unchanged as the service's
    /// GetPatientXml result.
    /// </summary>
    public bool GetPatientXml(string id, bool demographicsOnly, Action<string> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        string json = _clinicalService.GetPatientXml(id, demographicsOnly);
        e.Result = json;
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((string)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();

      return true;
    }

    /// <summary>
    /// Catches every exception, not only faults. A fault carrying the spider exception detail
    /// becomes TooManyPatientsException, and anything else, including channel failures, becomes
    /// NoPatientsFoundException. Both carry the full exception text as their message.
    /// </summary>
    public PatientList GetPatientListSync(ClinicalSystem.PatientSearchOptions searchOptions)
    {
      try
      {
        var patientList = new PatientListExtract(_clinicalService.GetPatientList(searchOptions), null);
        patientList.Inflate();
        return patientList;
      }
      catch (Exception ex)
      {
        if (ex is System.ServiceModel.FaultException<MicrotestSpiderException>)
        {
          throw new TooManyPatientsException(ex.ToString());
        }

        throw new NoPatientsFoundException(ex.ToString());
      }
    }

    /// <summary>
    /// Unlike the Sync form, errors reach exceptionCallback untranslated, so callers see the raw
    /// fault instead of TooManyPatients or NoPatientsFound.
    /// </summary>
    public bool GetPatientList(ClinicalSystem.PatientSearchOptions searchOptions, Action<PatientList> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        var patientList = new PatientListExtract(_clinicalService.GetPatientList(searchOptions), null);
        patientList.Inflate();
        e.Result = patientList;
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((PatientList)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();

      return true;
    }

    /// <summary>
    /// PracticeExtract takes the service's string and is filled in by Inflate before being
    /// returned.
    /// </summary>
    public Practice GetPracticeDetailsSync()
    {
      try
      {
        var practice = new PracticeExtract(_clinicalService.GetPracticeDetails());
        practice.Inflate();

        return practice;
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    /// <summary>
    /// Returns nothing, so callers learn the outcome only through the callbacks.
    /// </summary>
    public void GetPracticeDetails(Action<Practice> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        var practice = new PracticeExtract(_clinicalService.GetPracticeDetails());
        practice.Inflate();
        e.Result = practice;
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((Practice)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();
    }

    /// <summary>
    /// Returns the service's own success flag; only a FaultException is turned into an exception
    /// here.
    /// </summary>
    public bool WritebackSync(string patientId, string payload, string attachmentDir)
    {
      try
      {
        return _clinicalService.Writeback(patientId, payload, attachmentDir);
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    public void Writeback(string patientId, string payload, string attachmentDir, Action<bool> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        e.Result = _clinicalService.Writeback(patientId, payload, attachmentDir);
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((bool)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();
    }

    /// <summary>
    /// Sends one coded entry with its free text, plus an attachment given as raw bytes with its own
    /// free text, in a single service call.
    /// </summary>
    public bool WritebackDetailsSync(string patientId, string code, string term, string freetext, string attachmentFreetext, byte[] data)
    {
      try
      {
        return _clinicalService.WritebackDetails(patientId, code, term, freetext, attachmentFreetext, data);
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    /// <summary>
    /// Callback form of WritebackDetailsSync; the bool from the service is passed to callback
    /// unchanged.
    /// </summary>
    public void WritebackDetails(string patientId, string code, string term, string freetext, string attachmentFreetext, byte[] data, Action<bool> callback, Action<Exception> exceptionCallback)
    {
      var backgroundCall = new BackgroundWorker();
      backgroundCall.DoWork += delegate(object sender, DoWorkEventArgs e)
      {
        e.Result = _clinicalService.WritebackDetails(patientId, code, term, freetext, attachmentFreetext, data);
      };
      backgroundCall.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
      {
        if (e.Error != null)
        {
          exceptionCallback(e.Error);
        }
        else
        {
          callback((bool)e.Result);
        }
      };
      backgroundCall.RunWorkerAsync();
    }

    /// <summary>
    /// Switches the service's debug mode on after start-up; InitClinicalSystem can already set it
    /// through enableDebugLog.
    /// </summary>
    public void EnableDebugLogging()
    {
      try
      {
        _clinicalService.SetDebugMode(true);
      }
      catch (System.ServiceModel.FaultException fe)
      {
        throw new ExtractException(fe);
      }
    }

    /// <summary>
    /// Requires that Start launched a subprocess; when no path was given, _subProcess is null.
    /// </summary>
    public void Shutdown()
    {
      _subProcess.Close();
    }

    /// <summary>
    /// Groups a success callback, an exception callback, arbitrary data and a success flag in one
    /// value.
    /// </summary>
    public struct AsyncState<T>
    {
      public Action<T> SuccessCallback;
      public Action<Exception> ExceptionCallback;
      public object Data;
      public bool Success;
    }
  }
}
