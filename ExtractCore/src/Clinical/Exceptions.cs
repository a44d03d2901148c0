/*
 * Declares the exceptions the extract layer raises, each derived from ExtractException and grouped
 * by the clinical system it belongs to. Several system-specific types derive from shared bases
 * (NoPatientsFoundException, PatientNotFoundException and AccessDeniedException), so catching a
 * base catches every system's variant. Most types only forward a message or an inner exception to
 * ExtractException. A few keep extra data and override ToString to put it before, or in place of,
 * the base text. GetPatientListSync in ClinicalSystemAsync throws TooManyPatientsException and
 * NoPatientsFoundException.
 */
using System;
using System.Text;

using ExtractCore.Clinical;
using ExtractCore.Patient;

namespace ExtractCore.Clinical
{
  public class PatientNotFoundException : ExtractException
  {
    public PatientNotFoundException(string message) : base(message)
    {
    }
  }

  /// <summary>
  /// Thrown by GetPatientListSync when the service faults with a spider exception detail; the
  /// message is the whole fault's ToString text.
  /// </summary>
  public class TooManyPatientsException : ExtractException
  {
    public TooManyPatientsException(string message) : base(message)
    {
    }
  }

  /// <summary>
  /// GetPatientListSync throws this for any other failure of the list call, so it can also mean the
  /// service was unreachable.
  /// </summary>
  public class NoPatientsFoundException : ExtractException
  {
    public NoPatientsFoundException(string message) : base(message)
    {
    }
  }

  public class AsyncSystemException : ExtractException
  {
    public AsyncSystemException(string message) : base(message)
    {
    }
  }

  /// <summary>
  /// Has a no-argument constructor and an inner-exception constructor but no message constructor;
  /// its subclasses follow the same shape.
  /// </summary>
  public class AccessDeniedException : ExtractException
  {
    public AccessDeniedException()
    {
    }

    public AccessDeniedException(Exception e) : base(e)
    {
    }
  }

  public class VisionNoPatientsFoundException : NoPatientsFoundException
  {
    public VisionNoPatientsFoundException(string message) : base(message)
    {
    }
  }

  public class VisionConnectionException : ExtractException
  {
    public VisionConnectionException(Exception inner) : base(inner)
    {
    }
  }

  public class VisionAccessDeniedException : AccessDeniedException
  {
    public VisionAccessDeniedException()
    {
    }

    public VisionAccessDeniedException(Exception e) : base(e)
    {
    }
  }

  public class VisionFilingException : ExtractException
  {
    private ClinicalSystem.VisionFilingResult _result;

    /// <summary>
    /// Keeps only the flag combination; no message or inner exception goes to the base.
    /// </summary>
    public VisionFilingException(ClinicalSystem.VisionFilingResult result)
    {
      _result = result;
    }

    /// <summary>
    /// Lists the set flags in declaration order joined by |, then appends base.ToString() directly
    /// after them with no separator, plus a trailing newline. Example: AllItemsFiled and
    /// LoginSuccess set gives AllItemsFiled|LoginSuccess followed by the base text.
    /// </summary>
    public override string ToString()
    {
      StringBuilder s = new StringBuilder();

      if (_result.HasFlag(ClinicalSystem.VisionFilingResult.AllItemsFiled))
      {
        s.Append("AllItemsFiled");
      }

      if (_result.HasFlag(ClinicalSystem.VisionFilingResult.SomeItemsFiled))
      {
        // The separator is added only when a name already precedes it, so the list never starts
        // with |.
        if (s.Length > 0)
        {
          s.Append("|");
        }
        s.Append("SomeItemsFiled");
      }

      if (_result.HasFlag(ClinicalSystem.VisionFilingResult.NoItemsFiled))
      {
        if (s.Length > 0)
        {
          s.Append("|");
        }
        s.Append("NoItemsFiled");
      }

      if (_result.HasFlag(ClinicalSystem.VisionFilingResult.LoginSuccess))
      {
        if (s.Length > 0)
        {
          s.Append("|");
        }
        s.Append("LoginSuccess");
      }

      if (_result.HasFlag(ClinicalSystem.VisionFilingResult.LoginFailed))
      {
        if (s.Length > 0)
        {
          s.Append("|");
        }
        s.Append("LoginFailed");
      }

      s.AppendLine(base.ToString());

      return s.ToString();
    }
  }

  public class EmisNoPatientsFoundException : NoPatientsFoundException
  {
    public EmisNoPatientsFoundException(string message) : base(message)
    {
    }
  }

  public class EmisApiInitException : ExtractException
  {
    public EmisApiInitException(string message) : base(message)
    {
    }
  }

  public class EmisLoginException : ExtractException
  {
    public EmisLoginException(string message) : base(message)
    {
    }
  }

  public class EmisAccessDeniedException : AccessDeniedException
  {
    public EmisAccessDeniedException()
    {
    }
  }

  public class EmisGenericApiException : ExtractException
  {
    public EmisGenericApiException(string message) : base(message)
    {
    }
  }

  public class EmisErrorExcecption : ExtractException
  {
    public EmisErrorExcecption(string message) : base(message)
    {
    }
  }

  public class EmisPatientMissingXmlTag : ExtractException
  {
    public EmisPatientMissingXmlTag(string message) : base(message)
    {
    }
  }

  public class EmisPatientMissingXmlNode : ExtractException
  {
    public EmisPatientMissingXmlNode(string message) : base(message)
    {
    }
  }

