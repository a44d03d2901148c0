/*
 * Parses SystmOne XML for patients: a search response becomes a list of patients with demographics
 * only, and a full record becomes demographics plus clinical items. The static helpers here are
 * shared by the item classes for the common id, user, date, code and problem-link fields. A full
 * parse first inflates every event, which fills the journal and typed lists, and then links
 * problems, test results and care plans to their items by id, so the linking has to follow
 * inflation.
 */
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using System;
using System.Xml;
using System.Collections.Generic;

namespace Extract.Patient.SystmOne
{
    public class PatientListSystmOne : PatientList
    {
        public PatientListSystmOne(string xml, ClinicalSystem system)
            : base(xml, system) { }

        public override void Inflate()
        {
            // Each search result needs a pseudonymous number or, failing that, an NHS number; the
            // id keeps a PSN or NHS prefix and results with neither are skipped, e.g. no
            // PseudoNumber with NHSNumber 123 gives "NHS123".
            foreach (XmlNode node in Xml.ParseDocument(_xml).SelectNodes("ClientIntegrationResponse/Response/Result"))
            {
                string id = "PSN" + Xml.GetValue(node, "Identity/PseudoNumber");
                if (id.Length <= 3)
                {
                    id = "NHS" + Xml.GetValue(node, "Identity/NHSNumber");
                }
                if (id.Length > 3)
                {
                    PatientSystmOne patient = new PatientSystmOne(id, _system);
                    patient.ParseSearchResponse(node);
                    this.Add(patient);
                }
            }
        }
    }

    public class PatientSystmOne : ExtractCore.Patient.Patient
    {
        public PatientSystmOne(string id, ClinicalSystem system) : base(id, system) { }

        /// <summary>
        /// GMS is reported as Regular; any other status is returned unchanged.
        /// </summary>
        public override string RegistrationStatus()
        {
            switch (_registrationstatus)
            {
                case "GMS":
                    return "Regular";
                default:
                    return _registrationstatus;
            }
        }

        public override bool IsRegistered()
        {
            // Checks the mapped status, so a raw GMS registration counts as registered.
            switch (RegistrationStatus())
            {
                case "Regular":
                    return true;
                case "Registered":
                    return true;
                case "Permanent":
                    return true;
                default:
                    return false;
            }
        }

        private void ParseDemographics(XmlNode node)
        {
            Title.Value = ExtractCore.Utility.Xml.GetValue(node, "Title");
            Firstname.Value = ExtractCore.Utility.Xml.GetValue(node, "FirstName");
            Middlenames.Value = ExtractCore.Utility.Xml.GetValue(node, "MiddleNames");
            Surname.Value = ExtractCore.Utility.Xml.GetValue(node, "Surname");
            Alias.Value = ExtractCore.Utility.Xml.GetValue(node, "KnownAs");
            DOB = ExtractCore.Utility.Xml.GetDate(node, "DateOfBirth");

            // The NHS number is looked for beside the demographics node, then inside it, and
            // finally taken from an NHS-prefixed id, e.g. "NHS123" gives "123".
            NHSNumber.Value = ExtractCore.Utility.Xml.GetValue(node, "../Identity/NHSNumber");
            if (string.IsNullOrEmpty(NHSNumber.Value))
            {
                NHSNumber.Value = ExtractCore.Utility.Xml.GetValue(node, "Identity/NHSNumber");
                if (string.IsNullOrEmpty(NHSNumber.Value) && Id.StartsWith("NHS"))
                {
                    NHSNumber.Value = Id.Replace("NHS", "");
                }
            }
            Sex = ExtractCore.Utility.Xml.GetValue(node, "Sex");

            RegisteredGp = ExtractCore.Utility.Xml.GetValue(node, "RegisteredGp");
            UsualGp = ExtractCore.Utility.Xml.GetValue(node, "UsualGPUserName");
            RegistrationDate = ExtractCore.Utility.Xml.GetDate(node, "CareStartDate");
            _registrationstatus = ExtractCore.Utility.Xml.GetValue(node, "RegistrationType");

            TelephoneNumHome.Value = ExtractCore.Utility.Xml.GetValue(node, "HomeTelephone");
            TelephoneNumWork.Value = ExtractCore.Utility.Xml.GetValue(node, "WorkTelephone");
            TelephoneNumMobile.Value = ExtractCore.Utility.Xml.GetValue(node, "MobileTelephone");
            Email.Value = ExtractCore.Utility.Xml.GetValue(node, "EmailAddress");
            _address.HouseName.Value = ExtractCore.Utility.Xml.GetValue(node, "Address/HouseName");
            _address.HouseNo.Value = ExtractCore.Utility.Xml.GetValue(node, "Address/HouseNumber");
            _address.Road.Value = ExtractCore.Utility.Xml.GetValue(node, "Address/Road");
            _address.Village.Value = ExtractCore.Utility.Xml.GetValue(node, "Address/Locality");
            _address.Town.Value = ExtractCore.Utility.Xml.GetValue(node, "Address/Town");
            _address.County.Value = ExtractCore.Utility.Xml.GetValue(node, "Address/County");
            _address.PostCode.Value = ExtractCore.Utility.Xml.GetValue(node, "Address/Postcode");
        }

