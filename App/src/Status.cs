/*
 * Records the outcome of an operation as a result category plus a detailed code, with text
 * details, nested child statuses, a creation time and the caller's location taken from the stack
 * at construction. A status is built directly, from an exception, or from reply XML through
 * FromSystmOneXml, and can be extended in one expression with Wrap and AddDetail. ToXml writes a
 * status tree as nested Status elements and FromXml rebuilds it. Codes and results are stored by
 * enum name, so the member names of Codes and Results are part of the stored form. Message turns a
 * code into text through Language and the details.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using App.Utility;
using ExtractCore.Utility;

namespace App
{
    /// <summary>
    /// Used to record an entry of status depending on method outcome
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Set only by the two exception constructors; null for every other status, including those
        /// FromXml(XmlNode) rebuilds from valid XML.
        /// </summary>
        protected Exception iException;

        /// <summary>
        /// Used by ToString to give timestamp, result name and code name, e.g. "&lt;timestamp&gt;:
        /// Failure - FileNotFound" for a failed file lookup.
        /// </summary>
        public const string KStringFormat = "{0}: {1} - {2}";
        /// <summary>
        /// Applied to Timestamp in ToXml; FromXml reads the stored value back through Xml.GetDate.
        /// </summary>
        public const string KDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.0Z";
        /// <summary>
        /// Filled by the protected constructor from the captured stack frame: declaring type,
        /// method signature, file, line and column. File, line and column carry real values only
        /// when debug symbols are available.
        /// </summary>
        public const string KSourceFormat = "Class: {0}; Method: {1}; File: {2}; Line: {3}; Column: {4};";

        protected Codes iCode = Codes.Unknown_Code;
        protected List<string> iDetails = new List<string>();
        protected List<Status> iHistory = new List<Status>();
        protected Results iResult = Results.Failure;
        protected string iSource = "";
        /// <summary>
        /// Taken from the local clock when the object is created; FromXml overwrites it with the
        /// stored value.
        /// </summary>
        protected DateTime iTimestamp = DateTime.Now;

        /// <summary>
        /// Captures the call site: StackFrame(aFrameSkip + 1) skips this constructor plus
        /// aFrameSkip further frames. The public constructors pass 1, so frame 0 is this
        /// constructor, frame 1 the chained public constructor and frame 2 whoever wrote new
        /// Status. FromSystmOneXml calls this directly with 1, so its own caller is recorded
        /// instead.
        /// </summary>
        protected Status(Results aResult, Codes aCode, int aFrameSkip)
        {
            Code = aCode;
            Result = aResult;
            var frame = new StackFrame(aFrameSkip + 1);
            var source = frame.GetMethod();
            Source = string.Format(KSourceFormat,
                source.ReflectedType,
                source,
                frame.GetFileName(),
                frame.GetFileLineNumber(),
                frame.GetFileColumnNumber());
        }

        public Status(Results aResult, Codes aCode) : this(aResult, aCode, 1)
        {
            
        }

        /// <summary>
        /// Wraps an exception as an Error with Codes.Exception. Details receive the exception's
        /// full type name and then its message, so a format text from Language can place them as
        /// {0} and {1}. The full exception, with its stack trace, goes only to the debug log.
        /// </summary>
        public Status(Exception aEx) : this(Results.Error, Codes.Exception, 1)
        {
            iException = aEx;
            Details.Add(aEx.GetType().ToString());
            Details.Add(aEx.Message);
            RLog.Debug("StatusException: " + aEx.ToString());
        }

        /// <summary>
        /// Same as the exception constructor above but with a code chosen by the caller; Result is
        /// still Error.
        /// </summary>
        public Status(Exception aEx, Codes aCode) : this(Results.Error, aCode, 1)
        {
            iException = aEx;
            Details.Add(aEx.GetType().ToString());
            Details.Add(aEx.Message);
            RLog.Debug("StatusException: " + aEx.ToString());
        }

        /// <summary>
        /// Because this goes through the public constructor, the recorded Source names
        /// SuccessStatus itself rather than its caller.
        /// </summary>
        public static Status SuccessStatus()
        {
            return new Status(Results.Success, Codes.Success);
        }


        public Exception Exception
        {
            get { return iException; }
        }

        public Codes Code
        {
            get { return iCode; }
            protected set { iCode = value; }
        }

        /// <summary>
        /// Details double as the format arguments in GetMessage, so the order in which they are
        /// added matters.
        /// </summary>
        public List<string> Details
        {
            get { return iDetails; }
            protected set { iDetails = value; }
        }

        /// <summary>
        /// Child statuses wrapped by this one. ToXml and FromXml walk them recursively, and
        /// ContainsPermissionsError follows only the first.
        /// </summary>
        public List<Status> History
        {
            get { return iHistory; }
            protected set { iHistory = value; }
        }

        public string Message
        {
            get { return GetMessage(); }
        }

        public Results Result
        {
            get { return iResult; }
            protected set { iResult = value; }
        }

        public string Source
        {
            get { return iSource; }
            protected set { iSource = value; }
        }

        public DateTime Timestamp
        {
            get { return iTimestamp; }
            protected set { iTimestamp = value; }
        }

        /// <summary>
        /// Stores the given list itself, not a copy, so later changes made through either reference
        /// show in both.
        /// </summary>
        public void SetHistory(List<Status> aHistory)
        {
            History = aHistory;
        }

        public bool IsSuccess()
        {
            return Result == Results.Success;
        }

        public bool IsFailure()
        {
            return Result == Results.Failure;
        }

        public bool IsPartial()
        {
            return Result == Results.Partial;
        }

        public bool IsError()
        {
            return Result == Results.Error;
        }

        /// <summary>
        /// Uses the text Language returns for Code as a composite format string, with Details as
        /// its arguments. If formatting throws, for example because the text uses {1} while only
        /// one detail exists, or because the text is null, the details are returned one per line
        /// instead. With no details, that fallback is an empty string.
        /// </summary>
        protected string GetMessage()
        {
            var message = Language.GetValue(Code);
            try
            {
                return string.Format(message, Details.ToArray());
            }
            catch (Exception)
            {
                var b = new StringBuilder();
                foreach (var detail in Details)
                {
                    b.AppendLine(detail);
                }
                return b.ToString();
            }
        }

        public override string ToString()
        {
            return string.Format(KStringFormat, Timestamp, Result, Code);
        }

        public string ToXml()
        {
            return ToXml(new StringBuilder());
        }

        /// <summary>
        /// Appends into one shared builder, so nested History statuses are written inline through
        /// recursion. Each call returns the whole builder content, and the return values of the
        /// recursive calls are ignored. Details, timestamp and source are escaped with
        /// SecurityElement.Escape, while Code and Result are written as enum names.
        /// </summary>
        protected string ToXml(StringBuilder aXml)
        {
            aXml.Append("<Status>");
            aXml.AppendFormat("<Code>{0}</Code>", Code);
            aXml.AppendFormat("<Result>{0}</Result>", Result);
            aXml.Append("<Details>");
            foreach (var detail in Details)
            {
                aXml.AppendFormat("<Detail>{0}</Detail>", SecurityElement.Escape(detail));
            }
            aXml.Append("</Details>");
            aXml.Append("<History>");
            foreach (var history in History)
            {
                history.ToXml(aXml);
            }
            aXml.Append("</History>");
            var ts = Timestamp.ToString(KDateTimeFormat);
            aXml.AppendFormat("<Timestamp>{0}</Timestamp>", SecurityElement.Escape(ts));
            aXml.AppendFormat("<Source>{0}</Source>", SecurityElement.Escape(Source));
            aXml.Append("</Status>");
            return aXml.ToString();
        }

        /// <summary>
        /// Appends in argument order and returns this, allowing new Status(...).Wrap(inner1,
        /// inner2) in one expression. A call with no arguments changes nothing.
        /// </summary>
        public Status Wrap(params Status[] aHistory)
        {
            foreach (var status in aHistory)
                History.Add(status);
            return this;
        }

        /// <summary>
        /// Returns this so further calls can be chained after construction.
        /// </summary>
        public Status AddDetail(string detail)
        {
            Details.Add(detail);
            return this;
        }

        /// <summary>
        /// Plain prefix test: text that has an XML declaration or leading whitespace before
        /// &lt;Status&gt; is not recognised.
        /// </summary>
        public static bool IsStatusXml(string aXml)
        {
            return aXml.StartsWith("<Status>");
        }

        /// <summary>
        /// Text whose root element is not Status yields a success status, not a failure. A parse
        /// error becomes an exception status instead of being thrown.
        /// </summary>
        public static Status FromXml(string aXml)
        {
            try
            {
                var node = Xml.ParseDocument(aXml, "").SelectSingleNode("Status");
                if (node != null)
                    return FromXml(node);
                return SuccessStatus();
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }
        }

        /// <summary>
        /// Result is required: if it cannot be parsed, the whole node is replaced by an exception
        /// status, dropping its details and history. An unknown Code name falls back to
        /// Unknown_Code, so a code that has been renamed or removed in Codes still loads.
        /// Enum.Parse also accepts numeric text, so "2" in Result reads as Failure.
        /// </summary>
        protected static Status FromXml(XmlNode aNode)
        {
            Results result;
            try
            {
                result = (Results) Enum.Parse(typeof (Results), Xml.GetValue(aNode, "Result"));
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }

            Codes code;
            try
            {
                code = (Codes)Enum.Parse(typeof(Codes), Xml.GetValue(aNode, "Code"));
            }
            catch (Exception)
            {
                code = Codes.Unknown_Code;
            }

            var results = new Status(result, code);
            // InnerText reverses the escaping ToXml applied to each detail.
            foreach (XmlNode detail in aNode.SelectNodes("Details/Detail"))
                results.Details.Add(detail.InnerText);
            foreach (XmlNode status in aNode.SelectNodes("History/Status"))
                results.History.Add(FromXml(status));
            // Overwrites the construction-time timestamp and call site with the stored ones, so a
            // round trip keeps when and where the status was first made.
            results.Timestamp = Xml.GetDate(aNode, "Timestamp", false);
            results.Source = Xml.GetValue(aNode, "Source");
            return results;
        }

        /// <summary>
        /// Compares this status's code with the three permission codes, then recurses only into
        /// History[0]. Example: for a status whose History is [A, B], where only B holds
        /// Emis_AccessDenied, the result is false.
        /// </summary>
        public static bool ContainsPermissionsError(Status aStatus)
        {
            if (new[]{Codes.Emis_AccessDenied,Codes.Emis_RecordRestricted,Codes.SystmOne_Failure_PatientPermissionDenied}.Contains(aStatus.Code))
                return true;
            if (aStatus.History != null && aStatus.History.Count > 0)
                return ContainsPermissionsError(aStatus.History[0]);
            return false;
        }


        /// <summary>
        /// Reads reply XML whose root Response element holds a numeric Response child and a Text
        /// child. The values 1, 2 and 3 map to success, failure and error; any other number becomes
        /// an error with SystmOne_Unknown and the number as the first detail. Text is then
        /// appended, so a reply of 7 with text "x" yields Details ["7", "x"]. A missing Response
        /// root gives Error with Codes.Error, and a parse exception gives an exception status.
        /// </summary>
        public static Status FromSystmOneXml(string aXml)
        {
            try
            {
                var node = Xml.ParseDocument(aXml, "").SelectSingleNode("Response");
                if (node != null)
                {
                    var response = Xml.GetInt(node, "Response");
                    var text = Xml.GetValue(node, "Text");
                    Status status;
                    switch (response)
                    {
                        case 1:
                            status = new Status(Results.Success, Codes.Success, 1);
                            break;
                        case 2:
                            status = new Status(Results.Failure, Codes.SystmOne_Failure, 1);
                            break;
                        case 3:
                            status = new Status(Results.Error, Codes.SystmOne_Error, 1);
                            break;
                        default:
                            status = new Status(Results.Error, Codes.SystmOne_Unknown, 1);
                            status.Details.Add(response.ToString());
                            break;
                    }
                    status.Details.Add(text);
                    return status;
                }
                return new Status(Results.Error, Codes.Error);
            }
            catch (Exception ex)
            {
                return new Status(ex);
            }
        }


        /// <summary>
        /// Walks every name in Codes, converts it back to its value and keeps the first name seen
        /// for each integer. Each later name with a value already taken is counted and described in
        /// errors, so the dictionary key, not the name, is what detects a clash.
        /// </summary>
        public static void ValidateCodes()
        {
            var assigned = new Dictionary<int, string>();
            var errors = new StringBuilder();
            uint duplicates = 0;
            var codeType = typeof(Codes);
            foreach (var name in Enum.GetNames(codeType))
            {
                var code = (Codes) Enum.Parse(codeType, name);
                string existing;
                if (assigned.TryGetValue((int) code, out existing))
                {
                    duplicates++;
                    errors.AppendFormat("Code {0} assigned to both {1} and {2}.{3}", code, name, existing, Environment.NewLine);
                }
                else
                {
                    assigned.Add((int) code, name);
                }
            }
        }

        /// <summary>
        /// Enumeration of all transfer response codes. Each code should be provided with a format string 
        /// in Language.cs that presents the code in a useful way.
        /// Codes are assed numerically from left to right in groups:
        ///     0-99     Statuses
        ///   100-199    Application-level exceptions
        ///   200-299    File handling errors
        ///   300-399    Dialog handling errors
        ///   400-499    User account errors
        /// Clinical system handling:
        ///  1000-1999   Generic clinical system errors
        ///  2000-2999   Emis-specific errors
        ///  3000-3999   SystmOne-specific errors
        ///  4000-4999   Vision-specific errors
        ///  5000-5999   Microtest-specific errors
        ///    
        ///  10000-10999   AES256 errors
        ///  11000-11999   ApiServer errors
        ///  12000-12999   HttpClient errors
        ///  13000-13999   WebService errors
        ///  14000-14999   Ocr errors
        /// </summary>
        public enum Codes
        {
            // Generic Statuses
            Unknown_Code = -1,
            /// <summary>
            /// Success, Partial, Failure and Error carry the same numbers as the Results members of
            /// the same names; Timeout takes 4 implicitly.
            /// </summary>
            Success = 0,
            Partial = 1,
            Failure,
            Error,
            Timeout,

            // Generic Inputs
            ArgumentMissing = 50,
            ArgumentInvalidFormat,

            // Exceptions
            Exception = 100,
            SocketException,
            IOException,

            // Files
            FileNotFound = 200,
            AttachmentNotFound,
            XmlTagMissing,
            XmlNotRecognised,
            AttachmentNotRetrieved,

            // UI
            NoDialog = 300,
            WarningDialog,
            WrongDialog,

            // User
            User_AccountError = 400,

            // Clinical Systems
            ClinicalSystem_Failure_NoSystem = 1001,
            ClinicalSystem_Failure_NoValidApi,
            ClinicalSystem_Failure_NoName,
            ClinicalSystem_Failure_NoKey,
            ClinicalSystem_Failure_NoNotify,
            ClinicalSystem_Failure_InvalidMethod,
            ClinicalSystem_Failure_InvalidParam,

            // Emis specific errors
            Emis_Failure_NoServer = 2001,
            Emis_Failure_NoUCI,
            Emis_Failure_NoVLG,
            Emis_Failure_NoDB,
            Emis_Failure_NoApi,
            /// <summary>
            /// The explicit 2012 restarts numbering: Emis_Error is 2013, and so on up to
            /// Emis_AccessDenied at 2016, which ContainsPermissionsError treats as a permission
            /// failure.
            /// </summary>
            Emis_TechnicalError = 2012,
            Emis_Error,
            Emis_Failure,
            Emis_Unknown,
            Emis_AccessDenied,
            Emis_Failure_GetPatient = 2020,
            Emis_Failure_GetPatientList,
            Emis_Failure_GetUsers,
            Emis_Failure_GetAppointments,
            Emis_Failure_GetAppointmentSessions,
            Emis_Failure_GetSlotsForSessions,
            Emis_Failure_GetAttachment,
            Emis_Failure_FileData,
            Emis_Failure_Connect,
            Emis_Error_UnknownSystem,
            Emis_Error_CannotInitialise,
            Emis_Failure_CannotInflatePatient = 2101,
            Emis_Failure_CannotPopulatePatientList,
            Emis_Partial_PopulatePatientList,
            Emis_Failure_Login = 2201,
            Emis_Failure_Login_Expired,
            Emis_Failure_Login_InvalidId,
            Emis_Failure_Init = 2301,
            Emis_Failure_Init_InvalidSupplierId,
            /// <summary>
            /// Emis_RecordRestricted takes 2402 and is also one of the permission codes.
            /// </summary>
            Emis_PatientNotFound = 2401,
            Emis_RecordRestricted,
            Emis_UserLogonMismatch,

            // SystmOne specific
            SystmOne_Failure_NoUsername = 3001,
            SystmOne_Failure_NoPassword,
            SystmOne_Failure_NoUsers,
            SystmOne_Failure_CannotRetrieveUsers,
            SystmOne_Failure_CannotParseUsers,
            SystmOne_Failure_InvalidLogin,
            SystmOne_Failure_NoConnection,
            SystmOne_Failure_DeviceNotConfigured,
            SystmOne_Failure_MorePatients,
            SystmOne_Failure_NotSinglePatient,
            SystmOne_Failure_CannotCreateDirectory,
            SystmOne_Failure_CannotDeleteFile,
            SystmOne_Error,
            SystmOne_Failure,
            SystmOne_Unknown,
            SystmOne_Failure_NoPatients,
            SystmOne_Error_CannotCloseDialog,
            SystmOne_Failure_RetrieveNhsNoMissing,
            SystmOne_Failure_RetrieveNotFound,
            SystmOne_Failure_Retrieve,
            SystmOne_Error_MissingDocumentUID,
            SystmOne_Failure_RetrievePatient,
            SystmOne_Failure_RetrieveUser,
            SystmOne_Failure_RetrieveAttachment,
            SystmOne_Failure_RetrieveAppointment,
            SystmOne_Failure_PatientPermissionDenied,
            SystmOne_Failure_FileData,

            // Vision specific
            Vision_Failure_InvalidDocumentId = 4001,
            Vision_Failure_PatientNotFound,
            Vision_Error_Connect,
            Vision_Failure_AttachmentFilename,
            Vision_Failure_FilingApi,
            Vision_Failure_Filing,
            Vision_Failure_CurrentUser,

            // Microtest specific
            Microtest_Error_Connect = 5001,
            Microtest_Failure_PatientNotFound,

            // AES256
            AES256_Failure_InputTooSmall = 10001,
            AES256_Failure_InputWrongLength,
            AES256_Error_UnexpectedRequest = 10003,

            // ApiServer
            ApiServer_Error_UnexpectedRequest = 11001,
            ApiServer_Failure_NoApi = 11002,
            ApiServer_Failure_NoData = 11003,

            // HttpClient
            HttpClient_Error_NoConnect = 12001,

            // WebService
            WebService_Error_SoapFault = 13001,
            WebService_Failure = 13002,
            WebService_Failure_ParameterFault = 13100,
            WebService_Failure_LoginFault = 13200,
            WebService_Failure_RequestIdFault = 13300,
            WebService_Failure_NewStateFault = 13301,
            WebService_Failure_UpdateStateFault = 13302,
            WebService_Failure_DownloadStateFault = 13303,
            WebService_Failure_NoDataToDownloadFault = 13304,

            // Ocr
            Ocr_Error_NotInstalled = 14001,
            Ocr_Error_DidNotStart = 14002,
            Ocr_Error_TimedOut = 14003,
            Ocr_Error_NoOutput = 14004,
            Ocr_Error_ReturnedError = 14005,
            Ocr_Error_InvalidFormat = 14006,

            //talvevo
            Talvevo_Error_Verify = 15001,
        }

        /// <summary>
        /// Enumeration of result categories. Results are used to propagate errors in a consistent way.
        /// </summary>
        public enum Results
        {
            /// <summary>
            /// Stored by name in status XML; FromXml rejects a status whose Result is not one of
            /// these four names or their numbers.
            /// </summary>
            Success = 0,
            Partial = 1,
            Failure,
            Error
        }
    }
}
