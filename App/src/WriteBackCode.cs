/*
 * Builds and sends a clinical record writeback for one patient: a coded entry and, optionally, an
 * attached file. A caller creates a WritebackCode with a code and term. It can then pass
 * attachment bytes to PopulateAttachmentData, which also picks a file name, before calling
 * WritebackToClinicalSystem. That method stages any attachment in a per-call temp folder and
 * chooses an XML builder from the configured clinical system type. RemoteEmis skips the builders
 * and sends fields instead. The request goes through an async clinical system object, either with
 * callbacks or as a blocking call, and the SystmOne type gets one flagged retry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Windows;

using ExtractCore;
using ExtractCore.Clinical;
using ExtractCore.Patient;
using ExtractCore.Utility;

using Atalasoft.Imaging.Codec;

namespace App
{
    /// <summary>
    /// This class encapsulates the the required data for a clinical writeback
    /// when a report is saved.
    /// </summary>
    public class WritebackCode
    {
        // Will eventually allow us to support other clinical systems
        public static bool UseSNOMED
        {
            // Only the Vision type yields false, so every other system type, present or added
            // later, counts as SNOMED.
            get
            {
                return !(Config.ClinicalSystem() == Config.ClinicalSystemType.Vision);
            }
        }

        /// <summary>
        /// Returns the available Read writeback codes
        /// </summary>
        /// <returns></returns>
        public static WritebackCode[] AllReadWritebackCodes()
        {
            // Each call builds a new list holding one Read entry. The trailing dot belongs to the
            // code: the EMIS builders trim it for TermID, so "9EX1." becomes "9EX1". The Vision
            // builder appends two zeros, giving "9EX1.00".
            List<WritebackCode> lCodes = new List<WritebackCode>();
            lCodes.Add(new WritebackCode("9EX1.", "Medical report sent"));
            return lCodes.ToArray();
        }

        /// <summary>
        /// Returns the available SNOMED writeback codes
        /// </summary>
        /// <returns></returns>
        public static WritebackCode[] AllSnomedCodes()
        {
            // Mirrors the Read list with the same term text. Each call returns newly built
            // objects, so a caller can set FreeText or attachment fields on them without affecting
            // later calls.
            List<WritebackCode> lCodes = new List<WritebackCode>();
            lCodes.Add(new WritebackCode("285033014", "Medical report sent"));
            return lCodes.ToArray();
        }

        /// <summary>
        /// Returns an entry with empty code and term. Every XML builder here skips the main coded
        /// entry when the code is empty, so writing this back emits only the attachment parts, and
        /// only if AttachmentData is set.
        /// </summary>
        public static WritebackCode FileConsentCode()
        {
            var snomedCodes = new List<WritebackCode>();
            return new WritebackCode("", "");
        }

        /// <summary>
        /// Starts empty. WritebackToClinicalSystem replaces an empty value with a default text
        /// unless useDefaultFreetext is false.
        /// </summary>
        public String FreeText = String.Empty;
        /// <summary>
        /// Code is inserted into the XML unchanged, while Term is passed through
        /// SecurityElement.Escape wherever it is written. ToString shows both.
        /// </summary>
        public String Code;
        public String Term;

        /// <summary>
        /// Attachment code used in three places: by the SystmOne builder under the CTV3 scheme, by
        /// the Vision builder with "00" appended ("9EW..00"), and by the EMIS builders when
        /// useSnomed is false.
        /// </summary>
        public String AttachmentCodeRead2 = "9EW..";
        /// <summary>
        /// Used instead of the Read attachment code by the EMIS builders when useSnomed is true.
        /// Every call from this class passes true.
        /// </summary>
        public String AttachmentCodeSnomed = "285031011";
        /// <summary>
        /// Display term for the attachment's coded event in both EMIS builders, escaped on output.
        /// </summary>
        public String AttachmentCodeTerm = "Insurance form received";
        /// <summary>
        /// Null or empty here makes WritebackToClinicalSystem use its default consent-form text.
        /// </summary>
        public String AttachmentFreeText;
        /// <summary>
        /// Set by PopulateAttachmentData. The staging step uses only its file-name part, while the
        /// EMIS builders receive the value as it is.
        /// </summary>
        public String AttachmentFilename;
        /// <summary>
        /// Null means no attachment. The staging, cleanup and builder branches test only for
        /// non-null. The EMIS IM1 temp-folder check also treats a zero-length array as no
        /// attachment.
        /// </summary>
        public Byte[] AttachmentData;

        /// <summary>
        /// Attachment fields keep their initial values and FreeText stays empty until a caller sets
        /// them.
        /// </summary>
        public WritebackCode(string aCode, string aTerm)
        {
            Code = aCode;
            Term = aTerm;
        }

        public override string ToString()
        {
            // For example, code "9EX1." with term "Medical report sent" gives "Medical report sent
            // (9EX1.)".
            return Term + " (" + Code + ")";
        }

        /// <summary>
        /// Stores the bytes first and then derives a file name whose extension matches the detected
        /// format. If detection throws, AttachmentData is already replaced but AttachmentFilename
        /// keeps its previous value.
        /// </summary>
        public void PopulateAttachmentData(Byte[] aAttachmentData)
        {
            AttachmentData = aAttachmentData;

            string lSuffix = "";

            // The decoder is found by reading through a MemoryStream over the same array. The
            // stream is used only for this lookup and is not stored.
            var lDecoder = RegisteredDecoders.GetDecoder(new MemoryStream(aAttachmentData));

            // Use text compare rather than typeof as we could not extract the dll that includes the specific
            // decoders
            string decoder = lDecoder.ToString();
            // Only the end of the decoder's type name is compared, so the namespace does not
            // matter. The first matching suffix wins, and any format not listed falls through to
            // ".unk".
            if (decoder.EndsWith("PdfDecoder"))
            {
                lSuffix = ".pdf";
            }
            else if (decoder.EndsWith("PngDecoder"))
            {
                lSuffix = ".png";
            }
            else if (decoder.EndsWith("TiffDecoder"))
            {
                lSuffix = ".tif";
            }
            else if (decoder.EndsWith("JpegDecoder"))
            {
                lSuffix = ".jpg";
            }
            else if (decoder.EndsWith("BmpDecoder"))
            {
                lSuffix = ".bmp";
            }
            else if (decoder.EndsWith("OfficeDecoder"))
            {
                // Anything the office decoder handles is named .docx, whatever its exact document
                // kind.
                lSuffix = ".docx";
            }
            else if (decoder.EndsWith("TgaDecoder"))
            {
                lSuffix = ".tga";
            }
            else
            {
                lSuffix = ".unk";
            }

            // A new hyphenated GUID ("D" format, 36 characters) makes each name unique, e.g.
            // "consent_" + GUID + ".pdf". Calling this again replaces both the stored bytes and
            // the name.
            AttachmentFilename = "consent_" + Guid.NewGuid().ToString("D") + lSuffix;
        }

        /// <summary>
        /// Writes the code, free text and any attachment to the configured clinical system. With a
        /// success callback it dispatches the request and returns a success Status at once; the
        /// real outcome arrives through the callback. Without one it blocks and returns the outcome
        /// as a Status. secondAttempt marks the single SystmOne retry and is also passed to that
        /// builder as leavePatientOpen. useDefaultFreetext decides whether an empty FreeText is
        /// replaced.
        /// </summary>
        public Status WritebackToClinicalSystem(Patient aPatient, Action<bool> success = null, bool secondAttempt = false, bool useDefaultFreetext = true)
        {
            // Each call, retries included, creates its own clinical system object through
            // TripThread.
            ClinicalSystemAsync lClinicalSystem = TripThread.CreateAsyncClinicalSystem(false);

            String lDataXml = "";

            String lTmpDir = Config.WritebackTmpDir;

            String lAttachmentFilename;
            String lAttachmentData = "";

            // An empty or null AttachmentFreeText always gets the default text. useDefaultFreetext
            // has no effect on it.
            String attachmentFreeText = String.IsNullOrEmpty(AttachmentFreeText) ? "iGPR Consent Form" : AttachmentFreeText;
            // When useDefaultFreetext is false and FreeText is empty, this stays empty. The SystmOne
            // retries call without that argument, so they use the default again.
            String freeText = String.IsNullOrEmpty(FreeText) && useDefaultFreetext ? "iGPR Report" : FreeText;
            

            // A new GUID per call gives every writeback, including a retry, its own staging
            // folder. A retry writes its own copy of the file again.
            Guid guid = Guid.NewGuid();
            // The configured root is joined to the GUID by plain concatenation, so it must already
            // end with a separator. For example, a root ending in "\Tmp\" gives "...\Tmp\<guid>\".
            String writebackTmpDir = lTmpDir + guid.ToString() + "\\";
           
            // Stays empty when there is no attachment. That empty string is what the Vision and
            // SystmOne builders then receive as the path, and they write a path only when
            // AttachmentData is set.
            lAttachmentFilename = "";
            if (AttachmentData != null)
            {
                // Only the file-name part of AttachmentFilename is kept, so the copy always lands
                // inside the staging folder. This assumes the name was set, normally by
                // PopulateAttachmentData.
                lAttachmentFilename = writebackTmpDir + Path.GetFileName(AttachmentFilename);
                try
                {
                    // A failure creating the folder or writing the file stops the writeback before
                    // anything is sent. The exception is returned inside a Status rather than
                    // thrown.
                    Directory.CreateDirectory(writebackTmpDir);
                    File.WriteAllBytes(lAttachmentFilename, AttachmentData);
                }
                catch (Exception e)
                {
                    return new Status(e);
                }
            }

            // Read once so that the switch and the retry checks inside the callbacks test the same
            // value.
            Config.ClinicalSystemType clinical = Config.ClinicalSystem();
            bool emisIM1 = false;

            // RemoteEmis and any other unlisted type have no case here, so lDataXml stays empty
            // for them.
            switch (clinical)
            {
                // Web and PCS share the EMIS path. The IM1 check inside decides between the
                // embedded-attachment format and the classic one.
                case Config.ClinicalSystemType.Web:
                case Config.ClinicalSystemType.PCS:
                    try
                    {
                        // If we are using EMIS IM1 then there is no need to log the current user out,
                        // unlike when using EMIS web. This avoids a redundant exception in the EmisHelper class.
                        if (TripThread.OrgDetails.UsingEmisIM1())
                        {
                            // The IM1 builder gets the current user's username where the classic
                            // builder gets a user Id. It also gets the bare attachment name,
                            // because the file bytes go inside the XML.
                            string username = TripThread.OrgDetails.CurrentUser.Username;

                            lDataXml = GetEmisIM1FileDataXml(aPatient.Id, username, Code, Term, freeText, attachmentFreeText, AttachmentFilename);

                            emisIM1 = true;
                            // This break leaves the switch from inside the try, so
                            // GetCurrentUserSync is never called for IM1.
                            break;
                        }

                        // Blocking call to the clinical system. An ExtractException here or in the
                        // builder ends the writeback with an error Status.
                        User lUser = lClinicalSystem.GetCurrentUserSync();
                        // Always passes true for SNOMED and the bare attachment name, not the
                        // staged path.
                        lDataXml = GetEmisFileDataXml(aPatient.Id, lUser.Id, Code, Term, freeText, attachmentFreeText, AttachmentFilename, true);
                    }
                    catch (ExtractException e)
                    {
                        return new Status(e);
                    }
                    break;
                case Config.ClinicalSystemType.Vision:
                    // Vision and SystmOne receive the full staged path so their XML can point at
                    // the file on disk.
                    lDataXml = GetVisionFileDataXml(aPatient.Id, Code, freeText, attachmentFreeText, lAttachmentFilename);
                    break;
                case Config.ClinicalSystemType.SystmOne:
                    // The NHS number's Value is passed straight through; when it is empty, the
                    // builder uses the patient Id as a pseudo number. secondAttempt becomes
                    // leavePatientOpen, so only the retry asks to leave the record open.
                    lDataXml = GetSystmOneFileDataXml(aPatient.NHSNumber.Value, aPatient.Id, Code, freeText, attachmentFreeText, lAttachmentFilename, secondAttempt);
                    break;
            }

            //we dont need to move anything as iGPR has nay file already in the correct place.
            if (emisIM1)
            {
                // some checks to test is anything has been written is neeed as it doesn't have to be (maaybe all codes are blank?)
                if (AttachmentData == null || AttachmentData.Length == 0)
                {
                    // calling winback with this means nothing isnt zipped or copied, but still cleans up temp folders
                    writebackTmpDir = string.Empty;
                }
            }

            // Remote EMIS files the coded entry and attachment through the practice service
            // (WritebackDetails) rather than a record XML.
            bool remoteEmis = clinical == Config.ClinicalSystemType.RemoteEmis;
            // Defaults to the XML-based call. The delegate takes patient id, XML, staging folder,
            // done callback and failure callback, in that order.
            Action<string, string, string, Action<bool>, Action<Exception>> lWriteback = lClinicalSystem.Writeback;
            // For RemoteEmis the lambda ignores the XML and folder it is given. It sends code,
            // term, both texts and the raw bytes instead, through the same two callbacks.
            if (remoteEmis)
                lWriteback = (id, xml, dir, done, failed) => lClinicalSystem.WritebackDetails(id, Code, Term, freeText, attachmentFreeText, AttachmentData, done, failed);

            // Write data back
            try
            {
                // Async
                if (success != null)
                {
                    // Async path: this returns once the request is dispatched. Cleanup and the
                    // caller's callback run later, inside the delegates below.
                    lWriteback(aPatient.Id, lDataXml,
                        writebackTmpDir,
                        delegate (bool a)
                        {
                            // Cleanup runs only when a file was staged. With no attachment, no
                            // staging folder was created.
                            if (AttachmentData != null)
                            {
                                // Delete the tmp files
                                try
                                {
                                    Directory.Delete(writebackTmpDir, true);
                                    // Removes the call's staging folder, then the whole configured
                                    // temp root with everything under it. Errors from either
                                    // delete are swallowed so they cannot change the reported
                                    // result.
                                    Directory.Delete(Config.WritebackTmpDir, true);
                                }
                                catch (System.Exception)
                                {
                                }
                            }

                            // Forwards whatever boolean the clinical system reported.
                            success(a);
                        }
                        ,
                        delegate (Exception e)
                        {
                            // As System One writebacks seem to work from the next time clicked, try again if this is the first attempt.
                            // Unlikely to work any better when tried again but for now should solve the problem.
                            if (clinical == Config.ClinicalSystemType.SystmOne && !secondAttempt)
                            {
                                // Try again
                                WritebackToClinicalSystem(aPatient, success, true);
                            }
                            else
                            {
                                // Reached on the retry's failure or for any system type other than
                                // SystmOne. It cleans up as the success path does and reports
                                // false.
                                if (AttachmentData != null)
                                {
                                    // Delete the tmp files
                                    try
                                    {
                                        Directory.Delete(writebackTmpDir, true);
                                        Directory.Delete(Config.WritebackTmpDir, true);
                                    }
                                    catch (System.Exception)
                                    {
                                    }
                                }

                                success(false);
                            }
                        }
                    );
                }
                else
                {
                    // Sync
                    if (remoteEmis ? lClinicalSystem.WritebackDetailsSync(aPatient.Id, Code, Term, freeText, attachmentFreeText, AttachmentData) : lClinicalSystem.WritebackSync(aPatient.Id, lDataXml, writebackTmpDir))
                    {
                        // Reached when the chosen blocking call returned true. RemoteEmis used the
                        // fields and bytes; the others used the XML and staging folder.
                        return Status.SuccessStatus();
                    }
                    else
                    {
                        // As System One writebacks seem to work from the next time clicked, try again
                        // if this is the first attempt. Unlikely to work any better when tried again
                        // but for now should solve the problem.
                        if (clinical == Config.ClinicalSystemType.SystmOne && !secondAttempt)
                        {
                            // Try again
                            return WritebackToClinicalSystem(aPatient, success, true);
                        }
                        // A false result on the retry, or on any type other than SystmOne, becomes
                        // an error Status with a detail message.
                        return new Status(Status.Results.Error, Status.Codes.Error).AddDetail("Writeback to the clinical system failed");
                    }
                }

                // On the async path this only means the request was dispatched; the callback
                // carries the actual result.
                return Status.SuccessStatus();
            }
            catch (ExtractException e)
            {
                // Attempt a resend for SystmOne
                if (clinical == Config.ClinicalSystemType.SystmOne && !secondAttempt)
                {
                    // Try again
                    return WritebackToClinicalSystem(aPatient, success, true);
                }
                else
                {
                    // The retry itself, and every type other than SystmOne, ends here with the
                    // exception wrapped in a Status. Exception types other than ExtractException
                    // are not caught and reach the caller.
                    return new Status(e);
                }
            }
        }

        /// <summary>
        /// Returns an XML fragment with no declaration or root element. It holds an Identity block,
        /// an optional LeaveRecordOpen marker, and one Event with up to two coded entries plus an
        /// attachment. The main code is tagged Snomed, and the attachment uses the Read code field
        /// under the CTV3 scheme.
        /// </summary>
        private String GetSystmOneFileDataXml(String aPatientNhsNumber, String aPatientPSNumber, String aCode, String aFreeText, String aAttachmentFreeText, String aAttachmentPath, bool leavePatientOpen = false)
        {
            StringBuilder lXmlBuilder = new StringBuilder();

            lXmlBuilder.AppendLine("		<Identity>");
            // An empty NHS number switches to the pseudo number. Either value has its prefix
            // removed with Replace, e.g. "NHS123" becomes "123". Replace removes every occurrence
            // of the text, not just a leading one.
            if (String.IsNullOrEmpty(aPatientNhsNumber))
            {
                lXmlBuilder.AppendLine("			<PseudoNumber>" + aPatientPSNumber.Replace("PSN", "") + "</PseudoNumber>");
            }
            else
            {
                lXmlBuilder.AppendLine("			<NhsNumber>" + aPatientNhsNumber.Replace("NHS", "") + "</NhsNumber>");
            }
            lXmlBuilder.AppendLine("		</Identity>");

            if (leavePatientOpen)
            {
                // Written only on the retry, because the caller passes secondAttempt as this flag.
                lXmlBuilder.AppendLine("<LeaveRecordOpen></LeaveRecordOpen>");
            }

            // Event code
            lXmlBuilder.AppendLine("		<Clinical>");
            lXmlBuilder.AppendLine("			<Event>");
            // With an empty code and no attachment, the Event element is written with nothing
            // inside it.
            if (!String.IsNullOrEmpty(aCode))
            {
                lXmlBuilder.AppendLine("				<ClinicalCode>");
                lXmlBuilder.AppendLine("					<Code Scheme=\"Snomed\" Code=\"" + aCode + "\"></Code>");
                lXmlBuilder.AppendLine("					<FreeText>" + SecurityElement.Escape(aFreeText) + "</FreeText>");
                lXmlBuilder.AppendLine("				</ClinicalCode>");
            }

            // Keyed on AttachmentData, not on the path argument, so the attachment entry appears
            // whenever data is set.
            if (AttachmentData != null)
            {
                lXmlBuilder.AppendLine("				<ClinicalCode>");
                lXmlBuilder.AppendLine("					<Code Scheme=\"CTV3\" Code=\"" + AttachmentCodeRead2 + "\"></Code>");
                lXmlBuilder.AppendLine("					<FreeText>" + SecurityElement.Escape(aAttachmentFreeText) + "</FreeText>");
                lXmlBuilder.AppendLine("				</ClinicalCode>");
                lXmlBuilder.AppendLine("				<Attachment>");
                // Carries the staged file path exactly as WritebackToClinicalSystem built it.
                lXmlBuilder.AppendLine("					<DocumentPath>" + aAttachmentPath + "</DocumentPath>");
                lXmlBuilder.AppendLine("					<Comments>" + SecurityElement.Escape(aAttachmentFreeText) + "</Comments>");
                lXmlBuilder.AppendLine("				</Attachment>");
            }

            lXmlBuilder.AppendLine("			</Event>");
            lXmlBuilder.AppendLine("		</Clinical>");

            return lXmlBuilder.ToString();
        }

        /// <summary>
        /// Builds a complete filer document. It contains a consultation stamped with the current
        /// local date (two-digit day/month, four-digit year) and 24-hour time, validation switched
        /// on, and the patient Id, followed by the data and attachment sections.
        /// </summary>
        private String GetVisionFileDataXml(String aPatientId, String aCode, String aFreeText, String aAttachmentFreeText, String aAttachmentPath)
        {
            var date = DateTime.Now.ToString("dd/MM/yyyy");
            var time = DateTime.Now.ToString("HH:mm");

            StringBuilder lXmlBuilder = new StringBuilder();
            lXmlBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> ");
            lXmlBuilder.AppendLine("<vision_filer xmlns:xsi=\"http://www.w3.org/2000/10/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"VisionFiler.xsd\">");
            lXmlBuilder.AppendLine("    <consultation>");
            lXmlBuilder.AppendLine("        <type>COT022</type>");
            lXmlBuilder.AppendLine("        <date>" + date + "</date>");
            lXmlBuilder.AppendLine("        <start_time>" + time + "</start_time>");
            lXmlBuilder.AppendLine("    </consultation>");
            lXmlBuilder.AppendLine("    <options>");
            lXmlBuilder.AppendLine("        <validation>1</validation>");
            lXmlBuilder.AppendLine("    </options>");
            lXmlBuilder.AppendLine("    <patient>");
            lXmlBuilder.AppendLine("        <patient_id>" + aPatientId + "</patient_id>");
            lXmlBuilder.AppendLine("    </patient>");

            // The main code is written only when there is no attachment. An attachment writeback
            // therefore carries just the attachment's own code, never both.
            if (!String.IsNullOrEmpty(aCode) && AttachmentData == null)
            {
                lXmlBuilder.AppendLine("    <data>");
                lXmlBuilder.AppendLine("        <entity>GENERAL</entity> ");
                lXmlBuilder.AppendLine("        <attribute>");
                lXmlBuilder.AppendLine("            <name>READ_CODE</name> ");
                // Two zeros are appended to the code, e.g. "9EX1." is written as "9EX1.00".
                lXmlBuilder.AppendLine("            <value>" + aCode + "00</value> ");
                lXmlBuilder.AppendLine("        </attribute>");
                lXmlBuilder.AppendLine("        <attribute>");
                lXmlBuilder.AppendLine("            <name>TEXT</name> ");
                lXmlBuilder.AppendLine("            <value>" + SecurityElement.Escape(aFreeText) + "</value> ");
                lXmlBuilder.AppendLine("        </attribute>");
                lXmlBuilder.AppendLine("    </data>");
            }


            if (AttachmentData != null)
            {
                lXmlBuilder.AppendLine("    <data>");
                lXmlBuilder.AppendLine("        <entity>GENERAL</entity> ");
                lXmlBuilder.AppendLine("        <attribute>");
                lXmlBuilder.AppendLine("            <name>READ_CODE</name> ");
                // The same suffix applies to the attachment code, so "9EW.." becomes "9EW..00".
                lXmlBuilder.AppendLine("            <value>" + AttachmentCodeRead2 + "00</value> ");
                lXmlBuilder.AppendLine("        </attribute>");
                lXmlBuilder.AppendLine("        <attribute>");
                lXmlBuilder.AppendLine("            <name>TEXT</name> ");
                lXmlBuilder.AppendLine("            <value>" + SecurityElement.Escape(aAttachmentFreeText) + "</value> ");
                lXmlBuilder.AppendLine("        </attribute>");
                lXmlBuilder.AppendLine("    </data>");
                lXmlBuilder.AppendLine("    <attachment>");
                lXmlBuilder.AppendLine("        <type>MMT011</type> ");
                lXmlBuilder.AppendLine("        <text>" + SecurityElement.Escape(aAttachmentFreeText) + "</text> ");
                // Points at the copy staged on disk under the per-call GUID folder.
                lXmlBuilder.AppendLine("        <file>" + aAttachmentPath + "</file>");
                lXmlBuilder.AppendLine("    </attachment>");
            }

            lXmlBuilder.AppendLine("</vision_filer>");

            return lXmlBuilder.ToString();
        }

        /// <summary>
        /// Builds a full medical record XML in the namespace shown. It holds one consultation with
        /// an optional code element and optional attachment elements. A people list and a location
        /// type list resolve RefID 1 to the given user GUID and a fixed location type.
        /// </summary>
        private String GetEmisFileDataXml(String aPatientId, String aUserGuid, String aCode, String aTerm, String aFreeText, String aAttachmentFreeText, String aAttachmentFilename, bool useSnomed = false)
        {
            // Four new brace-wrapped GUIDs ("B" format) identify the consultation, the code event,
            // the attachment event and the attachment element. They are regenerated on every call,
            // so a retry never reuses them.
            String lConsultationId = Guid.NewGuid().ToString("B");
            String lCodeElementId = Guid.NewGuid().ToString("B");
            String lAttachmentId = Guid.NewGuid().ToString("B");
            String lAttachmentElementId = Guid.NewGuid().ToString("B");

            // The consultation takes date and time together in one value, while each element takes
            // them as separate fields. All three strings use local time.
            String lDateNow = DateTime.Now.ToString("dd/MM/yyyy");
            String lTimeNow = DateTime.Now.ToString("HH:mm:ss");
            String lDateTimeNow = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

            String lLocationType = "{C5DF1D6A-12BC-4732-97F3-AD8BD4EAC2C7}";
            String lLocationTypeDescription = "iGPR";
            // READ2 unless useSnomed is set. This one scheme string is used for every Code and
            // TermID in the record.
            String lScheme = "READ2";

            if (useSnomed)
            {
                lScheme = "SNOMED";
            }

            StringBuilder lXmlBuilder = new StringBuilder();
            lXmlBuilder.AppendLine("<?xml version=\"1.0\"?>");
            lXmlBuilder.AppendLine("<MedicalRecord xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\" PatientID=\"" + aPatientId + "\">");
            lXmlBuilder.AppendLine("<ConsultationList>");
            lXmlBuilder.AppendLine("	<Consultation>");
            lXmlBuilder.AppendLine("		<GUID>" + lConsultationId + "</GUID>");
            lXmlBuilder.AppendLine("		<AssignedDate>" + lDateTimeNow + "</AssignedDate>");
            lXmlBuilder.AppendLine("		<DatePart>4</DatePart>");
            lXmlBuilder.AppendLine("		<UserID>");
            lXmlBuilder.AppendLine("			<RefID>1</RefID>");
            lXmlBuilder.AppendLine("		</UserID>");
            lXmlBuilder.AppendLine("		<LocationTypeID>");
            lXmlBuilder.AppendLine("			<RefID>1</RefID>");
            lXmlBuilder.AppendLine("		</LocationTypeID>");
            lXmlBuilder.AppendLine("		<OriginalAuthor>");
            lXmlBuilder.AppendLine("			<User>");
            lXmlBuilder.AppendLine("				<RefID>1</RefID>");
            lXmlBuilder.AppendLine("			</User>");
            lXmlBuilder.AppendLine("			<SystemDate>" + lDateNow + "</SystemDate>");
            lXmlBuilder.AppendLine("		</OriginalAuthor>");
            lXmlBuilder.AppendLine("		<ElementList>");

            // Main code
            if (!String.IsNullOrEmpty(aCode))
            {
                // Element with RefID and DisplayOrder 1. It is left out entirely when the code is
                // empty, leaving only the attachment elements.
                lXmlBuilder.AppendLine("			<ConsultationElement>");
                lXmlBuilder.AppendLine("				<RefID>1</RefID>");
                lXmlBuilder.AppendLine("				<DisplayOrder>1</DisplayOrder>");
                lXmlBuilder.AppendLine("				<ProblemSection>1</ProblemSection>");
                lXmlBuilder.AppendLine("				<Header>");
                lXmlBuilder.AppendLine("					<Value>2</Value>");
                lXmlBuilder.AppendLine("					<Term>History</Term>");
                lXmlBuilder.AppendLine("				</Header>");
                lXmlBuilder.AppendLine("				<Event>");
                lXmlBuilder.AppendLine("					<RefID>1</RefID>");
                lXmlBuilder.AppendLine("					<GUID>" + lCodeElementId + "</GUID>");
                lXmlBuilder.AppendLine("					<AssignedDate>" + lDateNow + "</AssignedDate>");
                lXmlBuilder.AppendLine("		            <AssignedTime>" + lTimeNow + "</AssignedTime>");
                lXmlBuilder.AppendLine("					<AuthorID>");
                lXmlBuilder.AppendLine("						<RefID>1</RefID>");
                lXmlBuilder.AppendLine("					</AuthorID>");
                lXmlBuilder.AppendLine("		            <OriginalAuthor>");
                lXmlBuilder.AppendLine("			            <User>");
                lXmlBuilder.AppendLine("				            <RefID>1</RefID>");
                lXmlBuilder.AppendLine("			            </User>");
                lXmlBuilder.AppendLine("			            <SystemDate>" + lDateNow + "</SystemDate>");
                lXmlBuilder.AppendLine("		            </OriginalAuthor>");
                // Term and free text are escaped, while the code value below is inserted
                // unchanged.
                lXmlBuilder.AppendLine("					<DisplayTerm>" + SecurityElement.Escape(aTerm) + "</DisplayTerm>");
                lXmlBuilder.AppendLine("					<DescriptiveText>" + SecurityElement.Escape(aFreeText) + "</DescriptiveText>");
                lXmlBuilder.AppendLine("					<Code>");
                lXmlBuilder.AppendLine("						<Value>" + aCode + "</Value>");
                lXmlBuilder.AppendLine("						<Scheme>" + lScheme + "</Scheme>");
                lXmlBuilder.AppendLine("					</Code>");
                lXmlBuilder.AppendLine("					<TermID>");
                // TermID drops trailing dots, e.g. "9EX1." becomes "9EX1"; a SNOMED value such as
                // "285033014" is unchanged.
                lXmlBuilder.AppendLine("						<Value>" + aCode.TrimEnd(new Char[] { '.' }) + "</Value>");
                lXmlBuilder.AppendLine("						<Scheme>" + lScheme + "</Scheme>");
                lXmlBuilder.AppendLine("						<Term>c</Term>");
                lXmlBuilder.AppendLine("					</TermID>");
                lXmlBuilder.AppendLine("				</Event>");
                lXmlBuilder.AppendLine("			</ConsultationElement>");
            }

            // Consent form attachment
            if (AttachmentData != null)
            {
                // The attachment parts use RefIDs 2 and 3, so they stay distinct from the code
                // element whether or not it was written.
                lXmlBuilder.AppendLine("			<ConsultationElement>");
                lXmlBuilder.AppendLine("				<RefID>2</RefID>");
                lXmlBuilder.AppendLine("				<DisplayOrder>2</DisplayOrder>");
                lXmlBuilder.AppendLine("				<ProblemSection>2</ProblemSection>");
                lXmlBuilder.AppendLine("				<Header>");
                lXmlBuilder.AppendLine("					<Value>2</Value>");
                lXmlBuilder.AppendLine("					<Term>History</Term>");
                lXmlBuilder.AppendLine("				</Header>");
                lXmlBuilder.AppendLine("				<Event>");
                lXmlBuilder.AppendLine("					<RefID>2</RefID>");
                lXmlBuilder.AppendLine("					<GUID>" + lAttachmentId + "</GUID>");
                lXmlBuilder.AppendLine("					<AssignedDate>" + lDateNow + "</AssignedDate>");
                lXmlBuilder.AppendLine("		            <AssignedTime>" + lTimeNow + "</AssignedTime>");
                lXmlBuilder.AppendLine("					<AuthorID>");
                lXmlBuilder.AppendLine("						<RefID>1</RefID>");
                lXmlBuilder.AppendLine("					</AuthorID>");
                lXmlBuilder.AppendLine("		            <OriginalAuthor>");
                lXmlBuilder.AppendLine("			            <User>");
                lXmlBuilder.AppendLine("				            <RefID>1</RefID>");
                lXmlBuilder.AppendLine("			            </User>");
                lXmlBuilder.AppendLine("			            <SystemDate>" + lDateNow + "</SystemDate>");
                lXmlBuilder.AppendLine("		            </OriginalAuthor>");
                lXmlBuilder.AppendLine("					<DisplayTerm>" + SecurityElement.Escape(AttachmentCodeTerm) + "</DisplayTerm>");
                lXmlBuilder.AppendLine("					<DescriptiveText>" + SecurityElement.Escape(aAttachmentFreeText) + "</DescriptiveText>");
                lXmlBuilder.AppendLine("					<Code>");
                // The attachment code follows useSnomed in the same way as lScheme, so code and
                // scheme always agree.
                if (useSnomed)
                {
                    lXmlBuilder.AppendLine("						<Value>" + AttachmentCodeSnomed + "</Value>");
                }
                else
                {
                    lXmlBuilder.AppendLine("						<Value>" + AttachmentCodeRead2 + "</Value>");
                } 
                lXmlBuilder.AppendLine("						<Scheme>" + lScheme + "</Scheme>");
                lXmlBuilder.AppendLine("					</Code>");
                lXmlBuilder.AppendLine("					<TermID>");
                if (useSnomed)
                {
                    // Unlike the main code's TermID, this repeats the attachment code without
                    // trimming, so "9EW.." stays "9EW..".
                    lXmlBuilder.AppendLine("							<Value>" + AttachmentCodeSnomed + "</Value>");
                }
                else
                {
                    lXmlBuilder.AppendLine("							<Value>" + AttachmentCodeRead2 + "</Value>");
                }
                lXmlBuilder.AppendLine("						<Scheme>" + lScheme + "</Scheme>");
                lXmlBuilder.AppendLine("						<Term>c</Term>");
                lXmlBuilder.AppendLine("					</TermID>");
                lXmlBuilder.AppendLine("				</Event>");
                lXmlBuilder.AppendLine("			</ConsultationElement>");
                lXmlBuilder.AppendLine("			<ConsultationElement>");
                lXmlBuilder.AppendLine("			    <RefID>3</RefID>");
                lXmlBuilder.AppendLine("			    <DisplayOrder>3</DisplayOrder>");
                lXmlBuilder.AppendLine("			    <ProblemSection>1</ProblemSection>");
                lXmlBuilder.AppendLine("			    <Header>");
                lXmlBuilder.AppendLine("			        <Value>23</Value>");
                lXmlBuilder.AppendLine("			        <Term>Additional</Term>");
                lXmlBuilder.AppendLine("			    </Header>");
                lXmlBuilder.AppendLine("			    <Attachment>");
                lXmlBuilder.AppendLine("			        <RefID>3</RefID>");
                lXmlBuilder.AppendLine("			        <GUID>" + lAttachmentElementId + "</GUID>");
                lXmlBuilder.AppendLine("			        <AssignedDate>" + lDateNow + "</AssignedDate>");
                lXmlBuilder.AppendLine("		            <AssignedTime>" + lTimeNow + "</AssignedTime>");
                lXmlBuilder.AppendLine("					<AuthorID>");
                lXmlBuilder.AppendLine("						<RefID>1</RefID>");
                lXmlBuilder.AppendLine("					</AuthorID>");
                lXmlBuilder.AppendLine("		            <OriginalAuthor>");
                lXmlBuilder.AppendLine("			            <User>");
                lXmlBuilder.AppendLine("				            <RefID>1</RefID>");
                lXmlBuilder.AppendLine("			            </User>");
                lXmlBuilder.AppendLine("			            <SystemDate>" + lDateNow + "</SystemDate>");
                lXmlBuilder.AppendLine("		            </OriginalAuthor>");
                lXmlBuilder.AppendLine("			        <DescriptiveText>" + SecurityElement.Escape(aAttachmentFreeText) + "</DescriptiveText>");
                lXmlBuilder.AppendLine("			        <Title>iGPR Consent Form</Title>");
                // Receives AttachmentFilename as given, i.e. the bare name. The staging folder
                // itself travels separately as the Writeback call's directory argument.
                lXmlBuilder.AppendLine("			        <Address>" + aAttachmentFilename + "</Address>");
                lXmlBuilder.AppendLine("			    </Attachment>");
                lXmlBuilder.AppendLine("			</ConsultationElement>");
            }



            lXmlBuilder.AppendLine("		</ElementList>");
            lXmlBuilder.AppendLine("	</Consultation>");
            lXmlBuilder.AppendLine("</ConsultationList>");

            lXmlBuilder.AppendLine("<PeopleList>");
            lXmlBuilder.AppendLine("	<Person>");
            lXmlBuilder.AppendLine("		<RefID>1</RefID>");
            // The user Id from GetCurrentUserSync. Every user and author RefID 1 above points to
            // this person.
            lXmlBuilder.AppendLine("		<GUID>" + aUserGuid + "</GUID>");
            lXmlBuilder.AppendLine("	</Person>");
            lXmlBuilder.AppendLine("</PeopleList>");

            lXmlBuilder.AppendLine("<LocationTypeList>");
            lXmlBuilder.AppendLine("	<LocationType>");
            lXmlBuilder.AppendLine("		<RefID>1</RefID>");
            // A fixed location type GUID and description, which the consultation's LocationTypeID
            // RefID 1 refers to.
            lXmlBuilder.AppendLine("		<GUID>" + lLocationType + "</GUID>");
            lXmlBuilder.AppendLine("		<Description>" + SecurityElement.Escape(lLocationTypeDescription) + "</Description>");
            lXmlBuilder.AppendLine("	</LocationType>");
            lXmlBuilder.AppendLine("</LocationTypeList>");

            lXmlBuilder.AppendLine("</MedicalRecord>");

            return lXmlBuilder.ToString();
        }

        /// <summary>
        /// Same record layout as GetEmisFileDataXml, with three differences. There is no XML
        /// declaration, empty free texts are replaced with a default, and the attachment bytes are
        /// embedded as Base64 rather than read from disk. useSnomed defaults to true, and the only
        /// caller relies on that default.
        /// </summary>
        private String GetEmisIM1FileDataXml(String aPatientId, String aServerGuid, String aCode, String aTerm, String aFreeText, String aAttachmentFreeText, String aAttachmentFilename, bool useSnomed = true)
        {
            // for EMIS IM1 we will always use SNOMED
            String lConsultationId = Guid.NewGuid().ToString("B");
            String lCodeElementId = Guid.NewGuid().ToString("B");
            String lAttachmentId = Guid.NewGuid().ToString("B");
            String lAttachmentElementId = Guid.NewGuid().ToString("B");

            String lDateNow = DateTime.Now.ToString("dd/MM/yyyy");
            String lTimeNow = DateTime.Now.ToString("HH:mm:ss");
            String lDateTimeNow = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

            String lLocationType = "{C5DF1D6A-12BC-4732-97F3-AD8BD4EAC2C7}";
            String lLocationTypeDescription = "iGPR";
            String lScheme = "READ2";

            if (useSnomed)
            {
                lScheme = "SNOMED";
            }

            StringBuilder lXmlBuilder = new StringBuilder();

            // emis IM1 has no xml header but does have the patient ID and schema namespace settings
            lXmlBuilder.AppendLine("<MedicalRecord xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\" PatientID=\"" + aPatientId + "\">");

            // EMIS IM1 needs a default data it seems
            if (String.IsNullOrEmpty(aFreeText))
            {
                // Runs after the caller's own defaulting, so it only applies when
                // useDefaultFreetext was false and FreeText was empty.
                aFreeText = "iGPR";
            }

            if (String.IsNullOrEmpty(aAttachmentFreeText))
            {
                // The caller already replaces an empty attachment text, so this branch does not
                // trigger for calls from WritebackToClinicalSystem.
                aAttachmentFreeText = "iGPR";
            }

            // start
            lXmlBuilder.AppendLine("<ConsultationList>");
            lXmlBuilder.AppendLine("	<Consultation>");
            lXmlBuilder.AppendLine("		<GUID>" + lConsultationId + "</GUID>");
            lXmlBuilder.AppendLine("		<AssignedDate>" + lDateTimeNow + "</AssignedDate>");
            lXmlBuilder.AppendLine("		<DatePart>4</DatePart>");
            lXmlBuilder.AppendLine("		<UserID>");
            lXmlBuilder.AppendLine("			<RefID>1</RefID>");
            lXmlBuilder.AppendLine("		</UserID>");
            lXmlBuilder.AppendLine("		<LocationTypeID>");
            lXmlBuilder.AppendLine("			<RefID>1</RefID>");
            lXmlBuilder.AppendLine("		</LocationTypeID>");
            lXmlBuilder.AppendLine("		<OriginalAuthor>");
            lXmlBuilder.AppendLine("			<User>");
            lXmlBuilder.AppendLine("				<RefID>1</RefID>");
            lXmlBuilder.AppendLine("			</User>");
            lXmlBuilder.AppendLine("			<SystemDate>" + lDateNow + "</SystemDate>");
            lXmlBuilder.AppendLine("		</OriginalAuthor>");
            lXmlBuilder.AppendLine("		<ElementList>");

            // Main code
            if (!String.IsNullOrEmpty(aCode))
            {
                lXmlBuilder.AppendLine("			<ConsultationElement>");
                lXmlBuilder.AppendLine("				<RefID>1</RefID>");
                lXmlBuilder.AppendLine("				<DisplayOrder>1</DisplayOrder>");
                lXmlBuilder.AppendLine("				<ProblemSection>1</ProblemSection>");
                lXmlBuilder.AppendLine("				<Header>");
                lXmlBuilder.AppendLine("					<Value>2</Value>");
                lXmlBuilder.AppendLine("					<Term>History</Term>");
                lXmlBuilder.AppendLine("				</Header>");
                lXmlBuilder.AppendLine("				<Event>");
                lXmlBuilder.AppendLine("					<RefID>1</RefID>");
                lXmlBuilder.AppendLine("					<GUID>" + lCodeElementId + "</GUID>");
                lXmlBuilder.AppendLine("					<AssignedDate>" + lDateNow + "</AssignedDate>");
                lXmlBuilder.AppendLine("		            <AssignedTime>" + lTimeNow + "</AssignedTime>");
                lXmlBuilder.AppendLine("					<AuthorID>");
                lXmlBuilder.AppendLine("						<RefID>1</RefID>");
                lXmlBuilder.AppendLine("					</AuthorID>");
                lXmlBuilder.AppendLine("		            <OriginalAuthor>");
                lXmlBuilder.AppendLine("			            <User>");
                lXmlBuilder.AppendLine("				            <RefID>1</RefID>");
                lXmlBuilder.AppendLine("			            </User>");
                lXmlBuilder.AppendLine("			            <SystemDate>" + lDateNow + "</SystemDate>");
                lXmlBuilder.AppendLine("		            </OriginalAuthor>");
                lXmlBuilder.AppendLine("					<DisplayTerm>" + SecurityElement.Escape(aTerm) + "</DisplayTerm>");
                lXmlBuilder.AppendLine("					<DescriptiveText>" + SecurityElement.Escape(aFreeText) + "</DescriptiveText>");
                lXmlBuilder.AppendLine("					<Code>");
                lXmlBuilder.AppendLine("						<Value>" + aCode + "</Value>");
                lXmlBuilder.AppendLine("						<Scheme>" + lScheme + "</Scheme>");
                lXmlBuilder.AppendLine("					</Code>");
                lXmlBuilder.AppendLine("					<TermID>");
                // Same trailing-dot trim as the classic builder, e.g. "9EX1." gives "9EX1".
                lXmlBuilder.AppendLine("						<Value>" + aCode.TrimEnd(new Char[] { '.' }) + "</Value>");
                lXmlBuilder.AppendLine("						<Scheme>" + lScheme + "</Scheme>");
                lXmlBuilder.AppendLine("						<Term>c</Term>");
                lXmlBuilder.AppendLine("					</TermID>");
                lXmlBuilder.AppendLine("				</Event>");
                lXmlBuilder.AppendLine("			</ConsultationElement>");
            }

            // Consent form attachment
            if (AttachmentData != null)
            {
                lXmlBuilder.AppendLine("			<ConsultationElement>");
                lXmlBuilder.AppendLine("				<RefID>2</RefID>");
                lXmlBuilder.AppendLine("				<DisplayOrder>2</DisplayOrder>");
                lXmlBuilder.AppendLine("				<ProblemSection>2</ProblemSection>");
                lXmlBuilder.AppendLine("				<Header>");
                lXmlBuilder.AppendLine("					<Value>2</Value>");
                lXmlBuilder.AppendLine("					<Term>History</Term>");
                lXmlBuilder.AppendLine("				</Header>");
                lXmlBuilder.AppendLine("				<Event>");
                lXmlBuilder.AppendLine("					<RefID>2</RefID>");
                lXmlBuilder.AppendLine("					<GUID>" + lAttachmentId + "</GUID>");
                lXmlBuilder.AppendLine("					<AssignedDate>" + lDateNow + "</AssignedDate>");
                lXmlBuilder.AppendLine("		            <AssignedTime>" + lTimeNow + "</AssignedTime>");
                lXmlBuilder.AppendLine("					<AuthorID>");
                lXmlBuilder.AppendLine("						<RefID>1</RefID>");
                lXmlBuilder.AppendLine("					</AuthorID>");
                lXmlBuilder.AppendLine("		            <OriginalAuthor>");
                lXmlBuilder.AppendLine("			            <User>");
                lXmlBuilder.AppendLine("				            <RefID>1</RefID>");
                lXmlBuilder.AppendLine("			            </User>");
                lXmlBuilder.AppendLine("			            <SystemDate>" + lDateNow + "</SystemDate>");
                lXmlBuilder.AppendLine("		            </OriginalAuthor>");
                lXmlBuilder.AppendLine("					<DisplayTerm>" + SecurityElement.Escape(AttachmentCodeTerm) + "</DisplayTerm>");
                lXmlBuilder.AppendLine("					<DescriptiveText>" + SecurityElement.Escape(aAttachmentFreeText) + "</DescriptiveText>");
                lXmlBuilder.AppendLine("					<Code>");

                if (useSnomed)
                {
                    lXmlBuilder.AppendLine("						<Value>" + AttachmentCodeSnomed + "</Value>");
                }
                else
                {
                    lXmlBuilder.AppendLine("						<Value>" + AttachmentCodeRead2 + "</Value>");
                }

                lXmlBuilder.AppendLine("						<Scheme>" + lScheme + "</Scheme>");
                lXmlBuilder.AppendLine("					</Code>");
                lXmlBuilder.AppendLine("					<TermID>");

                if (useSnomed)
                {
                    lXmlBuilder.AppendLine("							<Value>" + AttachmentCodeSnomed + "</Value>");
                }
                else
                {
                    lXmlBuilder.AppendLine("							<Value>" + AttachmentCodeRead2 + "</Value>");
                }


                lXmlBuilder.AppendLine("						<Scheme>" + lScheme + "</Scheme>");
                lXmlBuilder.AppendLine("						<Term>c</Term>");
                lXmlBuilder.AppendLine("					</TermID>");
                lXmlBuilder.AppendLine("				</Event>");
                lXmlBuilder.AppendLine("			</ConsultationElement>");
                lXmlBuilder.AppendLine("			<ConsultationElement>");
                lXmlBuilder.AppendLine("			    <RefID>3</RefID>");
                lXmlBuilder.AppendLine("			    <DisplayOrder>3</DisplayOrder>");
                lXmlBuilder.AppendLine("			    <ProblemSection>1</ProblemSection>");
                lXmlBuilder.AppendLine("			    <Header>");
                lXmlBuilder.AppendLine("			        <Value>23</Value>");
                lXmlBuilder.AppendLine("			        <Term>Additional</Term>");
                lXmlBuilder.AppendLine("			    </Header>");
                lXmlBuilder.AppendLine("			    <Attachment>");
                lXmlBuilder.AppendLine("			        <RefID>3</RefID>");
                lXmlBuilder.AppendLine("			        <GUID>" + lAttachmentElementId + "</GUID>");
                lXmlBuilder.AppendLine("			        <AssignedDate>" + lDateNow + "</AssignedDate>");
                lXmlBuilder.AppendLine("		            <AssignedTime>" + lTimeNow + "</AssignedTime>");
                lXmlBuilder.AppendLine("					<AuthorID>");
                lXmlBuilder.AppendLine("						<RefID>1</RefID>");
                lXmlBuilder.AppendLine("					</AuthorID>");
                lXmlBuilder.AppendLine("		            <OriginalAuthor>");
                lXmlBuilder.AppendLine("			            <User>");
                lXmlBuilder.AppendLine("				            <RefID>1</RefID>");
                lXmlBuilder.AppendLine("			            </User>");
                lXmlBuilder.AppendLine("			            <SystemDate>" + lDateNow + "</SystemDate>");
                lXmlBuilder.AppendLine("		            </OriginalAuthor>");
                lXmlBuilder.AppendLine("			        <DescriptiveText>" + SecurityElement.Escape(aAttachmentFreeText) + "</DescriptiveText>");
                lXmlBuilder.AppendLine("			        <Title>iGPR Consent Form</Title>");
                lXmlBuilder.AppendLine("			        <Address>" + aAttachmentFilename + "</Address>"); // embedded attachment
                // The whole file is Base64-encoded inline, four characters for every three bytes.
                // A 3 MB file therefore adds about 4 MB of text to the returned string.
                lXmlBuilder.AppendLine("			        <AttachmentData>" + Convert.ToBase64String(AttachmentData) + "</AttachmentData>");
                lXmlBuilder.AppendLine("			    </Attachment>");
                lXmlBuilder.AppendLine("			</ConsultationElement>");
            }



            lXmlBuilder.AppendLine("		</ElementList>");
            lXmlBuilder.AppendLine("	</Consultation>");
            lXmlBuilder.AppendLine("</ConsultationList>");

            lXmlBuilder.AppendLine("<PeopleList>");
            lXmlBuilder.AppendLine("	<Person>");
            lXmlBuilder.AppendLine("		<RefID>1</RefID>");
            // Receives the username the caller passes in and writes it as the Person GUID, which
            // the RefID 1 user and author entries refer to.
            lXmlBuilder.AppendLine("		<GUID>" + aServerGuid + "</GUID>");
            lXmlBuilder.AppendLine("	</Person>");
            lXmlBuilder.AppendLine("</PeopleList>");

            lXmlBuilder.AppendLine("<LocationTypeList>");
            lXmlBuilder.AppendLine("	<LocationType>");
            lXmlBuilder.AppendLine("		<RefID>1</RefID>");
            lXmlBuilder.AppendLine("		<GUID>" + lLocationType + "</GUID>");
            lXmlBuilder.AppendLine("		<Description>" + SecurityElement.Escape(lLocationTypeDescription) + "</Description>");
            lXmlBuilder.AppendLine("	</LocationType>");
            lXmlBuilder.AppendLine("</LocationTypeList>");

            lXmlBuilder.AppendLine("</MedicalRecord>");

            return lXmlBuilder.ToString();
        }
    }
}