        /// <summary>
        /// Only records each LinkedProblemUID text on the item; ConnectProblems later resolves
        /// these ids against the patient's problems.
        /// </summary>
        public static void ParseProblemLinkages(Item item, XmlNode node)
        {
            foreach (XmlNode problemLinkNode in node.SelectNodes("LinkedProblemUID"))
            {
                item.ProblemLinkIds.Add(problemLinkNode.InnerText);
            }
        }

        public void ParseSearchResponse(XmlNode node)
        {
            ParseDemographics(node);
        }

        /// <summary>
        /// Gives the item a new GUID and takes its user and date from the parent element, the
        /// enclosing event; DateEntered is set from the same Date value.
        /// </summary>
        public static void InflateBasicDetails(Item item, XmlNode node)
        {
            item.Id = Guid.NewGuid().ToString();
            item.User.Value = Clinical.SystmOne.ExtractUser(ExtractCore.Utility.Xml.GetValue(node, @"../@DoneBy"));
            item.Date.Value = ExtractCore.Utility.Xml.GetDate(node, @"../@DateTime");
            item.DateEntered = item.Date;
        }

        /// <summary>
        /// Reads code, term and scheme from the Code element's attributes and flattens line breaks
        /// in the free text to spaces.
        /// </summary>
        public static void InflateCodeDetails(Item item, XmlNode node)
        {
            item.Code.Value = ExtractCore.Utility.Xml.GetValue(node, "Code/@Code");
            item.Term.Value = ExtractCore.Utility.Xml.GetValue(node, "Code/@Term");
            item.Scheme = ExtractCore.Utility.Xml.GetValue(node, "Code/@Scheme");
            item.FreeText.Value = ExtractCore.Utility.Xml.GetValue(node, "FreeText").Replace("\r\n", " ").Replace("\n", " "); // Simplify freetext
        }

        public override void Parse(XmlNode node, bool demographicsOnly)
        {
            // The // path searches the whole document, not only below node; a missing demographics
            // node aborts the parse with an exception.
            XmlNode demoNode = node.SelectSingleNode("//Response/Demographics");
            if (demoNode == null)
            {
                throw new ExtractCore.Clinical.SystmOneParseException("Missing demographics node");
            }

            this.ParseDemographics(demoNode);
            if (!demographicsOnly)
            {
                // Each Event under Clinical is inflated as a consultation, filling the journal and
                // typed lists that the three linking steps below read, so they must run after this
                // call.
                _consultations.Inflate(this, typeof(ConsultationSystmOne), node.SelectSingleNode("//Response/Clinical"), "Event");
                ConnectProblems();
                ConnectTestResults();
                ConnectCarePlans();

                UpdateUnlinkedStatus();
            }
        }

        /// <summary>
        /// Collates problem linkages
        /// </summary>
        private void ConnectProblems()
        {
            // Adds each journal item to every problem whose id it lists; ids with no matching
            // problem are ignored, and one item can join several problems.
            foreach (Item item in Journal.Dictionary().Values)
            {
                foreach (string problemId in item.ProblemLinkIds)
                {
                    if (Problems.Dictionary().ContainsKey(problemId))
                    {
                        Problems.Dictionary()[problemId].Items.Add(item);
                    }
                }
            }
        }

        private void ConnectTestResults()
        {
            // Attaches to each test result the read codes named by its ResultIds; ids not found
            // among the read codes are ignored.
            foreach (TestResult tr in TestResults.Dictionary().Values)
            {
                foreach (string resultId in tr.ResultIds)
                {
                    if (ReadCodes.Dictionary().ContainsKey(resultId))
                    {
                        tr.Results.Add(ReadCodes.Dictionary()[resultId]);
                    }
                }
            }
        }

        private void ConnectCarePlans()
        {
            foreach (Item item in Journal.Dictionary().Values)
            {
                // Only items whose exact type is InstructionSystmOne are checked; those with an
                // empty care plan id or an id of no known plan stay unlinked.
                if (item.GetType() == typeof(InstructionSystmOne))
                {
                    Instruction instruction = (Instruction)item;
                    string carePlanId = instruction.CarePlanId;
                    if (!string.IsNullOrEmpty(carePlanId) && CarePlans.Dictionary().ContainsKey(carePlanId))
                    {
                        CarePlans.Dictionary()[carePlanId].Instructions.Add(instruction);
                    }
                }
            }
        }
    }
}
