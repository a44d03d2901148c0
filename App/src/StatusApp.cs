/*
 * Extends Status with the application's own numbered failure codes and keeps the stack trace of
 * the exception that caused the status.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;

namespace App
{
  public class StatusApp : Status
  {

    /// <summary>
    /// The numbers are explicit and every constructor casts them to Status.Codes, so the base class
    /// stores them as its own code type; changing a number changes the stored code.
    /// </summary>
    public enum Codes
    {
      Redactor_Failure_UnableToDownload= 15001,
      Xslt_Failure_UnableToLoadFromFile= 15101,
      Xslt_Failure_UnableToDownload = 15102,
      Eula_Failure_UnableToDownload = 15201,
      Definition_Failure_UnableToDownload = 15301,
      DefinitionList_Failure_UnableToDownload = 15302,
      Settings_Failure_TripEncStringEmpty = 16001,
      Settings_Failure_TripEncStringWrong = 16002,
      Pdf_Failure_GenerationFailed = 17001,
      Pdf_Partial_UnableToSave = 17003,
      Attachment_Error_UnableToConvertFile = 18001,
      Attachment_Error_UnableToView = 18002,
      Patient_Failure_Inflation = 19000,
      Patient_Failure_Attachment = 19001,
      Encryption_KeyInvalidBase64 = 20001,
      Encryption_KeyInvalid = 20002,
      Encryption_UnknownFormatVersion = 20003,
      Couldnt_Download_Lists = 25001,
      Encryption_Key_Missing = 25002,
      Encryption_Key_Invalid = 25003,
      CompletedRequestTooLarge = 25004,
      Unable_To_Convert_File = 25005,
      Unable_To_Display_File = 25006,
      Errors_Downloading_Patient = 25007,
      Attachment_Not_Exist = 25008,
      GPR_Server_Problem = 25009,
      GPR_Server_Fault = 25010,
      Practice_ID_Incorrect = 25011,
      Report_Two_People = 25012,
      Report_Not_Uploaded = 25013,
      Clinical_System_Locked = 25014,
      Incorrect_Login_Credentials = 25015,
      Unable_Open_Patient_Record = 25016,
      Unable_Inflate_Legacy_Map = 25017,
      Accept_Send_Timeout = 25018,
      Unable_To_Convert_File_XXX = 25019,
      EMIS_Not_Activated = 25020,
      EMIS_EMAS_Not_Enabled = 25021,
      Inbox_Not_Permitted = 25022,
      Patient_Not_Permitted = 25023,
      HTMLDlg_Null_Ref_Crash = 25024,
      IGpr_Permission_Not_Set = 25025,
      Docman_Import_File_Delete = 25026,
      API_Access_Disallowed_SystmOne = 25027,
      Html_Too_Large_To_Create_Pdf = 25028,
      Cant_Save_Already_Prepared = 25029,

      Permission_Failure_User_changed = 25100,
      Permission_Failure_User_changed_Nice_PCS = 25101,
      Permission_Failure_User_changed_Nice_Other = 25102,
      SystmOne_Practice_Changed = 25103,

      Not_Set_Unused = 99999,
    }

    /// <summary>
    /// Empty for statuses built without an exception; otherwise copied from the exception, and it
    /// is null for an exception that was never thrown.
    /// </summary>
    public string StackTrace = "";

    /// <summary>
    /// Forwards the frame skip count to the base unchanged; protected, so only derived types can
    /// supply it.
    /// </summary>
    protected StatusApp(Status.Results aResult, Codes aCode, int aFrameSkip) : base(aResult, (Status.Codes)aCode, aFrameSkip) { }

    public StatusApp(Status.Results aResult, Codes aCode) : base(aResult, (Status.Codes)aCode) { }

    /// <summary>
    /// Records the exception together with an app code and keeps its stack trace.
    /// </summary>
    public StatusApp(Exception aEx, Codes aCode) : base(aEx, (Status.Codes)aCode)
    {
      StackTrace = aEx.StackTrace;
    }

    /// <summary>
    /// Uses the base constructor that takes only the exception, so no app code is passed.
    /// </summary>
    public StatusApp(Exception aEx) : base(aEx)
    {
      StackTrace = aEx.StackTrace;
    }


  }

}
