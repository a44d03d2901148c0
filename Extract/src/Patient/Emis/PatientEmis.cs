using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using ExtractCore.Utility;
using ExtractCore.Patient;
using ExtractCore.Clinical;
using Extract.Clinical;

namespace Extract.Patient.Emis
{
    // Inside the namespace, so that it wins over the namespace Extract.Utility.
    using Utility = ExtractCore.Utility;

    public class PatientEmis : ExtractCore.Patient.Patient
    {
        #region Properties

        // Whether the patient record data is being read from the PCS database
        protected bool _fromPCS = false;
        public bool FromPCS { get { return _fromPCS; } set { _fromPCS = value; } }

        protected ItemList<LocationTypeEmis> _locationTypes = new ItemList<LocationTypeEmis>();
        protected ItemList<LocationEmis> _locations = new ItemList<LocationEmis>();
        protected ItemList<PersonEmis> _persons = new ItemList<PersonEmis>();

        #endregion

        public PatientEmis(string id, ExtractCore.ClinicalSystem system) : base(id, system)
        {
            if (system is PCS)
            {
                _fromPCS = true;
            }
        }

        /// <summary>
        /// Build the patient record object from an xml string, e.g. <MedicalRecord>.
        /// </summary>
        /// <param name="xml">The xml string to inflate with.</param>
        /// <param name="demographicsOnly">Whether just the demographics should be loaded.</param>
        public override void Inflate(string xml, bool demographicsOnly)
        {
            _xml = xml;

            // Records read from PCS: escape ampersands, turn @ into non-breaking
            // spaces and strip <c> tags before parsing
            if (_fromPCS)
            {
                // Escape only ampersands that do not already start an entity, so existing
                // entities such as "&amp;" or "&lt;" are left as they are.
                _xml = Regex.Replace(_xml, "&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", "&amp;")
                    .Replace("@", "&#160;")
                    .Replace("<c>", "")
                    .Replace("&lt;c&gt;", "");
            }

            // The default namespace is supplied so the unprefixed paths used below, such as
            // "//MedicalRecord/...", resolve against this document.
            XmlDocument doc = Utility.Xml.ParseDocument(_xml, "xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"");
            Parse(doc, demographicsOnly);
            _inflated = true;
        }

        public override void Inflate()
        {
        }

        #region ParsePatient

        /// <summary>
        /// Parses a MedicalRecord XML node and builds the patient based on the nodes found.
        /// </summary>
        /// <param name="node">The XML node to parse.</param>
        /// <param name="demographicsOnly">Whether to parse all child nodes or just the demographics element.</param>
        public override void Parse(XmlNode node, bool demographicsOnly)
        {
            // Save the root for later
            XmlNode rootNode = node.SelectSingleNode(".");

            // Demographics are read in both modes; everything after this is skipped when only
            // demographics are wanted.
            ParseMedicalRecord(node);

            if (!demographicsOnly)
            {
                // Locations, location types and people must be loaded before anything calls
                // LookupPerson or LookupLocation, or those lookups return an empty string.
                _locationTypes.Inflate(this, typeof(LocationTypeEmis), node.SelectSingleNode("//MedicalRecord/LocationTypeList"), "LocationType");
                _locations.Inflate(this, typeof(LocationEmis), node.SelectSingleNode("//MedicalRecord/LocationList"), "Location");
                _persons.Inflate(this, typeof(PersonEmis), node.SelectSingleNode("//MedicalRecord/PeopleList"), "Person");

                UsualGp = LookupPerson(Utility.Xml.GetValue(node, "//MedicalRecord/Registration/UsualGpID/RefID"));
                RegisteredGp = LookupPerson(Utility.Xml.GetValue(node, "//MedicalRecord/Registration/RegisteredGpID/RefID"));
                RegistrationDate = Utility.Xml.GetDate(node, "//MedicalRecord/Registration/DateAdded");
                // GetDate yields DateTime.MinValue when DateAdded is absent, so the current status
                // date is used instead.
                if (RegistrationDate == DateTime.MinValue)
                {
                    RegistrationDate = Utility.Xml.GetDate(node, "//MedicalRecord/RegistrationStatus/CurrentStatus/StatusDate");
                }

                _consultations.Inflate(this, typeof(ConsultationEmis), node.SelectSingleNode("//MedicalRecord/ConsultationList"), "Consultation");
                _alerts.Inflate(this, typeof(AlertEmis), node.SelectSingleNode("//MedicalRecord/AlertList"), "Alert", true);
                // Events with EventType 10 are alerts and those with 11 are allergies; the
                // read-code filter below excludes 10, 11 and 13 so that no event lands in two
                // lists.
                _alerts.Inflate(this, typeof(AlertEmis), node.SelectSingleNode("//MedicalRecord/EventList"), "Event[EventType=10]", true);
                _allergies.Inflate(this, typeof(AllergyEmis), node.SelectSingleNode("//MedicalRecord/AllergyList"), "Allergy", true);
                _allergies.Inflate(this, typeof(AllergyEmis), node.SelectSingleNode("//MedicalRecord/EventList"), "Event[EventType=11]", true);
                _attachments.Inflate(this, typeof(AttachmentEmis), node.SelectSingleNode("//MedicalRecord/AttachmentList"), "Attachment");
                _medications.Inflate(this, typeof(MedicationEmis), node.SelectSingleNode("//MedicalRecord/MedicationList"), "Medication", true);
                _issues.Inflate(this, typeof(MedicationEmis), node.SelectSingleNode("//MedicalRecord/IssueList"), "Issue", true);
                _readCodes.Inflate(this, typeof(ReadCodeEmis), node.SelectSingleNode("//MedicalRecord/EventList"), "Event[EventType!=10 and EventType!=11 and EventType!=13]", true);
                _recalls.Inflate(this, typeof(RecallEmis), node.SelectSingleNode("//MedicalRecord/DiaryList"), "Diary", true);
                _referrals.Inflate(this, typeof(ReferralEmis), node.SelectSingleNode("//MedicalRecord/ReferralList"), "Referral", true);
                _testResults.Inflate(this, typeof(TestResultEmis),
                    node.SelectSingleNode("//MedicalRecord/InvestigationList"), "Investigation", true);
                // Add pathology reports too
                _testResults.Inflate(this, typeof(TestResultEmis), node.SelectSingleNode("//MedicalRecord/EDIPathologyReportList"),
                    "PathologyReport/SpecimenList/Specimen/EDIInvestigationList/EDIInvestigation", true);
                _testRequestHeaders.Inflate(this, typeof(TestRequestHeaderEmis), node.SelectSingleNode("//MedicalRecord/TestRequestHeaderList"), "TestRequestHeader", true);
                _vaccinations.Inflate(this, typeof(VaccinationEmis), node.SelectSingleNode("//MedicalRecord/EventList"), "Event[EventType=13]", true);

                // Runs only after every list is filled, because it needs all the entries.
                AddEarliestEntryDate();

                // The linking steps run after all lists are built, since consultations, problems
                // and events can appear in any order in the XML. AddProblemsToConsultations relies
                // on ConnectConsultationEvents having already filled consultation items.
                ConnectConsultationEvents(rootNode);
                ConnectProblems();
                AddProblemsToConsultations();
                ConnectMedicationIssues();
                UpdateUnlinkedStatus();
            }
        }

        #region Problem/Consultation connections

        /// <summary>
        /// Consultations can't have LinkLists (like events etc. can) in EMIS' schema
        /// so must be triangulated. Each event has an optional ConsultationID/RefID which can map back to the
        /// particular Consultation (which has no knowledge of the child). Consultations appear
        /// in the XML either before or after the listed events, however, so we need to build
        /// (or search) the Consultation list dictionary after everything has been built.
        /// </summary>
        private void ConnectConsultationEvents(XmlNode rootNode)
        {
            // Only events without their own RefID are taken. The consultation id is read three
            // levels up, from the Consultation element that encloses the event's list.
            foreach (XmlNode eventNode in rootNode.SelectNodes("//Event[not(RefID)]"))
            {
                string childId = Utility.Xml.GetValue(eventNode, "DBID");
                string parentId = Utility.Xml.GetValue(eventNode, "../../../RefID");
                Consultation parentConsultation = null;
                Item childEvent = null;
                // If either the consultation id or the event DBID is not found, the event is
                // silently left unlinked.
                if (Consultations.Dictionary().TryGetValue(parentId, out parentConsultation) &&
                    Journal.Dictionary().TryGetValue(childId, out childEvent))
                    parentConsultation.Items.Add(childEvent);
            }
        }

        /// <summary>
        /// Add links between items and problems. Item objects can link to other items,
        /// but in its own Xml, Problem is considered as in its own section. This gets
        /// around that problem.
        /// </summary>
        private void ConnectProblems()
        {
            foreach (Item i in Journal.Dictionary().Values)
            {
                foreach (string linkedId in i.ProblemLinkIds)
                {
                    Problem problem = null;
                    // Problem ids carry a "P" prefix (see ProblemEmis), so the linked item id has
                    // to be prefixed before the lookup.
                    if (Problems.Dictionary().TryGetValue("P" + linkedId, out problem))
                        problem.Items.Add(i);
                }
            }
        }

        /// <summary>
        /// Problems could contain child events, like consultations, but there is no way
        /// to establish how when building the Patient object from the initial XML 
        /// document. Until this point, each event may have the optional problem 
        /// linkages in ParseProblemLinkages, which adds a LinkID to each event. This
        /// way we can be sure the problem has been built.
        /// </summary>
        private void AddProblemsToConsultations()
        {
            foreach (Consultation consultation in Consultations.Dictionary().Values)
            {
                // Problems are collected first and added afterwards, because adding to
                // consultation.Items while enumerating its dictionary would invalidate the
                // enumerator.
                List<Problem> problems = new List<Problem>();
                foreach (Item item in consultation.Items.Dictionary().Values)
                {
                    Problem problem = null;
                    // A problem's id is "P" plus the id of the item that holds it, so an item
                    // inside a consultation maps straight to its problem.
                    if (Problems.Dictionary().TryGetValue("P" + item.Id, out problem))
                        problems.Add(problem);
                }
                foreach (Problem problem in problems)
                {
                    consultation.Items.Add(problem);
                }
            }
        }

        private void ConnectMedicationIssues()
        {
            foreach (Medication issue in Issues.Dictionary().Values)
            {
                string repeatId = issue.RepeatId;
                // An empty RepeatId marks an issue that does not belong to a repeat medication; it
                // is left unlinked.
                if (repeatId.Length > 0)
                {
                    Medication repeat = null;
                    if (Medications.Dictionary().TryGetValue(repeatId, out repeat))
                    {
                        repeat.Issues.Add(issue);
                        ++repeat.NumberOfIssues.Value;
                        // An issue takes the current flag of its repeat, so every issue of a
                        // repeat shows the same status.
                        issue.IsCurrent = repeat.IsCurrent;
                    }
                }
            }
        }

        #endregion

        #region Helper functions

        // LocationType
        public string LookupLocationType(string id)
        {
            // An unknown or empty id gives String.Empty rather than throwing.
            if (_locationTypes.Dictionary().ContainsKey(id))
                // Need to call ToString() to hide the redacted value property
                return _locationTypes.Dictionary()[id].ToString();
            return String.Empty;
        }

        // Location
        public string LookupLocation(string id)
        {
            if (_locations.Dictionary().ContainsKey(id))
                // Need to call ToString() to hide the redacted value property
                return _locations.Dictionary()[id].ToString();
            return String.Empty;
        }

        // Person
        public string LookupPerson(string id)
        {
            if (_persons.Dictionary().ContainsKey(id))
                // Need to call ToString() to hide the redacted value property
                return _persons.Dictionary()[id].ToString();
            return String.Empty;
        }

        /// <summary>
        /// Builds a problem for each Problem element of the item's node and
        /// records the problem links found in its ProblemLinkList.
        /// </summary>
        /// <param name="item">Item the node belongs to</param>
        /// <param name="node">Node to parse for problems and links</param>
        public void ParseProblemLinkages(Item item, XmlNode node)
        {
            foreach (XmlNode problemNode in node.SelectNodes("Problem"))
            {
                ProblemEmis problem = new ProblemEmis();
                // The item's own node is passed, not problemNode, because ProblemEmis.Inflate
                // reads the paths "Problem/..." relative to the item node. Any Problem child
                // therefore builds a problem from the first Problem element.
                problem.Inflate(this, node, item);
            }
            foreach (XmlNode linkNode in node.SelectNodes("ProblemLinkList/Link"))
            {
                string linkType = Utility.Xml.GetValue(linkNode, "LinkType");
                // A link with LinkType "1" or no LinkType is not recorded as a problem link, and
                // neither is a link that points back to the item itself.
                if (!String.IsNullOrEmpty(linkType) && linkType != "1")
                {
                    string targetId = Utility.Xml.GetValue(linkNode, "Target/RefID");
                    if (!String.IsNullOrEmpty(targetId) && targetId != item.Id)
                    {
                        item.ProblemLinkIds.Add(targetId);
                    }
                }
            }
        }

        /// <summary>
        /// Helper function to extract PatientEmis-specific basic information from
        /// a Xml node. This covers the basic information already covered by the
        /// Item class, but is augmented by the specific details location in the
        /// BasicDetailsGrp node only found in an EMIS patient's record.
        /// </summary>
        /// <param name="item">Item to update with basic details</param>
        /// <param name="node">Node to parse for details</param>
        public void InflateBasicDate(Item item, XmlNode node)
        {
            // A missing DatePart reads as a value outside 1 to 3, so the date is treated as full.
            item.Date.Value = Utility.Xml.GetDate(node, "AssignedDate", "AssignedTime");
            item.DateEntered.Value = Utility.Xml.GetDate(node, "OriginalAuthor/SystemDate");
            switch (Utility.Xml.GetInt(node, "DatePart"))
            {
                case 1:
                    item.DateFormat = DateFormat.Day;
                    break;
                case 2:
                    item.DateFormat = DateFormat.Month;
                    break;
                case 3:
                    item.DateFormat = DateFormat.Year;
                    break;
                default:
                    item.DateFormat = DateFormat.Full;
                    break;
            }
            // With no assigned date, the entered date is used. This assigns the same object rather
            // than copying its value.
            if (item.Date.Value == DateTime.MinValue)
            {
                item.Date = item.DateEntered;
            }
        }

        public void InflateBasicDetails(Item item, XmlNode node)
        {
            item.User.Value = LookupPerson(Utility.Xml.GetValue(node, "AuthorID/RefID"));
            InflateBasicDate(item, node);
            item.Code.Value = Utility.Xml.GetValue(node, "Code/Value");
            item.Scheme = Utility.Xml.GetValue(node, "Code/Scheme");
            item.MapCode.Value = Utility.Xml.GetValue(node, "Code/MapCode");
            item.MapScheme.Value = Utility.Xml.GetValue(node, "Code/MapScheme");
            item.Term.Value = Utility.Xml.GetValue(node, "DisplayTerm");
            if (String.IsNullOrEmpty(item.Term.Value))
                item.Term.Value = Utility.Xml.GetValue(node, "TermID/Term");
            // CleanText is applied after the TermID fallback, so both sources lose their line
            // breaks.
            item.Term.Value = CleanText(item.Term.Value);

            // Only populate TermIDCode etc. if the parent and term node differ
            XmlNode parent = node.SelectSingleNode("Code");
            XmlNode child = node.SelectSingleNode("TermID");
            bool setTermId = true;
            // When Code and TermID hold identical XML, the TermId fields stay unset so the same
            // code is not stored twice.
            if (parent != null && child != null && parent.InnerXml == child.InnerXml)
            {
                setTermId = false;
            }
            if (setTermId)
            {
                item.TermIdTerm.Value = Utility.Xml.GetValue(node, "TermID/Term");
                item.TermIdCode.Value = Utility.Xml.GetValue(node, "TermID/Value");
                item.TermIdScheme.Value = Utility.Xml.GetValue(node, "TermID/Scheme");
                item.TermIdMapCode.Value = Utility.Xml.GetValue(node, "TermID/MapCode");
                item.TermIdMapScheme.Value = Utility.Xml.GetValue(node, "TermID/MapScheme");
            }

            item.FreeText.Value = Utility.Xml.GetValue(node, "DescriptiveText");
            item.FreeText.Value = CleanText(item.FreeText.Value);
            item.Header.Value = Utility.Xml.GetValue(node, "../Header/Term");
        }

        /// <summary>
        /// An help function to remove carriage returns which break multi-line/multi-event displays (e.g. QoF reports).
        /// </summary>
        /// <param name="input">The text with possible newline/carriage returns inside.</param>
        /// <returns>Text without any newline/carriage returns.</returns>
        internal static string CleanText(string input)
        {
            // CRLF is replaced before a lone LF or CR, so "a\r\nb" becomes "a b" rather than "a
            // b". The input must not be null.
            return input.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Replace("<c>", "").Replace("<C>", "")
                .Replace("&lt;c&gt;", "").Replace("&lt;C&gt;", "");
        }

        #endregion

        #region Parsers

        /// <summary>
        /// helper function to parse the patient enclosed in the <MedicalRecord> tag
        /// </summary>
        /// <param name="node"></param>
        private void ParseMedicalRecord(XmlNode node)
        {
            XmlNode registration = node.SelectSingleNode("//Registration");
            if (registration != null)
            {
                ParseRegistration(registration);
            }

            XmlNode registrationstatus = node.SelectSingleNode("//RegistrationStatus");
            if (registrationstatus != null && _registrationstatus != "-1")
            {
                // ParseRegistrationStatus runs after ParseRegistration and overwrites its status,
                // unless the patient was already marked deceased from Dead or DateOfDeath.
                ParseRegistrationStatus(registrationstatus);
            }
        }

        /// <summary>
        /// Parses a Patient element node, part of a PatientList element node
        /// (for a multiple-patient search). This is different to the full
        /// patient record, as this is build from a Patient v2.1. WSDL schema
        /// element, whereas the full patient record is build from the
        /// MedicalRecord v2.1 element. Included in this object are all the 
        /// XML tags returned *within* the Patient element.
        /// </summary>
        /// <param name="system">The system associated with the record.</param>
        /// <param name="node">The node containing the Patient element.</param>
        /// <returns>A Patient object built from the XML node.</returns>
        public static ExtractCore.Patient.Patient ParseSearchStub(ExtractCore.ClinicalSystem system, XmlNode node)
        {
            string id = Utility.Xml.GetValue(node, "DBID");
            // A search result without a DBID cannot be identified, so it is rejected with an
            // exception rather than added.
            if (String.IsNullOrEmpty(id))
            {
                throw new EmisPatientMissingXmlTag("DBID");
            }

            PatientEmis p = new PatientEmis(id, system);
            p.Title = Utility.Xml.GetRedactableValue(node, "Title");
            p.Firstname = Utility.Xml.GetRedactableValue(node, "FirstNames");
            p.Alias = Utility.Xml.GetRedactableValue(node, "CallingName");
            p.PreviousNames = Utility.Xml.GetRedactableValue(node, "PreviousNames");
            p.Surname = Utility.Xml.GetRedactableValue(node, "FamilyName");
            if (String.IsNullOrEmpty(p.Surname.Value))
            {
                p.Surname = Utility.Xml.GetRedactableValue(node, "Surname");
            }
            p.Title = Utility.Xml.GetRedactableValue(node, "Title");
            p.DOB = Utility.Xml.GetDate(node, "DateOfBirth");
            p.NHSNumber = Utility.Xml.GetRedactableValue(node, "NhsNumber");
            if (String.IsNullOrEmpty(p.NHSNumber.Value))
            {
                p.NHSNumber = Utility.Xml.GetRedactableValue(node, "NHSNumber");
            }
            // Split the firstname up: Firstname remains Firstname, but Middlenames
            // are moved out and joined together.
            string[] firstnames = p.Firstname.Value.Split(new[] { ' ' }, 2);
            p.Firstname.Value = firstnames.First();
            if (firstnames.Length == 2)
                p.Middlenames.Value = firstnames.Last();

            return p;
        }

        /// <summary>
        /// Parses a Registration XML node, found in a MedicalRecord XML node. This
        /// differs from ParseSearchStub as this is the full blown info about a 
        /// patient, and is built from the MedicalRecord v2.1 WSDL node, not the
        /// Patient v2.1 node from a search.
        /// </summary>
        /// <param name="node">The node containing the Registration element.</param>
        private void ParseRegistration(XmlNode node)
        {
            // An id given to the constructor wins over the RefID in the Registration element.
            if (String.IsNullOrEmpty(Id))
            {
                Id = Utility.Xml.GetValue(node, "RefID");
            }
            DOB = Utility.Xml.GetDate(node, "DateOfBirth");
            Sex = Utility.Xml.GetValue(node, "Sex");
            Firstname = Utility.Xml.GetRedactableValue(node, "FirstNames");
            Alias = Utility.Xml.GetRedactableValue(node, "CallingName");
            PreviousNames = Utility.Xml.GetRedactableValue(node, "PreviousNames");
            Surname = Utility.Xml.GetRedactableValue(node, "FamilyName");
            if (String.IsNullOrEmpty(Surname.Value))
            {
                Surname = Utility.Xml.GetRedactableValue(node, "Surname");
            }
            Title = Utility.Xml.GetRedactableValue(node, "Title");
            NHSNumber = Utility.Xml.GetRedactableValue(node, "NhsNumber");
            if (String.IsNullOrEmpty(NHSNumber.Value))
            {
                NHSNumber = Utility.Xml.GetRedactableValue(node, "NHSNumber");
            }

            // Split the firstname up: Firstname remains Firstname, but Middlenames
            // are moved out and joined together.
            string[] firstnames = Firstname.Value.Split(new[] { ' ' }, 2);
            Firstname.Value = firstnames.First();
            if (firstnames.Length == 2)
                Middlenames.Value = firstnames.Last();

            TelephoneNumHome = Utility.Xml.GetRedactableValue(node, "HomeTelephone");
            TelephoneNumMobile = Utility.Xml.GetRedactableValue(node, "Mobile");
            TelephoneNumWork = Utility.Xml.GetRedactableValue(node, "WorkTelephone");
            Email = Utility.Xml.GetRedactableValue(node, "Email");
            XmlNode address = node.SelectSingleNode("Address");
            if (address != null)
            {
                ParseAddress(address);
            }
            // A patient is marked deceased by either the Dead flag being 1 or a date of death
            // being present.
            if (Utility.Xml.GetInt(node, "Dead") == 1)
            {
                _registrationstatus = "-1";
            }
            if (_registrationstatus != "-1" &&
                Utility.Xml.GetDate(node, "DateOfDeath") != DateTime.MinValue)
            {
                _registrationstatus = "-1";
            }
        }

        /// <summary>
        /// Helper function to Parse an Address XML element, found in
        /// a Registration element.
        /// </summary>
        /// <param name="node">The Address node to parse.</param>
        private void ParseAddress(XmlNode node)
        {
            _address.HouseName.Value = Utility.Xml.GetValue(node, "houseNameFlat");
            _address.Road.Value = Utility.Xml.GetValue(node, "Street");
            _address.Village.Value = Utility.Xml.GetValue(node, "Village");
            _address.Town.Value = Utility.Xml.GetValue(node, "Town");
            _address.County.Value = Utility.Xml.GetValue(node, "County");
            _address.PostCode.Value = Utility.Xml.GetValue(node, "PostCode");
        }

        private void ParseRegistrationStatus(XmlNode node)
        {
            _registrationstatus = Utility.Xml.GetValue(node, "CurrentStatus/PatientType/Value");
        }

        public override bool IsRegistered()
        {
            // Only the "Regular" status code counts as registered. A deceased patient's "-1" never
            // counts.
            return _registrationstatus == "4";
        }

        public override string RegistrationStatus()
        {
            switch (_registrationstatus)
            {
                case "-1":
                    return "Deceased";
                case "1":
                    return "Emergency";
                case "2":
                    return "Immediate";
                case "3":
                    return "Private";
                case "4":
                    return "Regular";
                case "5":
                    return "Temporary";
                default:
                    // Any code not listed here, including an empty one, reports as "User defined".
                    return "User defined";
            }
        }
        #endregion

        #endregion
     }
}
