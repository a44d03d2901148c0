using ExtractCore.Clinical;
using ExtractCore.Patient;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.OleDb;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Extract.Clinical
{
    public class Vision : ExtractCore.ClinicalSystem
    {
        #region Constants

        const string VISION_KEY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\VisionSystem";
        const string VISION_KEY = @"SystemInformationPath";
        const string VISION_DEFAULT_LOCATION = @"P:\";

        const string VISION_ID_LOOKUP = "0123456789?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        readonly string[] VISION_ADMIN_ROLES = new string[] { "Practice Manager", "Administrator" };

        readonly string[] VISION_TITLES = new string[] { "Mr", "Mrs", "Ms", "Miss", "Dr" };

        private bool _isSNOMEDCapable;

        private string _userId = "";
        private OrderedDictionary _consultations = new OrderedDictionary();
        private OrderedDictionary _problems = new OrderedDictionary();
        private Dictionary<string, bool> _currentRepeats = new Dictionary<string, bool>();
        private Dictionary<OleDbDataReader, HashSet<string>> _failedColumns = new Dictionary<OleDbDataReader, HashSet<string>>();

        private class ParamType
        {
            public List<string> columnNames;
            public OleDbType columnType;
            public string stringValue;
            public DateTime dateValue;
            public bool columnLike;

            public ParamType(string[] names, string value, bool like)
            {
                columnNames = new List<string>();
                columnNames.AddRange(names);
                columnType = OleDbType.VarChar;
                columnLike = like;
                stringValue = value.Trim().ToUpperInvariant();
            }

            public ParamType(string[] names, DateTime value)
            {
                columnNames = new List<string>();
                columnNames.AddRange(names);
                columnType = OleDbType.Date;
                columnLike = false;
                dateValue = value;
            }

            public void WriteQueryString(StringBuilder builder, bool first = false)
            {
                string columnLikeString = columnLike ? "LIKE" : "=";
                
                if (columnNames.Count == 1)
                {
                    builder.AppendLine(" AND " + columnNames[0] + " " + columnLikeString + " ? ");
                }
                else
                {
                    builder.AppendLine(@" AND (");

                    foreach (string columnName in columnNames)
                    {
                        builder.AppendLine(" " + columnName + " " + columnLikeString + " ? ");
                        if (columnName != columnNames.Last())
                        {
                            builder.AppendLine(@" OR ");
                        }
                    }

                    builder.AppendLine(@") ");

                }
                
            }
        }

        #endregion Constants

        #region Constructors

        public Vision()
        {
            TryInitApi();

            try
            {
                _dataSource = Microsoft.Win32.Registry.GetValue(VISION_KEY_PATH, VISION_KEY, VISION_DEFAULT_LOCATION).ToString();

            }
            catch (Exception)
            {
                ExtractCore.Utility.RLog.Debug("Failed to get vision location");
            }

            if (_dataSource.Length == 0)
            {
                _dataSource = VISION_DEFAULT_LOCATION;
            }
        }

        public string DiagnosticsReport()
        {
            string[] tables = {
                "patient",
                "problems_group",
                "attachment",
                "therapy",
                "repeats",
                "recall",
                "referral",
                "test",
                "request",
                "imms",
                "emed3",
                "clin_srch"
            };

            StringBuilder report = new StringBuilder();

            report.AppendLine(@" ** Vision Diagnostics Report ** ");

            report.AppendLine("");
            report.AppendLine("");
            CheckSnomedCapable();
            report.AppendFormat("SNOMED capable: {0}", _isSNOMEDCapable);
            report.AppendLine("");

            report.AppendLine(@" ** Tables **");
            report.AppendLine("Names:");
            foreach (string table in tables)
            {
                report.AppendLine(table);
            }

            report.AppendLine(@" ** End Tables **");

            report.AppendLine(@" ** Shapes **");
            foreach (string table in tables)
            {
                report.AppendLine("Table: " + table);
                report.AppendLine(RunQueryRaw("SELECT TOP 1 * FROM " + table, data => GetResultsShape(data)));
            }

            return report.ToString();
        }

        private void CheckSnomedCapable()
        {
            string query = string.Empty;

            query = @"SELECT TOP 1 
                                concept_id 
                            FROM sct_description_lookup";

            bool contCall = false;
            Thread runner = new Thread(() => {
                try
                {
                    OleDbConnection dataContext = Connect();

                    using (var readerCommand = new OleDbCommand(query, dataContext))
                    using (OleDbDataReader reader = readerCommand.ExecuteReader())
                    {
                        _isSNOMEDCapable = true;
                    }
                    contCall = true;
                }
                catch (Exception)
                {
                    _isSNOMEDCapable = false;
                    contCall = true;
                }

            });

            runner.SetApartmentState(ApartmentState.STA);
            runner.Start();
            int time = 0;
            for (; contCall == false && time < VISION_COM_TIMEOUT; time += 100)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (time >= VISION_COM_TIMEOUT)
            {
                runner.Abort();
            }
        }
        #endregion Constructors

        #region Vision Queries

        private bool SNOMEDCapable
        {
            get
            {
                return _isSNOMEDCapable;
            }
        }

        private string AddSnomedFields(string query, bool useSuffix, bool includeExpression2 = true)
        {
            if (SNOMEDCapable)
            {
                if (useSuffix)
                {
                    query += @",sct_id_2,
                            sct_desc_id_2,";
                    if (includeExpression2)
                    {
                        query += @"sct_expression_2 ";
                    }
                    else
                    {
                        query += @"sct_expression ";
                    }
                }
                else
                {
                    query += @",sct_id,
                            sct_desc_id,
                            sct_expression ";
                }
            }

            return query;
        }

        #endregion Vision Queries

        #region Vision API Access


        private VisionWrapper.VisionWrapper _api;
        private string _dataSource;
        private void TryInitApi()
        {
            if (_api != null)
            {
                return;

            }

            var status = GetCurrentStatus();
            if (status.HasFlag(ExtractCore.ClinicalSystem.ClientStatus.RUNNING) && status.HasFlag(ExtractCore.ClinicalSystem.ClientStatus.SHARED))
            {
                _api = new VisionWrapper.VisionWrapper();
                _api.Init();
                Login();
            }
        }

        #endregion


        #region Connectivity

        private string GetConnectionString()
        {
            var connectionStringBuilder = new StringBuilder();

            connectionStringBuilder.Append("Provider=VisOLEDB");
            return connectionStringBuilder.ToString();
        }

        OleDbConnection Connect()
        {
            OleDbConnection conn = new OleDbConnection(GetConnectionString());
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
                {
                    throw new VisionConnectionException(e);
                }
                else
                {
                    throw new System.ServiceModel.FaultException(e.ToString());
                }
            }
            return conn;
        }

        #endregion Connectivity

        #region ClinicalSystem Implementation

        public override bool GetAttachment(string patientId, ExtractCore.Patient.Attachment a)
        {
            a.FileData = this.GetAttachmentData(patientId, a.DocumentId);
            var ext = Path.GetExtension(a.DocumentId);
            a.Extension.Value = ext;

            // Vision .XX* files are  INS files and need to be renamed
            if (a.Extension.Value.Equals(".xx2", StringComparison.OrdinalIgnoreCase))
            {
                // .xx2 files are INS: see if a type has been defined first 
                if (a.Filename.Value.Replace(ext, string.Empty).Contains('.'))
                {
                    a.Extension.Value = Path.GetExtension(a.Filename.Value.Replace(ext, string.Empty));
                }
                else
                {
                    a.Extension.Value = ".tif";
                }
            }
            return true;
        }

        public override List<string> GetAttachmentStreams(string patientId, string documentId)
        {
            throw new NotImplementedException();
        }
        public override string GetAttachmentData(string patientId, string documentId)
        {
            if (IsInAttachmentFolder(documentId) && File.Exists(documentId))
            {
                return Convert.ToBase64String(File.ReadAllBytes(documentId));
            }

            return string.Empty;
        }

        private bool IsInAttachmentFolder(string documentId)
        {
            if (string.IsNullOrEmpty(documentId))
            {
                return false;
            }

            try
            {
                string baseDir = Path.GetFullPath(_dataSource + @"ATTACH\");
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }

                string fullPath = Path.GetFullPath(documentId);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static System.Diagnostics.Process[] MyProcessesOnly(System.Diagnostics.Process[] aProcesses)
        {
            int mySessionId = Process.GetCurrentProcess().SessionId;
            return aProcesses.Where(p => p.SessionId == mySessionId).ToArray();
        }

        public override ClientStatus GetCurrentStatus()
        {
            _currentStatus = ClientStatus.UNKNOWN;

            // Check if vision running
            var thisSession = Process.GetCurrentProcess().SessionId;
            Process visionProcess = null;
            bool status = false;
            foreach (Process p in MyProcessesOnly(Process.GetProcessesByName("vision32")))
            {
                if (p.SessionId == thisSession)
                {
                    _currentStatus = ClientStatus.RUNNING;
                    status = true;
                    visionProcess = p;
                    // Found, no need to check what account it is on
                    break;
                }
            }

            if (visionProcess != null)
            {
                // If the start time less than 30 seconds
                try
                {
                    double runningTime = DateTime.Now.Subtract(visionProcess.StartTime).TotalSeconds;
                    if (runningTime < 30)
                    {
                        status = false;
                    }
                }
                catch
                {
                    ExtractCore.Utility.RLog.Log("Failed to get vision start time, we might not be the exe owner");
                    status = false;
                }

                Extract.Utility.Window.SetSleepMs(0);

                // If the login window is open, vision is not ready yet
                var visionLoginWindow = new Extract.Utility.Window("Vision Login");
                if (visionLoginWindow.IsOpen(0))
                {
                    status = false;
                }

                // LOGINCOM often shows just before the login window pops up, might help to pause startup
                // screenshot to come
                var logincomWindow = new Extract.Utility.Window("LOGINCOM");
                if (logincomWindow.IsOpen(0))
                {
                    status = false;
                }

                // Hide Window may come up in place of the login window
                var hideWindow = new Extract.Utility.Window("Hide Window");
                if (hideWindow.IsOpen(0))
                {
                    status = false;
                }
                
                var unlockSession = new Extract.Utility.Window("Vision - Unlock Session");
                if (unlockSession.IsOpen(0))
                {
                    status = false;
                }
            }

            
            if (status && _currentStatus == ClientStatus.RUNNING)
            {
                _currentStatus |= ClientStatus.SHARED;
            }

            return _currentStatus;
        }


        public ExtractCore.Patient.User GetCurrentUser(bool useSTAWrapper)
        {
            TryInitApi();

            if (_api == null)
            {
                if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
                {
                    throw new Exception("API not initialized");
                }

                throw new System.ServiceModel.FaultException("API not initialized");
            }

            // Timed out crated problems in different threads, get the user info and don't pass STAs to the API.
            string xml;
            if (useSTAWrapper)
            {
                xml = STACallWrapper(() => { return _api.GetVisionUserDetails(); });
            }
            else
            {
                xml = _api.GetVisionUserDetails();
            }

            XmlDocument doc = ExtractCore.Utility.Xml.ParseDocument(xml, "");
            Patient.Vision.UserVision user = new Patient.Vision.UserVision();
            user.Inflate(doc);

            try
            {
                var users = this.GetUsers();
                foreach (ExtractCore.Patient.User u in users)
                {
                    if (u.Id == user.Id)
                    {
                        return u;
                    }
                }
            }
            catch (Exception e)
            {
                ExtractCore.Utility.RLog.Debug("Exception during GetUsers()");
                ExtractCore.Utility.RLog.Debug(e.ToString());
            }

            return user;
        }


        public string GetCurrentUserDirect(bool useSTAWrapper)
        {
            string xml;
            if (useSTAWrapper)
            {
                xml = STACallWrapper(() => { return _api.GetVisionUserDetails(); });
            }
            else
            {
              xml = _api.GetVisionUserDetails();
            }

            return xml;
        }

        public override ExtractCore.Patient.User GetCurrentUser()
        {
            return GetCurrentUser(true);
        }

        public override ExtractCore.Patient.Patient GetPatientByNhsNumber(string nhsNumber)
        {
            throw new NotImplementedException();
        }

        private const int VISION_COM_TIMEOUT = 10000;
        #endregion

        #region Internals

        String ConvertIntToEntityId(int aId)
        {
            char lastChar = VISION_ID_LOOKUP[aId & 63];
            char thirdChar = VISION_ID_LOOKUP[(aId >> 6) & 63];
            char secondChar = VISION_ID_LOOKUP[(aId >> 12) & 63];
            char firstChar = VISION_ID_LOOKUP[(aId >> 18) & 63];

            return String.Format("{0}{1}{2}{3}", firstChar, secondChar, thirdChar, lastChar);
        }

        private bool CheckPermission(OleDbConnection db, string staffId, string patientId)
        {
            string userPermTableQuery = @"SELECT * FROM (
                                SELECT
                                    [master_id] = B64([MASTER_ID]),
                                    [master_ty] = B64([MASTER_TY]),
                                    [category] = S5([CATEGORY]),
                                    [data] = MEM0([DATA])
                                FROM
                                    OPENTABLE(""CB"", ""*"", ""DATAEX"")
                            ) 
                            AS dataex
                            WHERE master_ty = 1 and master_id = ? and category = ""DEX006""";

            string userPermDataExQuery = @"SELECT 
                                B64(master_id) as master_id,
                                master_ty,
                                category
                            FROM dataex
                            WHERE master_ty = 1 AND master_id = ? AND category = ""DEX006""";

            string[] userPermColumnQueries = { userPermTableQuery, userPermDataExQuery };

            bool permission = true;
            string tempId = ConvertIntToEntityId(int.Parse(staffId));

            for (int i = 0; i < userPermColumnQueries.Length; i++)
            {
                try
                {
                    using (var readerCommand = new OleDbCommand(userPermColumnQueries[i], db))
                    {
                        readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                        using (OleDbDataReader reader = readerCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (!reader[3].ToString().Contains(@"<staff id=""" + tempId + @"""/>"))
                                {
                                    permission = false;
                                }
                            }
                            reader.Close();
                            break;
                        }
                    }
                }
                catch (OleDbException)
                {
                    if (i == 0)
                    {
                        // Try a different query
                        continue;
                    }
                     return false;
                }
            }

            return permission;
        }

        public void AddAddress(StringBuilder builder, OleDbConnection db, string patientId)
        {
            string addressQueryString = @"SELECT
                                house_name,
                                house_no, 
                                road_name, 
                                local_name, 
                                town_name, 
                                county_nam, 
                                postcode
                            FROM newadd
                            WHERE auditflag = 1 AND category = 'ADD001' and master_ty = 1 AND master_id = ?";

            using (var readerCommand = new OleDbCommand(addressQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        builder.Append(@"<Address>");
                        this.AddXmlTagTitled(builder, "HouseName", reader, "house_name");
                        this.AddXmlTag(builder, "HouseNo", reader, "house_no");
                        this.AddXmlTagTitled(builder, "Road", reader, "road_name");
                        this.AddXmlTagTitled(builder, "Village", reader, "local_name");
                        this.AddXmlTagTitled(builder, "Town", reader, "town_name");
                        this.AddXmlTagTitled(builder, "County", reader, "county_nam");
                        this.AddXmlTag(builder, "PostCode", reader, "postcode");
                        builder.Append(@"</Address>");
                    }
                    reader.Close();
                }
            }
        }

        private string GetContactString(string original, string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
            {
                return original;
            }

            if (string.IsNullOrEmpty(original))
            {
                return newValue;
            }
            return original + " / " + newValue;
        }

        protected string GenerateRecipient(OleDbDataReader aResults)
        {
            string org = GetReaderValue(aResults, "org");
            string dep = GetReaderValue(aResults, "dept");
            string prs = GetReaderValue(aResults, "person");
            StringBuilder sb = new StringBuilder();
            if (org.Length > 0)
            {
                sb.Append(org);
            }

            if (dep.Length > 0)
            {
                sb.Append(" department of " + dep);
            }

            if (prs.Length > 0)
            {
                sb.Append(" with " + prs);
            }

            return sb.ToString();
        }

        protected string CalculateEndDate(OleDbDataReader aResults)
        {
            DateTime startDate;
            if (DateTime.TryParseExact(GetReaderValue(aResults, "eventdate"), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out startDate))
            {
                string numberofDaysString = GetReaderValue(aResults, "numberdays");
                int numberOfDays = 0;
                if (int.TryParse(numberofDaysString, out numberOfDays))
                {
                    return startDate.AddDays(numberOfDays).ToString("yyyy-MM-ddTHH:mm:ss.0Z");
                }
            }

            return DateTime.MaxValue.ToString("yyyy-MM-ddTHH:mm:ss.0Z");
        }

        public void AddPhoneNumbers(StringBuilder builder, OleDbConnection db, string patientId)
        {
            string telephoneNumberQueryString = @"SELECT
                                category,
                                number
                            FROM telephone
                            WHERE auditflag = 1 AND master_ty = 1 AND master_id = ?
                            ORDER BY category";

            using (var readerCommand = new OleDbCommand(telephoneNumberQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    string emailString = string.Empty;
                    string homePhon = string.Empty;
                    string mobilePhone = string.Empty;
                    string workPhone = string.Empty;
                    while (reader.Read())
                    {
                        string Category = this.GetReaderValue(reader, "category");
                        string number = this.GetReaderValue(reader, "number");

                        switch (Category)
                        {
                            case @"COM001":
                                emailString = this.GetContactString(emailString, number);
                                break;
                            case @"COM003":
                                homePhon = this.GetContactString(homePhon, number);
                                break;
                            case @"COM004":
                                mobilePhone = this.GetContactString(mobilePhone, number);
                                break;
                            case @"COM007":
                                workPhone = this.GetContactString(workPhone, number);
                                break;
                        }
                    }

                    this.AddXmlTagRaw(builder, @"Email", emailString);
                    this.AddXmlTagRaw(builder, @"TelephoneNumHome", homePhon);
                    this.AddXmlTagRaw(builder, @"TelephoneNumMobile", mobilePhone);
                    this.AddXmlTagRaw(builder, @"TelephoneNumWork", workPhone);
                }
            }
        }

        public bool AddDemographics(StringBuilder builder, OleDbConnection db, string patientId)
        {
            String demographicsQuery = @"SELECT 
                                entity_id, 
                                title, 
                                forename1, 
                                forename2, 
                                othforenam, 
                                surname, 
                                prev_name, 
                                birthsname,
                                dob, 
                                newnhsno, 
                                chi_no, 
                                nhs_no, 
                                dbo.SEX(sex) as sex, 
                                dbo.STAFF(reg_gp) as registeredGp, 
                                dbo.STAFF(usual_gp) as usualGp, 
                                accept, 
                                reg_status, 
                                dbo.PICK(reg_status) as regStatus
                            FROM patient
                            WHERE auditflag = 1 AND entity_id = ?";

            bool found = false;
            using (var readerCommand = new OleDbCommand(demographicsQuery, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        found = true;

                        builder.Append(@"<Demographics>");

                        this.AddXmlTagRaw(builder, @"ID", patientId);
                        this.AppendDemographicsXml(builder, reader);

                        this.AddAddress(builder, db, patientId);
                        this.AddPhoneNumbers(builder, db, patientId);

                        this.AddXmlTag(builder, @"UsualGp", reader, @"usualGp");
                        this.AddXmlTag(builder, @"RegisteredGp", reader, @"registeredGp");
                        this.AddXmlTagDate(builder, @"RegistrationDate", reader, @"accept");
                        this.AddXmlTagRaw(builder, @"IsRegistered", GetReaderValue(reader, "reg_status") == "REG002" ? "Yes" : "No");
                        this.AddXmlTag(builder, @"RegistrationStatus", reader, @"regStatus");

                        this.AddXmlTagRaw(builder, @"EarliestEntryDate", DateTime.MinValue.ToString("yyyy-MM-ddTHH:mm:ss.0Z"));
                        this.AddXmlTagRaw(builder, @"EarliestDateEntered", DateTime.MinValue.ToString("yyyy-MM-ddTHH:mm:ss.0Z"));

                        builder.Append(@"</Demographics>");
                    }
                }
            }

            return found;
        }

        public void AddConsultations(OleDbConnection db, string patientId)
        {
            string consultationQueryString = @"SELECT
                                prac_id,
                                entity_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate,
                                start_time, 
                                sysdate, 
                                descript, 
                                dbo.PICK(category) as category
                            FROM consult
                            WHERE auditflag = 1 and master_id = ?
                            ORDER BY eventdate, start_time";

            Dictionary<string, string> consultationIdDictionary = new Dictionary<string, string>();

            using (var readerCommand = new OleDbCommand(consultationQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        StringBuilder builder = new StringBuilder();

                        builder.Append(@"<Consultation>");

                        var consultId = this.GetReaderValue(reader, "entity_id");
                        var consultIdSecondary = this.GetReaderValue(reader, "prac_id");
                        if (!consultationIdDictionary.ContainsKey(consultId))
                        {
                            consultationIdDictionary[consultId] = consultIdSecondary;
                        }

                        this.AddXmlTag(builder, "Id", reader, "entity_id");
                        this.AddXmlTag(builder, "User", reader, "clinician");

                        this.AddXmlTagDate(builder, "Date", reader, "eventdate", "start_time");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagRaw(builder, @"Code", @"");
                        this.AddXmlTagRaw(builder, @"Scheme", @"");
                        this.AddXmlTagRaw(builder, @"Term", @"");
                        this.AddXmlTag(builder, "FreeText", reader, "descript");
                        this.AddXmlTagRaw(builder, @"Header", @"Consultation");

                        this.AddXmlTagRaw(builder, @"Location", @"");
                        this.AddXmlTag(builder, "LocationType", reader, "category");

                        this._consultations.Add(consultId, builder);
                    }
                }
            }
        }

        protected void AddProblems(OleDbConnection db, string patientId)
        {
            string problemsQueryString = @"SELECT 
                                entity_id, 
                                dbo.STAFF(clinician) as clinician, 
                                read_code, 
                                read_term, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                enddate, 
                                current, 
                                problem_ty, 
                                problem_id ";
            problemsQueryString = AddSnomedFields(problemsQueryString, false);

            problemsQueryString += @"FROM problems_group
                        WHERE auditflag = 1 and master_id = ?
                        ORDER BY eventdate, entity_id";

            using (var readerCommand = new OleDbCommand(problemsQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    string prevId = "";
                    StringBuilder builder = new StringBuilder();

                    while (reader.Read())
                    {
                        string id = "P" + this.GetReaderValue(reader, "entity_id");
                        if (id != prevId)
                        {
                            if (!string.IsNullOrEmpty(prevId))
                            {
                                builder.Append(@"</Problem>");
                                _problems.Add(prevId, builder.ToString());
                                builder.Clear();
                            }
                            builder.Append(@"<Problem>");

                            this.AddXmlTagId(builder, "Id", "437", reader, "entity_id");
                            this.AddXmlTag(builder, "User", reader, "clinician");

                            this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                            this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                            this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                            this.AddXmlTag(builder, "Code", reader, "read_code");
                            this.AddXmlTagRaw(builder, @"Scheme", @"READ2");

                            this.AddXmlTag(builder, "Term", reader, "read_term");
                            this.AddXmlTagRaw(builder, @"FreeText", @"");


                            if (SNOMEDCapable)
                            {
                                this.AddXmlTag(builder, "MapCode", reader, "sct_id");
                                this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                            }

                            this.AddXmlTagRaw(builder, @"Header", @"Problem");
                            this.AddXmlTagDate(builder, "StartDate", reader, "eventdate");
                            this.AddXmlTagDate(builder, "EndDate", reader, "enddate");
                            this.AddXmlTag(builder, "IsCurrent", reader, "current");

                            this.AddXmlTagRaw(builder, @"IsMajor", @"False");
                        }
                        prevId = id;
                        this.AddXmlTagRaw(builder, @"Item", this.GetReaderValue(reader, "problem_ty") + "." + this.GetReaderValue(reader, "problem_id"));
                    }

                    // Last add - If no repeats, there will be one left that should be added
                    if (!string.IsNullOrEmpty(prevId) && builder.Length > 0)
                    {
                        builder.Append(@"</Problem>");
                        _problems.Add(prevId, builder.ToString());
                        builder.Clear();
                    }
                }
            }
        }
        protected void AddAttachments(OleDbConnection db, string patientId)
        {
            string attachmentQueryString = @"SELECT 
                                entity_id, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                dbo.PICK(mediatype) as mediatype, 
                                text, 
                                dbo.PICK(category) as category, 
                                filename
                            FROM attachment
                            WHERE auditflag = 1 and master_id = ?
                            ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(attachmentQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string fileName = GetReaderValue(reader, "filename");
                        string path = _dataSource + @"ATTACH\" + fileName;
                        string extension = Path.GetExtension(fileName);

                        StringBuilder builder = new StringBuilder();
                        builder.Append(@"<Attachment>");

                        this.AddXmlTagId(builder, "Id", "627", reader, "entity_id");
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagRaw(builder, @"Code", @"9b30.");
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTagRaw(builder, @"Term", @"Scanned Document");
                        this.AddXmlTagRaw(builder, @"Ticked", @"True");
                        this.AddXmlTagRaw(builder, @"FreeText", this.GetReaderValue(reader, "mediatype") + " : " + this.GetReaderValue(reader, "text"));

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTagRaw(builder, @"DocumentId", path);
                        this.AddXmlTagRaw(builder, @"Extension", extension);
                        this.AddXmlTagRaw(builder, @"FileName", fileName);
                        this.AddXmlTagRaw(builder, @"FilePath", path);
                        this.AddXmlTagRaw(builder, @"FileData", @"");

                        builder.Append(@"</Attachment>");

                        this.AppendToConsultation(this.GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                }
            }
        }
        protected void AddMedicationIssues(OleDbConnection db, string patientId)
        {
            string medIssuesQueryString = @"SELECT 
                                entity_id, 
                                consult_id, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                dbo.STAFF(clinician) as clinician, 
                                read_code, 
                                name, 
                                dbo.PICK(category) as category, 
                                dosage, 
                                quantity, 
                                packsize, 
                                numberdays, 
                                repeat_id ";

            medIssuesQueryString +=
             @"FROM therapy
                       WHERE auditflag = 1 AND master_id = ?
                       ORDER BY eventdate DESC";

            using (var readerCommand = new OleDbCommand(medIssuesQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    Dictionary<string, bool> usedRepeats = new Dictionary<string, bool>();
                    DateTime previousDate = DateTime.Now.AddYears(-1);

                    while (reader.Read())
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append(@"<Medication>");

                        this.AddXmlTagId(builder, "Id", "39", reader, "entity_id");
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "name");
                        this.AddXmlTagRaw(builder, @"FreeText", @"");

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTag(builder, "Dose", reader, "dosage");
                        string quantityString = GetReaderValue(reader, "quantity") + " " + GetReaderValue(reader, "packsize");
                        this.AddXmlTagRaw(builder, @"Quantity", quantityString);

                        this.AddXmlTagRaw(builder, @"IsRepeat", @"False");
                        string repeatId = GetReaderValue(reader, "repeat_id");
                        bool repeatOk = true;
                        if (this._currentRepeats.ContainsKey(repeatId))
                        {
                            repeatOk = this._currentRepeats[repeatId];
                        }
                        bool dateOk = this.GetReaderDate(reader, "eventdate") > previousDate;
                        bool usedIssue = !usedRepeats.ContainsKey(repeatId);

                        if (repeatOk && dateOk && usedIssue)
                        {
                            usedRepeats.Add(repeatId, true);
                        }

                        this.AddXmlTagRaw(builder, @"IsCurrent", repeatOk && dateOk && usedIssue);
                        this.AddXmlTagRaw(builder, @"EndDate", CalculateEndDate(reader));
                        this.AddXmlTagRaw(builder, @"EndReason", @"");
                        this.AddXmlTagRaw(builder, @"EndFreeText", @"");
                        this.AddXmlTagRaw(builder, @"EndedBy", @"");
                        this.AddXmlTagRaw(builder, @"IsIssueOnly", false);
                        this.AddXmlTagRaw(builder, @"NumberOfIssues", @"0");
                        this.AddXmlTagRaw(builder, @"RemainingIssues", @"0");
                        this.AddXmlTagRaw(builder, @"DaysBetweenIssues", @"");
                        this.AddXmlTagRaw(builder, @"LastIssueDate", @"0001-01-01T00:00:00");
                        this.AddXmlTagRaw(builder, @"ReviewDate", @"0001-01-01T00:00:00");

                        builder.AppendLine("</Medication>");

                        this.AppendToConsultation(this.GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                }
            }
        }
        protected void AddRepeatMedications(OleDbConnection db, string patientId)
        {
            string repeatMedQueryString = @"SELECT 
                                auditflag, 
                                entity_id, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate,
                                read_code, 
                                drugname, 
                                dbo.PICK(category) as category, 
                                dosage, 
                                quantity, 
                                packsize,
                                until_date, 
                                num_issues, 
                                max_issues, 
                                min_days, 
                                last_issue, 
                                inactive, 
                                inpractice ";

            repeatMedQueryString +=
             @"FROM repeats
                WHERE auditflag = 1 AND master_id = ?
                ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(repeatMedQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.AppendLine(@"    <Medication>");

                        this.AddXmlTagId(builder, "Id", "39", reader, "entity_id");
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "drugname");
                        this.AddXmlTagRaw(builder, @"FreeText", @"");

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTag(builder, "Dose", reader, "dosage");
                        string quantityString = GetReaderValue(reader, "quantity") + " " + GetReaderValue(reader, "packsize");
                        this.AddXmlTagRaw(builder, @"Quantity", quantityString);

                        this.AddXmlTagRaw(builder, @"IsRepeat", @"True");

                        bool inactive = GetReaderValue(reader, "inactive").Equals("True", StringComparison.InvariantCultureIgnoreCase);
                        bool inpractice = GetReaderValue(reader, "inpractice").Equals("True", StringComparison.InvariantCultureIgnoreCase);
                        bool isCurrent = (!inactive && inpractice);

                        this.AddXmlTagRaw(builder, @"IsCurrent", isCurrent);
                        _currentRepeats.Add(GetReaderValue(reader, "entity_id"), isCurrent);

                        this.AddXmlTagDate(builder, "EndDate", reader, "until_date");
                        this.AddXmlTagRaw(builder, @"EndReason", @"");
                        this.AddXmlTagRaw(builder, @"EndFreeText", @"");
                        this.AddXmlTagRaw(builder, @"EndedBy", @"");
                        this.AddXmlTagRaw(builder, @"IsIssueOnly", false);
                        string numberOfIssues = this.GetReaderValue(reader, "num_issues");
                        if (string.IsNullOrEmpty(numberOfIssues))
                        {
                            numberOfIssues = "0";
                        }
                        this.AddXmlTagRaw(builder, @"NumberOfIssues", numberOfIssues);
                        string remainingRepeats = @"";
                        int maxIssues;
                        int numberIssues = int.Parse(numberOfIssues);
                        if (int.TryParse(GetReaderValue(reader, "max_issues"), out maxIssues))
                        {
                            remainingRepeats = (maxIssues - numberIssues).ToString();
                        }

                        if (string.IsNullOrEmpty(remainingRepeats))
                        {
                            remainingRepeats = maxIssues.ToString();
                        }
                        this.AddXmlTagRaw(builder, @"RemainingIssues", remainingRepeats);
                        this.AddXmlTag(builder, "DaysBetweenIssues", reader, "min_days");
                        this.AddXmlTagDate(builder, "LastIssueDate", reader, "last_issue");
                        this.AddXmlTagRaw(builder, @"ReviewDate", @"0001-01-01T00:00:00");

                        builder.AppendLine("    </Medication>");
                        this.AppendToConsultation(this.GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                    reader.Close();
                }
            }
        }
        protected void AddRecalls(OleDbConnection aDb, string aPatientId)
        {
            string recallQueryString = @"SELECT 
                                entity_id, 
                                consult_id, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                read_code2, 
                                read_term2, 
                                text, 
                                dbo.PICK(category) as category, 
                                recalldate ";
            recallQueryString = AddSnomedFields(recallQueryString, true, false);

            recallQueryString += @"FROM recall
                WHERE auditflag = 1 AND master_id = ?
                ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(recallQueryString, aDb))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = aPatientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append(@"<Recall>");
                        this.AddXmlTagId(builder, "Id", "62", reader, "entity_id");
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code2", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term2");
                        this.AddXmlTag(builder, "FreeText", reader, "text");

                        if (SNOMEDCapable)
                        {
                            this.AddXmlTag(builder, "MapCode", reader, "sct_id");
                            this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                        }

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTagDate(builder, "RecallDate", reader, "recalldate");

                        builder.Append(@"</Recall>");

                        this.AppendToConsultation(this.GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                }
            }
        }

        protected void AddAllergies(OleDbConnection aDb, string aPatientId)
        {
            string recallQueryString = @"SELECT 
                                entity_id, 
                                consult_id, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                read_code, 
                                read_term, 
                                text, 
                                dbo.PICK(category) as category, 
                                episode,
                                reaction ";
            recallQueryString = AddSnomedFields(recallQueryString, true, false);

            recallQueryString += @"FROM allergy
                WHERE auditflag = 1 AND master_id = ?
                ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(recallQueryString, aDb))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = aPatientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append(@"<Allergy>");
                        this.AddXmlTagId(builder, "Id", "62", reader, "entity_id");
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term");
                        this.AddXmlTag(builder, "FreeText", reader, "text");

                        if (SNOMEDCapable)
                        {
                            this.AddXmlTag(builder, "MapCode", reader, "sct_id");
                            this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                        }

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTag(builder, "Episodicity", reader, "episode");
                        this.AddXmlTag(builder, "AllergyType", reader, "reaction");
                        builder.Append(@"</Allergy>");

                        this.AppendToConsultation(this.GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                    reader.Close();

                }
            }
        }

        protected void AddReferrals(OleDbConnection db, string patientId)
        {
            string referralQueryString = @"SELECT 
                                entity_id, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                read_code, read_term, text, dbo.PICK(category) as category,
                            dbo.ORGANISATION(organisa) as org, dbo.DEPARTMENT(departmnt) as dept, dbo.PERSON(person_ref) as person, dbo.PICK(inpatient) as type, dbo.PICK(status) as status ";
            referralQueryString = AddSnomedFields(referralQueryString, false);

            referralQueryString += @"FROM referral
                WHERE auditflag = 1 AND master_id = ?
                ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(referralQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append(@"<Referral>");
                        this.AddXmlTagId(builder, "Id", "59", reader, "entity_id");
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term");
                        this.AddXmlTag(builder, "FreeText", reader, "text");

                        if (SNOMEDCapable)
                        {
                            this.AddXmlTag(builder, "MapCode", reader, "sct_id_2");
                            this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                        }

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTagRaw(builder, @"Incoming", @"False");
                        this.AddXmlTagRaw(builder, @"Recipient", GenerateRecipient(reader));
                        this.AddXmlTag(builder, "Type", reader, "type");
                        this.AddXmlTag(builder, "Sender", reader, "clinician");
                        this.AddXmlTag(builder, "Reason", reader, "read_term");
                        this.AddXmlTag(builder, "ReferralStatus", reader, "status");
                        this.AddXmlTagRaw(builder, @"Outcome", @"");
                        builder.Append(@"</Referral>");

                        this.AppendToConsultation(this.GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                    reader.Close();
                }
            }
        }
        protected void AddTestResults(OleDbConnection db, string patientId)
        {
            string testResultQueryString = @"SELECT 
                                entity_ty, 
                                entity_id, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                read_code, 
                                read_term,
                                text, 
                                dbo.PICK(category) as category, 
                                dbo.PICK(qualifier) as qualifier, 
                                num_result, 
                                dbo.PICK(measure) as measure, 
                                start_rnge, 
                                end_rnge ";
            testResultQueryString = AddSnomedFields(testResultQueryString, false);

            testResultQueryString += @"FROM test
                WHERE auditflag = 1 AND master_id = ?
                ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(testResultQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string id = GetReaderValue(reader, "entity_ty") + "." + GetReaderValue(reader, "entity_id");

                        StringBuilder builder = new StringBuilder();

                        builder.Append(@"<TestResult>");
                        this.AddXmlTagRaw(builder, "Id", @"TR." + id);
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term");
                        this.AddXmlTag(builder, "FreeText", reader, "text");
                        if (SNOMEDCapable)
                        {
                            this.AddXmlTag(builder, "MapCode", reader, "sct_id");
                            this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                        }

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTag(builder, "ResultIndicator", reader, "qualifier");
                        this.AddXmlTagRaw(builder, @"FollowUp", @"");
                        this.AddXmlTagRaw(builder, @"ReadCodeId", @id);
                        builder.AppendLine("</TestResult>");

                        builder.AppendLine(@"<ReadCode>");
                        this.AddXmlTagRaw(builder, "Id", id);
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term");
                        this.AddXmlTag(builder, "FreeText", reader, "text");
                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTag(builder, "NumericValue", reader, "num_result");
                        this.AddXmlTag(builder, "NumericUnits", reader, "measure");
                        this.AddXmlTag(builder, "NumericMinimum", reader, "start_rnge");
                        this.AddXmlTag(builder, "NumericMaximum", reader, "end_rnge");                  
                        builder.Append(@"</ReadCode>");

                        this.AppendToConsultation(GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                    reader.Close();
                }
            }
        }

        protected void AddTestRequests(OleDbConnection db, string patientId)
        {
            string testRequestQueryString = @"SELECT 
                                entity_id,  
                                consult_id,  
                                dbo.STAFF(clinician) as clinician,  
                                eventdate,  
                                _eventdate, 
                                 sysdate,  
                                read_code,  
                                read_term,
                                text,  
                                dbo.PICK(category) as category,  
                                actiondate,  
                                dbo.PICK(urgency) as urgency ";
            testRequestQueryString = AddSnomedFields(testRequestQueryString, false);

            testRequestQueryString += @"FROM request
                WHERE auditflag = 1 AND master_id = ?
                ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(testRequestQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append(@"<TestRequestHeader>");

                        this.AddXmlTagRaw(builder, "Id", @"TRH." + GetReaderValue(reader, "entity_id"));
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term");
                        this.AddXmlTag(builder, "FreeText", reader, "text");
                        if (SNOMEDCapable)
                        {
                            this.AddXmlTag(builder, "MapCode", reader, "sct_id");
                            this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                        }

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTagDate(builder, "DateForTest", reader, "actiondate");

                        this.AddXmlTagRaw(builder, "LastStatusDate", DateTime.MaxValue.ToString("yyyy-MM-ddTHH:mm:ss.0Z"));
                        this.AddXmlTagRaw(builder, @"RequestStatus", @"");

                        this.AddXmlTag(builder, "Priority", reader, "urgency");
                        this.AddXmlTagRaw(builder, @"NHS", @"");
                        this.AddXmlTagRaw(builder, @"InnoculationRisk", @"");
                        this.AddXmlTagRaw(builder, @"Fasted", @"");
                        this.AddXmlTagRaw(builder, @"Pregnant", @"");
                        builder.AppendLine(@"      <TestRequest>");

                        this.AddXmlTagRaw(builder, "Id", @"TR." + GetReaderValue(reader, "entity_id"));
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTag(builder, "Code", reader, "read_code");
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term");
                        this.AddXmlTag(builder, "FreeText", reader, "text");
                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTagRaw(builder, "LastStatusDate", DateTime.MaxValue.ToString("yyyy-MM-ddTHH:mm:ss.0Z"));

                        builder.Append(@"</TestRequest>");

                        builder.Append(@"</TestRequestHeader>");

                        this.AppendToConsultation(this.GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                    reader.Close();
                }
            }
        }

        protected void AddVaccinations(OleDbConnection db, string patientId)
        {
            string iimsQueryString = @"SELECT 
                                entity_id, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                read_code, 
                                read_term, 
                                text, 
                                dbo.PICK(category) as category, 
                                immstype ";
            iimsQueryString = AddSnomedFields(iimsQueryString, false);

            iimsQueryString +=
             @"FROM imms
                WHERE auditflag = 1 AND master_id = ?
                ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(iimsQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        StringBuilder builder = new StringBuilder();

                        builder.Append(@"<Vaccination>");
                        this.AddXmlTagId(builder, "Id", "91", reader, "entity_id");
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTagTrimmed(builder, "Code", reader, "read_code", 5);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term");
                        this.AddXmlTag(builder, "FreeText", reader, "text");

                        if (SNOMEDCapable)
                        {
                            this.AddXmlTag(builder, "MapCode", reader, "sct_id");
                            this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                        }

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTag(builder, "Contents", reader, "immstype");
                        builder.Append(@"</Vaccination>");

                        this.AppendToConsultation(GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                    reader.Close();
                }
            }
        }

        protected void AddMED3(OleDbConnection db, string patientId)
        {
            string med3QueryString = @"SELECT 
                                entity_id, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                dbo.PICK(category) as category,
                                read_code, 
                                read_term, 
                                text, 
                                med3diag, 
                                read_term2, 
                                startdate, 
                                enddate, 
                                off_for, 
                                _off_for ";
            med3QueryString = AddSnomedFields(med3QueryString, true, false);

            med3QueryString += @"FROM emed3
                WHERE auditflag = 1 AND master_id = ?
                ORDER BY eventdate";

            string dateFormat = "dd-MMM-yyyy";

            using (var readerCommand = new OleDbCommand(med3QueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        String id = "MED3." + GetReaderValue(reader, "entity_id");

                        StringBuilder builder = new StringBuilder();
                        builder.AppendLine(@"<ReadCode>");

                        string codeId = "MED3." + id;
                        this.AddXmlTagRaw(builder, "Id", codeId);
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");
                        this.AddXmlTag(builder, "Code", reader, "read_code");
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTag(builder, "Term", reader, "read_term");
                        DateTime startDate = GetReaderDate(reader, "startdate");
                        DateTime endDate = GetReaderDate(reader, "enddate");

                        if (endDate == DateTime.MaxValue)
                        {
                            DateTime temporaryEnd = startDate;

                            int monthValue;
                            if (int.TryParse(GetReaderValue(reader, "off_for"), out monthValue) && monthValue > 0)
                            {
                                temporaryEnd = temporaryEnd.AddMonths(monthValue);
                            }

                            int dayValue;
                            if (int.TryParse(GetReaderValue(reader, "_off_for"), out dayValue) && dayValue > 0)
                            {
                                temporaryEnd = temporaryEnd.AddDays(dayValue);
                            }
                            endDate = temporaryEnd;
                        }
                        this.AddXmlTagRaw(builder, @"FreeText", "Fit Note (Diagnosis: " + GetReaderValue(reader, "med3diag") + "; Duration " + startDate.ToString(dateFormat) + " - " + endDate.ToString(dateFormat) + ")");

                        if (SNOMEDCapable)
                        {
                            this.AddXmlTag(builder, "MapCode", reader, "sct_id");
                            this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                        }

                        this.AddXmlTag(builder, "Header", reader, "category");
                        this.AddXmlTagRaw(builder, @"NumericValue", @"");
                        this.AddXmlTagRaw(builder, @"NumericUnits", @"");
                        this.AddXmlTagRaw(builder, @"NumericMinimum", @"");
                        this.AddXmlTagRaw(builder, @"NumericMaximum", @"");
                        builder.AppendLine(@"</ReadCode>");

                        this.AppendToConsultation(GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                }
            }
        }

        protected void AddReadCodes(OleDbConnection db, string patientId)
        {
            string testQueryString = @"SELECT 
                                entity_id, 
                                entity_ty, 
                                consult_id, 
                                dbo.STAFF(clinician) as clinician, 
                                eventdate, 
                                _eventdate, 
                                sysdate, 
                                read_code, 
                                read_term, 
                                dbo.PICK(qualifier) as qualifier, 
                                text, 
                                dbo.PICK(category) as category,
                                num_result, 
                                dbo.PICK(measure) as measure, 
                                units, 
                                heightcm, 
                                weightkg, 
                                pulse_rate, 
                                numeric1, 
                                systolic, 
                                diastolic, 
                                cigarettes, 
                                cigars, 
                                tobacco, 
                                bmi, 
                                waist_cm ";
            testQueryString = AddSnomedFields(testQueryString, false);
            testQueryString += @"FROM clin_srch
                            WHERE auditflag = 1 AND master_id = ?
                            ORDER BY eventdate";

            using (var readerCommand = new OleDbCommand(testQueryString, db))
            {
                readerCommand.Parameters.Add("@p1", OleDbType.Integer).Value = patientId;
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    bool skipDataReader = false;
                    while (skipDataReader || reader.Read())
                    {
                        string entityType = GetReaderValue(reader, "entity_ty");
                        string entity = GetReaderValue(reader, "entity_id");
                        string code = GetReaderValue(reader, "read_code");
                        string readCode = "";

                        if (code.Length > 5)
                        {
                            readCode = code.Substring(0, 5);
                        }
                        else
                        {
                            readCode = code;
                        }

                        string term = GetReaderValue(reader, "read_term");

                        StringBuilder builder = new StringBuilder();
                        builder.AppendLine(@"<ReadCode>");

                        var idString = entityType + "." + entity;

                        if (skipDataReader)
                        {
                            idString += ".2";
                        }

                        this.AddXmlTagRaw(builder, "Id", idString);
                        this.AddXmlTag(builder, "User", reader, "clinician");
                        this.AddXmlTagDate(builder, "Date", reader, "eventdate");
                        this.AddXmlTagDatePartial(builder, "DateFormat", reader, "_eventdate");
                        this.AddXmlTagDate(builder, "DateEntered", reader, "sysdate");

                        if (entityType == "116" && term.Length == 0)
                        {
                            readCode = "934Z.";
                            term = "Computer record NOS";
                        }

                        if (entityType == "79" & skipDataReader)
                        {
                            readCode = "22K..";
                            term = "Body Mass Index";
                        }

                        if (readCode.Length > 0 && term.Length == 0)
                        {
                            term = "*** Data Not Available ***";
                        }

                        this.AddXmlTagRaw(builder, @"Code", readCode);
                        this.AddXmlTagRaw(builder, @"Scheme", @"READ2");
                        this.AddXmlTagRaw(builder, @"Term", term);

                        string qualifier = GetReaderValue(reader, "qualifier");
                        string free = GetReaderValue(reader, "text");
                        string freeText = qualifier;
                        if (qualifier.Length > 0 && free.Length > 0)
                        {
                            freeText += " : ";
                        }

                        freeText += free;
                        this.AddXmlTagRaw(builder, @"FreeText", freeText);

                        if (SNOMEDCapable)
                        {
                            this.AddXmlTag(builder, "MapCode", reader, "sct_id");
                            this.AddXmlTagRaw(builder, @"MapScheme", @"SNOMED");
                        }

                        this.AddXmlTag(builder, "Header", reader, "category");
                        if (term.Length == 0)
                        {
                            ExtractCore.Utility.RLog.Debug("Missing code & term for record with entity_ty " + entityType + " and entity_id " + entity);
                        }

                        if (entityType == "56")
                        {
                            string numericValue = GetReaderValue(reader, "systolic") + " / " + GetReaderValue(reader, "diastolic");
                            this.AddXmlTagRaw(builder, @"NumericValue", numericValue);
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"mm Hg");
                        }
                        else if (entityType == "65")
                        {
                            string numericValue = GetReaderValue(reader, "cigarettes") + " / " + GetReaderValue(reader, "cigars") + " / " + GetReaderValue(reader, "tobacco");
                            this.AddXmlTagRaw(builder, @"NumericValue", numericValue);
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"cigarettes / cigars / tobacco");
                        }
                        else if (entityType == "66")
                        {
                            this.AddXmlTag(builder, "NumericValue", reader, "units");
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"units per week");
                        }
                        else if (entityType == "80")
                        {
                            this.AddXmlTag(builder, "NumericValue", reader, "heightcm");
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"m");
                        }
                        else if (entityType == "79" && skipDataReader == false)
                        {
                            this.AddXmlTag(builder, "NumericValue", reader, "weightkg");
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"Kg");
                            skipDataReader = true;
                        }
                        else if (entityType == "79" & skipDataReader)
                        {
                            this.AddXmlTag(builder, "NumericValue", reader, "bmi");
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"");
                            skipDataReader = false;
                        }
                        else if (entityType == "422")
                        {
                            this.AddXmlTag(builder, "NumericValue", reader, "pulse_rate");
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"bpm");
                        }
                        else if (entityType == "63")
                        {
                            this.AddXmlTag(builder, "NumericValue", reader, "numeric1");
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"");
                        }
                        else if (entityType == "657")
                        {
                            this.AddXmlTag(builder, "NumericValue", reader, "waist_cm");
                            this.AddXmlTagRaw(builder, @"NumericUnits", @"cm");
                        }
                        else if (GetReaderValue(reader, "num_result").Length > 0)
                        {
                            this.AddXmlTag(builder, "NumericValue", reader, "num_result");
                            this.AddXmlTag(builder, "NumericUnits", reader, "measure");
                        }
                        else
                        {
                            this.AddXmlTagRaw(builder, @"NumericValue", @"");
                            this.AddXmlTagRaw(builder, @"NumericUnits", "");
                        }

                        this.AddXmlTagRaw(builder, @"NumericMinimum", @"");
                        this.AddXmlTagRaw(builder, @"NumericMaximum", @"");
                        builder.AppendLine(@"</ReadCode>");

                        this.AppendToConsultation(this.GetReaderValue(reader, "consult_id"), builder.ToString());
                    }
                    reader.Close();
                }
            }
        }

        private void AppendToConsultation(string consultationId, string xml)
        {
            if (this._consultations.Contains(consultationId))
            {
                ((StringBuilder)this._consultations[consultationId]).Append(xml);
            }
        }

        // Making this function async results in issues processing patients.
        public override string GetPatientXml(string id, bool demographicsOnly)
        {
            _failedColumns.Clear();
            _consultations.Clear();
            _problems.Clear();
            _currentRepeats.Clear();

            bool contCall = false;
            bool success = false;
            StringBuilder xml = new StringBuilder();
            Exception exc = null;

            Thread runner = new Thread(() => {
                OleDbConnection dataContext = Connect();

                try
                {
                    ExtractCore.Patient.User currentUser = GetCurrentUser(false);
                    if (!CheckPermission(dataContext, currentUser.Id, id))
                    {
                        if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
                        {
                            throw new VisionAccessDeniedException();
                        }
                        else
                        {
                            throw new System.ServiceModel.FaultException("VisionAccessDeniedException");
                        }
                    }

                    xml = new StringBuilder();

                    xml.Append(" <Patient>");

                    if (!AddDemographics(xml, dataContext, id))
                    {
                        if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
                        {
                            throw new VisionNoPatientsFoundException("GetPatient");
                        }
                        else
                        {
                            throw new System.ServiceModel.FaultException("VisionNoPatientsFoundException");
                        }
                    }

                    if (!demographicsOnly)
                    {
                        AddConsultations(dataContext, id);
                        AddProblems(dataContext, id);
                        AddAttachments(dataContext, id);
                        AddRepeatMedications(dataContext, id);
                        AddMedicationIssues(dataContext, id);
                        AddAllergies(dataContext, id);
                        AddRecalls(dataContext, id);
                        AddReadCodes(dataContext, id);
                        AddMED3(dataContext, id);
                        AddReferrals(dataContext, id);
                        AddTestRequests(dataContext, id);
                        AddTestResults(dataContext, id);
                        AddVaccinations(dataContext, id);
                        foreach (DictionaryEntry consultation in _consultations)
                        {
                            StringBuilder value = (StringBuilder)consultation.Value;
                            value.Append("</Consultation>");
                            xml.Append(value.ToString());
                        }
                        foreach (DictionaryEntry problem in _problems)
                        {
                            string value = (string)problem.Value;
                            xml.Append(value);
                        }
                    }
                    xml.Append("</Patient>");
                    success = true;
                    contCall = true;
                }
                catch (Exception e)
                {
                    exc = e;
                    contCall = true;
                }
            });
            runner.SetApartmentState(ApartmentState.STA);
            runner.Start();
            int time = 0;
            for (; contCall == false && time < VISION_COM_TIMEOUT; time += 100)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (time >= VISION_COM_TIMEOUT)
            {
                runner.Abort();
            }

            if (success)
            {
                return xml.ToString();
            }

            if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
            {
                throw new Exception("GetPatientXml", exc);
            }
            else
            {
                throw new System.ServiceModel.FaultException("GetPatientXml: " + exc.ToString());
            }
        }

        private string STACallWrapper(Func<string> call)
        {
            bool contCall = false;
            bool success = false;
            string xml = string.Empty;
            Exception exc = null;

            Thread runner = new Thread(() =>
            {
                try
                {
                    xml = call();

                    success = true;
                    contCall = true;
                }
                catch (Exception e)
                {
                    exc = e;
                    contCall = true;
                }
            });
            runner.SetApartmentState(ApartmentState.STA);
            runner.Start();
            int time = 0;
            for (; contCall == false && time < VISION_COM_TIMEOUT; time += 100)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (time >= VISION_COM_TIMEOUT)
            {
                runner.Abort();
            }

            if (success)
            {
                return xml;
            }

            if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
            {
                throw new Exception("GetPatientXml", exc);
            }
            else
            {
                throw new System.ServiceModel.FaultException("GetPatientXml: " + exc.ToString());
            }
        }

        public override ExtractCore.Patient.Patient GetPatient(string id, bool demographicsOnly)
        {
            ExtractCore.Patient.Extract.PatientExtract ret = new ExtractCore.Patient.Extract.PatientExtract(id, this);

            var patientExtract = GetPatientXml(id, demographicsOnly);
            ret.Inflate(patientExtract, demographicsOnly);

            foreach (var item in ret.Journal.Values)
            {
                item.Term.Value = item.Term.Value.Replace("\r\n", "").Replace("\n", "");
                item.FreeText.Value = item.FreeText.Value.Replace("\r\n", "").Replace("\n", "");
            }

            return ret;
        }

        public override ExtractCore.Patient.PatientList GetPatientList(PatientSearchOptions searchOptions)
        {
            return this.GetPatientListByDetails(searchOptions);
        }

        #region Debug Standalone Funcitons - Use this to run queries directly

        public string RunQueryRaw(string query, Func<OleDbDataReader, string> callback)
        {
            bool contCall = false;
            bool success = false;
            StringBuilder xml = new StringBuilder();

            Thread runner = new Thread(() => {
                try
                {
                    OleDbConnection dataContext = Connect();
                    using (var readerCommand = new OleDbCommand(query.ToString(), dataContext))
                    using (OleDbDataReader reader = readerCommand.ExecuteReader())
                    {
                        xml = new StringBuilder();
                        xml.Append(callback(reader));
                    }
                    contCall = true;
                    success = true;
                }
                catch (VisionConnectionException e)
                {
                    xml.Append(e.ToString());
                    contCall = true;
                }
                catch (Exception e)
                {
                    xml.Append(e.ToString());
                    contCall = true;
                }

            });
            runner.SetApartmentState(ApartmentState.STA);
            runner.Start();
            int time = 0;
            for (; contCall == false && time < VISION_COM_TIMEOUT; time += 100)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (time >= VISION_COM_TIMEOUT)
            {
                runner.Abort();
            }

            if (success)
            {
                return xml.ToString();
            }

            if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
            {
                throw new VisionNoPatientsFoundException("No results, exception: " + xml.ToString());
            }
            else
            {
                throw new System.ServiceModel.FaultException("VisionNoPatientsFoundException: No results, exception: " + xml.ToString());
            }
        }

        public string RunQuery(string query)
        {
            bool contCall = false;
            bool success = false;
            StringBuilder xml = new StringBuilder();

            Thread runner = new Thread(() => {
                try
                {
                    OleDbConnection dataContext = Connect();
                    using (var readerCommand = new OleDbCommand(query.ToString(), dataContext))
                    using (OleDbDataReader reader = readerCommand.ExecuteReader())
                    {
                        xml = new StringBuilder();
                        xml.Append(@"<Results>");
                        xml.Append(@"<Shape>");
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            xml.Append("<" + reader.GetName(i) + " />");
                        }
                        xml.Append(@"</Shape>");

                        while (reader.Read())
                        {
                            xml.Append("<Row>");

                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                var header = reader.GetName(i);
                                AddXmlTag(xml, header, reader, header);
                            }

                            xml.Append("</Row>");
                        }

                        xml.Append(@"</Results>");
                    }
                    contCall = true;
                    success = true;
                }
                catch (VisionConnectionException e)
                {
                    xml.Append(e.ToString());
                    contCall = true;
                }
                catch (Exception e)
                {
                    xml.Append(e.ToString());
                    contCall = true;
                }
            });
            runner.SetApartmentState(ApartmentState.STA);
            runner.Start();
            int time = 0;
            for (; contCall == false && time < VISION_COM_TIMEOUT; time += 100)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (time >= VISION_COM_TIMEOUT)
            {
                runner.Abort();
            }

            if (success)
            {
                return xml.ToString();
            }

            if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
            {
                 throw new VisionNoPatientsFoundException("No results, exception: " + xml.ToString());
            }
            else
            {
                 throw new System.ServiceModel.FaultException("VisionNoPatientsFoundException: No results, exception: " + xml.ToString());
            }
        }

        #endregion Debug Standalone Funcitons - Use this to run queries directly

        public override ExtractCore.Patient.PatientList GetPatientListByDetails(PatientSearchOptions searchOptions)
        {
            string sqlQueryString = @"SELECT entity_id, title, forename1, forename2, othforenam, surname, prev_name, birthsname,
                                        dob, newnhsno, chi_no, nhs_no, dbo.SEX(sex) as sex, dbo.STAFF(reg_gp) as registeredGp, 
                                        dbo.STAFF(usual_gp) as usualGp, accept, reg_status, dbo.PICK(reg_status) as regStatus
                                FROM patient
                                WHERE auditflag = 1 ";

            StringBuilder sql = new StringBuilder(sqlQueryString);
            List<ParamType> whereParameters = new List<ParamType>();

            if (!string.IsNullOrEmpty(searchOptions.Forename))
            {
                whereParameters.Add(new ParamType(new string[]{ "forename1", "forename2", "othforenam" }, searchOptions.Forename, false));
            }

            if (!string.IsNullOrEmpty(searchOptions.Surname))
            {
                whereParameters.Add(new ParamType(new string[]{ "surname" }, searchOptions.Surname, false));
            }

            if (searchOptions.DateOfBirth != DateTime.MinValue && searchOptions.DateOfBirth.Year != 9999 && searchOptions.DateOfBirth.Year != 1)
            {
                whereParameters.Add(new ParamType(new string[]{ "dob" }, searchOptions.DateOfBirth));
            }

            if (!string.IsNullOrEmpty(searchOptions.NHSNumber))
            {
                whereParameters.Add(new ParamType(new string[]{ "newnhsno", "chi_no", "nhs_no" }, searchOptions.NHSNumber, false));
            }

            if (whereParameters.Count <= 0)
            {
                ExtractCore.Utility.RLog.Log("no params");
                if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
                {
                    throw new VisionNoPatientsFoundException("Missing parameters");
                }
                else
                {
                    throw new System.ServiceModel.FaultException("VisionNoPatientsFoundException: Missing parameters");
                }
            }

            ParamType first = whereParameters.First();
            foreach (ParamType pType in whereParameters)
            {
                pType.WriteQueryString(sql, pType == first);
            }

            bool contCall = false;
            bool success = false;
            StringBuilder xml = new StringBuilder();
            var runner = new Thread(() => {
                try
                {
                    OleDbConnection dataContext = Connect();
                    using (var readerCommand = new OleDbCommand(sql.ToString(), dataContext))
                    {
                        int totalParams = 0;
                        whereParameters.ForEach(p => { totalParams += p.columnNames.Count; });
                        int currentPos = 0;
                        foreach (ParamType pType in whereParameters)
                        {
                            for (int i = 0; i < pType.columnNames.Count; i++)
                            {
                                if (pType.columnType == OleDbType.VarChar)
                                {
                                    if (pType.columnLike)
                                    {
                                        readerCommand.Parameters.Add(string.Format("@p{0}", currentPos + 1), pType.columnType).Value = pType.stringValue + "%";
                                    }
                                    else
                                    {
                                        readerCommand.Parameters.Add(string.Format("@p{0}", currentPos + 1), pType.columnType).Value = pType.stringValue;
                                    }
                                }
                                else
                                {
                                    readerCommand.Parameters.Add(string.Format("@p{0}", currentPos + 1), OleDbType.VarChar).Value = pType.dateValue.ToString("dd/MM/yyyy");
                                }
                                ++currentPos;
                            }

                        }
                        using (OleDbDataReader reader = readerCommand.ExecuteReader())
                        {
                            xml = new StringBuilder();
                            xml.Append("<PatientList>");

                            while (reader.Read())
                            {
                                BuildPatientStubXmlFromReader(xml, reader);
                            }
                            xml.Append("</PatientList>");
                        }
                    }
                    contCall = true;
                    success = true;
                }
                catch (VisionConnectionException e)
                {
                    xml.Append(e.ToString());
                    contCall = true;
                }
                catch (Exception e)
                {
                    xml.Append(e.ToString());
                    contCall = true;
                }
            });
            runner.SetApartmentState(ApartmentState.STA);
            runner.Start();
            int time = 0;
            for (; contCall == false && time < VISION_COM_TIMEOUT; time += 100)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (time >= VISION_COM_TIMEOUT)
            {
                runner.Abort();
            }

            if (success)
            {
                ExtractCore.Patient.Extract.PatientListExtract ret = new ExtractCore.Patient.Extract.PatientListExtract(xml.ToString(), this);
                ret.Inflate();
                if (ret.Count <= 0)
                {
                    if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
                    {
                        throw new VisionNoPatientsFoundException("No results");
                    }
                    else
                    {
                        throw new System.ServiceModel.FaultException("VisionNoPatientsFoundException: No Results");
                    }
                }
                return ret;
            }
            else
            {
                if (_exceptionMode == ExceptionType.ECP_EXCEPTION)
                {
                     throw new VisionNoPatientsFoundException("No results, exception: " + xml.ToString());
                }
                else
                {
                     throw new System.ServiceModel.FaultException("VisionNoPatientsFoundException: No results, exception: " + xml.ToString());
                }
            }
        }

        private DateTime GetReaderDate(OleDbDataReader reader, string columnName)
        {
            string data = GetReaderValue(reader, columnName);
            DateTime result;
            if (data.Length > 0 && DateTime.TryParseExact(data, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return DateTime.MaxValue;
        }

        private string GetReaderValue(OleDbDataReader reader, string columnName, string defaultValue = "")
        {
            string data = defaultValue;
            if (_failedColumns.ContainsKey(reader) && _failedColumns[reader].Contains(columnName))
            {
                return defaultValue;
            }
            try
            {
                data = reader[columnName].ToString().Trim();
            }
            catch (IndexOutOfRangeException)
            {
                if (!_failedColumns.ContainsKey(reader))
                {
                    _failedColumns[reader] = new System.Collections.Generic.HashSet<string>();
                }

                if (!_failedColumns[reader].Contains(columnName))
                {
                    _failedColumns[reader].Add(columnName);
                }
                ExtractCore.Utility.RLog.Debug("Registered new failed column (" + columnName + ")");
            }
            catch (Exception)
            {
                ExtractCore.Utility.RLog.Debug("Failed to read [" + columnName + "] from reader.");
            }

            return data;
        }

        private void AddXmlTagDatePartial(StringBuilder builder, string tagName, OleDbDataReader results, string columnName)
        {
            string data = GetReaderValue(results, columnName);
            int dateValue = 0;
            if (!int.TryParse(data, out dateValue))
            {
                AddXmlTagRaw(builder, tagName, "NotKnown");
            }
            else if (dateValue == 1)
            {
            }
            else if (dateValue > 1 && dateValue < 300)
            {
                AddXmlTagRaw(builder, tagName, "MonthYearOnly");
            }
            else if (dateValue > 300)
            {
                AddXmlTagRaw(builder, tagName, "YearOnly");
            }
            else
            {
                AddXmlTagRaw(builder, tagName, "NotKnown");
            }
        }

        private void AddXmlTagDate(StringBuilder builder, string tagName, OleDbDataReader reader, string columnName)
        {
            DateTime date = GetReaderDate(reader, columnName);
            this.AddXmlTagRaw(builder, tagName, date.ToString("yyyy-MM-ddTHH:mm:ss.0Z"));
        }
        private void AddXmlTagDate(StringBuilder builder, string tagName, OleDbDataReader reader, string dateColumnName, string timeColumnName)
        {
            string timeString = GetReaderValue(reader, timeColumnName);
            if (string.IsNullOrEmpty(timeString))
            {
                this.AddXmlTagDate(builder, tagName, reader, dateColumnName);
            }
            else
            {
                DateTime date;
                if (!DateTime.TryParseExact(timeString, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    return;
                }
                this.AddXmlTagRaw(builder, tagName, date.ToString("yyyy-MM-ddTHH:mm:ss.0Z"));
            }
        }
        private void AddXmlTag(StringBuilder builder, string tagName, OleDbDataReader reader, string columnName)
        {
            this.AddXmlTagRaw(builder, tagName, this.GetReaderValue(reader, columnName));
        }
        private void AddXmlTagTitled(StringBuilder builder, string tagName, OleDbDataReader reader, string columnName)
        {
            CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            TextInfo textInfo = cultureInfo.TextInfo;
            this.AddXmlTagRaw(builder, tagName, textInfo.ToTitleCase(this.GetReaderValue(reader, columnName).ToLowerInvariant()));
        }

        private void AddXmlTagId(StringBuilder builder, string tagName, string type, OleDbDataReader reader, string columnName)
        {
            this.AddXmlTagRaw(builder, tagName, type + "." + this.GetReaderValue(reader, columnName));
        }

        private void AddXmlTagTrimmed(StringBuilder builder, string tagName, OleDbDataReader reader, string columnName, int trimSize)
        {
            string value = GetReaderValue(reader, columnName);
            if (value.Length > trimSize)
            {
                value = value.Substring(0, trimSize);
            }

            AddXmlTagRaw(builder, tagName, value);
        }

        private void AddXmlTagRaw(StringBuilder builder, string tagName, bool value)
        {
            AddXmlTagRaw(builder, tagName, value ? "true" : "false");
        }

        private void AddXmlTagRaw(StringBuilder builder, string tagName, string value)
        {
            builder.Append(@"<" + tagName);

            if (value.Length == 0)
            {
                builder.Append(@" />");
            }
            else
            {
                builder.Append(@">" + SecurityElement.Escape(value) + "</" + tagName + ">\r\n");
            }
        }

        public override ExtractCore.Clinical.Practice GetPracticeDetails()
        {
            string practiceQuery = @"SELECT         practice.practnum as practnum,
                                            practice.name as name,
                                            newadd.house_name as add1a,
                                            newadd.house_no as add1b,
                                            newadd.road_name as add2,
                                            newadd.local_name as add3,
                                            newadd.town_name as add4,
                                            newadd.county_nam as add5,
                                            newadd.postcode as add6
                                    FROM practice
                                    LEFT JOIN newadd on practice.entity_id = newadd.master_id
                                    WHERE practice.auditflag = 1 
                                    AND newadd.auditflag = 1 
                                    AND practice.category = 'PRA001'";
            try
            {
                var conn = Connect();
                using (var readerCommand = new OleDbCommand(practiceQuery, conn))
                using (OleDbDataReader reader = readerCommand.ExecuteReader())
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(@"<Practice>");

                    if (reader.Read())
                    {
                        builder.Append(@"<Address>");
                        AddXmlTag(builder, "HouseName", reader, "add1a");
                        AddXmlTag(builder, "HouseNo", reader, "add1b");
                        AddXmlTag(builder, "Road", reader, "add2");
                        AddXmlTag(builder, "Village", reader, "add3");
                        AddXmlTag(builder, "Town", reader, "add4");
                        AddXmlTag(builder, "County", reader, "add5");
                        AddXmlTag(builder, "PostCode", reader, "add6");
                        builder.Append(@"</Address>");
                        builder.Append(@"<Surgery>");
                        AddXmlTag(builder, "Name", reader, "name");
                        AddXmlTag(builder, "Id", reader, "practnum");
                        builder.Append(@"</Surgery>");
                    }
                    builder.Append(@"</Practice>");

                    reader.Close();
                    ExtractCore.Clinical.Practice ret = new ExtractCore.Clinical.PracticeExtract(builder.ToString());
                    ret.Inflate();
                    return ret;
                }
            }
            catch (VisionConnectionException)
            {
                return null;
            }
        }

        [ExtractCore.Utility.LogData("BuildUserXmlFromReader")]
        private void BuildUserXmlFromReader(StringBuilder builder, OleDbDataReader reader)
        {
            builder.Append(@"<User>");
            this.AddXmlTag(builder, "Id", reader, "staff_id");

            string name = this.GetReaderValue(reader, "name");
            name = name.Trim();
            string[] splitName = name.Split(' ');
            if (splitName.Length > 1 && VISION_TITLES.Contains(splitName[0]))
            {
                name = name.Substring(splitName[0].Length, name.Length - splitName[0].Length);
                AddXmlTagRaw(builder, "Title", splitName[0]);
            }

            try
            {
                if (splitName.Length > 2)
                {
                    AddXmlTagRaw(builder, "Surname", splitName[splitName.Length - 1]);

                    string secondName = splitName[splitName.Length - 1];
                    int lastIndex = name.LastIndexOf(secondName);

                    if (lastIndex != -1 && lastIndex < name.Length)
                    {
                        name = name.Substring(0, lastIndex);
                    }
                }
            }
            catch (Exception e)
            {
                ExtractCore.Utility.RLog.Debug("Exception: " + e.ToString());
                AddXmlTagRaw(builder, "Surname", string.Empty);
            }

            if (string.IsNullOrEmpty(name))
            {
                name = GetReaderValue(reader, "forename1");
            }
            AddXmlTagRaw(builder, "Firstname", name);

            this.AddXmlTag(builder, "Username", reader, "login_name");
            this.AddXmlTag(builder, "Password", reader, "password");
            this.AddXmlTag(builder, "Role", reader, "role");

            string role = this.GetReaderValue(reader, "role");
            this.AddXmlTagRaw(builder, "IsAdmin", this.VISION_ADMIN_ROLES.Contains(role));

            builder.Append(@"</User>");
        }

        private void AppendDemographicsXml(StringBuilder builder, OleDbDataReader results)
        { 
            CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            TextInfo textInfo = cultureInfo.TextInfo;
            string forename2 = this.GetReaderValue(results, "forename2").Trim();
            string otherf = this.GetReaderValue(results, "othforenam").Trim();
            string middlenames = textInfo.ToTitleCase((forename2 + " " + otherf).ToLower());

            this.AddXmlTagTitled(builder, "Title", results, "title");
            this.AddXmlTagTitled(builder, "Firstname", results, "forename1");
            this.AddXmlTagRaw(builder, "Middlenames", middlenames);
            this.AddXmlTagTitled(builder, "Surname", results, "surname");
            this.AddXmlTagTitled(builder, "Alias", results, "birthsname");
            this.AddXmlTagTitled(builder, "PreviousNames", results, "prev_name");
            this.AddXmlTagDate(builder, "DOB", results, "dob");
            string nhsnumber = this.GetReaderValue(results, "newnhsno");
            if (string.IsNullOrEmpty(nhsnumber))
            {
                nhsnumber = this.GetReaderValue(results, "chi_no");
            }
            if (string.IsNullOrEmpty(nhsnumber))
            {
                nhsnumber = this.GetReaderValue(results, "nhs_no");
            }
            this.AddXmlTagRaw(builder, "NHSNumber", nhsnumber);
            string sex = this.GetReaderValue(results, "sex");
            if (sex.Length > 1)
            {
                sex = sex.Substring(0, 1);
            }
            this.AddXmlTagRaw(builder, "Sex", sex);
        }

        private void BuildPatientStubXmlFromReader(StringBuilder builder, OleDbDataReader reader)
        {         
            builder.Append(@"<Patient>");
            builder.Append(@"<Demographics>");
            this.AddXmlTag(builder, "ID", reader, "entity_id");

            this.AddXmlTag(builder, "UsualGp", reader, "usualGp");
            this.AddXmlTag(builder, "RegisteredGp", reader, "registeredGp");
            this.AddXmlTag(builder, "RegistrationDate", reader, "accept");
            this.AddXmlTagRaw(builder, @"IsRegistered", GetReaderValue(reader, "reg_status") == "REG002" ? "Yes" : "No");
            this.AddXmlTag(builder, "RestrationStatus", reader, "regStatus");

            this.AppendDemographicsXml(builder, reader);
          
            builder.Append(@"</Demographics>");
            builder.Append(@"</Patient>");
        }
        private string GetResultsShape(OleDbDataReader results)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("*****");
            for (int i = results.FieldCount, j = 0; j < i; j++)
            {
                builder.AppendLine(results.GetName(j));
            }
            builder.AppendLine("*****");
            return builder.ToString();
        }

        private void DumpResultsShape(OleDbDataReader results)
        {

        }

        public override ExtractCore.Patient.UserList GetUsers()
        {
            string query = @"
                SELECT 
                    staff.forename1,
                    user.entity_id, 
                    user.staff_id, 
                    user.login_name, 
                    user.password,
                    dbo.STAFF(user.staff_id) as name,
                    dbo.PICK(staff.role) as role
                FROM 
                    user,
                    staff
                WHERE 
                    user.auditflag = 1 AND
                    staff.auditflag = 1 AND
                    user.inactive = 0 AND
                    user.staff_id = staff.entity_id";

            StringBuilder xml = null;

            bool contCall = false;
            bool success = false;
            Thread runner = new Thread(() => {
                try
                {
                    OleDbConnection dataContext = Connect();
                    using (var readerCommand = new OleDbCommand(query, dataContext))
                    using (OleDbDataReader reader = readerCommand.ExecuteReader())
                    {
                        xml = new StringBuilder();
                        xml.Append(@"<UserList>");
                        while (reader.Read())
                        {
                            this.DumpResultsShape(reader);
                            this.BuildUserXmlFromReader(xml, reader);
                        }
                        xml.Append("</UserList>");
                    }

                    contCall = true;
                    success = true;
                }
                catch (VisionConnectionException x)
                {
                    xml = new StringBuilder();
                    xml.Append(x.ToString());
                    contCall = true;
                }
            });
            runner.SetApartmentState(ApartmentState.STA);
            runner.Start();

            int time = 0;
            for (; contCall == false && time < VISION_COM_TIMEOUT; time += 100)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (time >= VISION_COM_TIMEOUT)
            {
                runner.Abort();
            }

            if (success)
            {
                ExtractCore.Patient.UserList ret = new ExtractCore.Patient.Extract.UserListExtract();
                ret.Inflate(xml.ToString());
                return ret;
            }

            return null;
        }

        #endregion

        #region Session and Writeback


        public override bool IsLoggedIn()
        {
            return _currentStatus.HasFlag(ClientStatus.SHARED);
        }

        public override bool Login()
        {
            if (_api.Login() == VisionWrapper.VisionWrapper.VisionLoginResult.VISION_LOGIN_SUCCESS)
            {
                CheckSnomedCapable();
                return true;
            }

            return false;
        }

        public override bool Writeback(string patientId, string xml, string attachmentDir)
        {
            TryInitApi();
            if (_api == null)
            {
                return false;
            }

            VisionFilingResult status = _api.FileDataDirect(patientId, xml);
            if (status.HasFlag(VisionFilingResult.FILED))
            {
                    return true;
            }

            return false;
        }

        #endregion
    }
}