  public class EmisPatientNotFoundException : PatientNotFoundException
  {
    public EmisPatientNotFoundException(string message) : base(message)
    {
    }
  }

  public class EmisNoApiException : ExtractException
  {
    public EmisNoApiException(string message) : base(message)
    {
    }
  }

  public class EmisTechnicalErrorException : ExtractException
  {
    public EmisTechnicalErrorException(string message) : base(message)
    {
    }
  }

  public class EmisFailureLoginExpiredException : ExtractException
  {
    public EmisFailureLoginExpiredException(string message) : base(message)
    {
    }
  }

  public class EmisFailureLoginException : ExtractException
  {
    public EmisFailureLoginException(string message) : base(message)
    {
    }
  }

  public class EmisFailureLoginInvalidIdException : ExtractException
  {
    public EmisFailureLoginInvalidIdException(string message) : base(message)
    {
    }
  }

  public class SystmOneNoPatientsFoundException : NoPatientsFoundException
  {
    public SystmOneNoPatientsFoundException(string message) : base(message)
    {
    }
  }

  public class SystmOneResponseErrorException : ExtractException
  {
    public SystmOneResponseErrorException(string message, string responseData) : base (message)
    {
      _responseData = responseData;
    }

    /// <summary>
    /// Set only by the constructor and not added to the message or ToString; only subclasses can
    /// read it.
    /// </summary>
    protected string _responseData;
  }

  public class SystmOneTimeoutException : ExtractException
  {
    public SystmOneTimeoutException()
    {
    }

    public SystmOneTimeoutException(Exception inner) : base (inner)
    {
    }
  }

  public class SystmOneParseException : ExtractException
  {
    public SystmOneParseException(string message) : base(message)
    {
    }
  }

  public class SystmOneClientClosedException : ExtractException
  {
    public SystmOneClientClosedException()
    {
    }
  }

  public class SystmOneSocketReinitException : ExtractException
  {
    public SystmOneSocketReinitException(Exception inner) : base (inner)
    {
    }
  }

  public class SystmOneConnectException : ExtractException
  {
    public SystmOneConnectException(Exception inner) : base (inner)
    {
    }
  }

  public class LocalFileLoadException : ExtractException
  {
    public LocalFileLoadException(Exception inner) : base (inner)
    {
    }
  }

  public class MicrotestException : ExtractException
  {
    public MicrotestException() : base()
    {
    }

    public MicrotestException(string message) : base(message)
    {
    }

    public MicrotestException(Exception inner) : base(inner)
    {
    }
  }

  /// <summary>
  /// Its numeric code and text appear in ToString. GetPatientListSync checks for it as the detail
  /// type of a fault.
  /// </summary>
  public class MicrotestSpiderException : MicrotestException
  {
    public int SpiderCode
    {
      get { return _spiderCode; }
    }

    public string SpiderString
    {
      get { return _spiderString; }
    }

    private int _spiderCode;
    private string _spiderString = string.Empty;

    public MicrotestSpiderException(int spiderCode, string spiderString, string message)
      : base(message)
    {
      _spiderCode = spiderCode;
      _spiderString = spiderString;
    }

    /// <summary>
    /// TryParse leaves the code at 0 when the text is not an integer: "42" gives 42, while "abc" or
    /// null gives 0.
    /// </summary>
    public MicrotestSpiderException(string spiderCode, string spiderString, string message)
      : base(message)
    {
      int.TryParse(spiderCode, out _spiderCode);
      _spiderString = spiderString;
    }

    /// <summary>
    /// Example: code 42 with text X yields three CRLF-separated parts: Spider Code: 42, then Spider
    /// Error: X, then the base text.
    /// </summary>
    public override string ToString()
    {
      return string.Format("Spider Code: {0}\r\nSpider Error: {1}\r\n{2}",
                           _spiderCode, _spiderString, base.ToString());
    }
  }

  public class MicrotestSystemNotRunningException : MicrotestException
  {
    /// <summary>
    /// Passes an empty message to the base rather than calling its parameterless constructor.
    /// </summary>
    public MicrotestSystemNotRunningException() : base("")
    {
    }

    public MicrotestSystemNotRunningException(Exception inner) : base(inner)
    {
    }
  }

  public class MicrotestAttachmentMissingException : MicrotestException
  {
    public MicrotestAttachmentMissingException(string message) : base(message)
    {
    }
  }

  public class EmisIM1Exception : ExtractException
  {
    public EmisIM1Exception(string errorId, string errorCode, string errorMessage) : base(errorMessage)
    {
      _errorId = errorId;
      _errorCode = errorCode;
    }

    private string _errorId = string.Empty;
    private string _errorCode = string.Empty;

    /// <summary>
    /// Unlike the other overrides, this leaves out base.ToString(), so the stack trace and inner
    /// exception are not in the text. A null id or code prints as nothing.
    /// </summary>
    public override string ToString()
    {
      return "ID: " + _errorId + ", Code: " + _errorCode + ", Message: " + Message;
    }
  }

  /// <summary>
  /// Wraps the inner exception raised while inflating a user list.
  /// </summary>
  public class UserListInflationException : ExtractException
  {
    public UserListInflationException(Exception inner) : base (inner)
    {
    }
  }

  /// <summary>
  /// Wraps the inner exception raised while inflating practice details.
  /// </summary>
  public class PracticeInflationException : ExtractException
  {
    public PracticeInflationException(Exception inner) : base (inner)
    {
    }
  }
}
