using System;
using System.Xml;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace Extract.Patient.SystmOne
{
    /// <summary>
    /// A SystmOne problem.
    /// </summary>
    public class ProblemSystmOne : Problem
    {
        /// <summary>
        /// Inflate the SystmOne problem.
        /// </summary>
        /// <param name="patient">Patient object.</param>
        /// <param name="node">XML node from which to inflate.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            // Parse generic and coded details of item
            PatientSystmOne.InflateBasicDetails(this, node);
            // Coded details are parsed before the problem fields so that values set below, such as
            // the identifier, are the ones that stand.
            PatientSystmOne.InflateCodeDetails(this, node);
            
            // Parse and assign problem specific values
            _id = Xml.GetValue(node, "ProblemUID");
            
            // A missing or empty start date is handled by Xml.GetDate with its third argument
            // false; the problem is still added to the patient.
            _startDate.Value = Xml.GetDate(node, "StartDate", false);
            // MinValue marks "no end date" and is what makes the problem current below.
            _endDate.Value = DateTime.MinValue;
            // EndDate takes priority over ProblemEndDate; the second is read only when the first
            // is absent or empty.
            if (Xml.HasNode(node, "EndDate")
                && !string.IsNullOrEmpty(Xml.GetValue(node, "EndDate")))
            {
                _endDate.Value = Xml.GetDate(node, "EndDate", false);
            }
            else if (Xml.HasNode(node, "ProblemEndDate")
                && !string.IsNullOrEmpty(Xml.GetValue(node, "ProblemEndDate")))
            {
                _endDate.Value = Xml.GetDate(node, "ProblemEndDate", false);
            }
            // A problem is current when it has no end date or ends in the future, so a problem
            // ending next month still counts as current today.
            if (_endDate.Value == DateTime.MinValue || _endDate.Value > DateTime.Now)
            {
                _isCurrent = true;
            }
            else
            {
                _isCurrent = false;
            }

            // Both "Major" and "Chronic" severities are treated as major; any other value,
            // including an empty one, gives a minor problem.
            _isMajor = Xml.GetValue(node, "ProblemSeverity") == "Major" || Xml.GetValue(node, "ProblemSeverity") == "Chronic";

            // Add the item to the lists of items and problems respectively
            patient.Journal.Add(this);
            // The problem goes into both the journal and the problem list, so removing it later
            // means removing it from both.
            patient.Problems.Add(this);
        }
    }
    /// <summary>
    /// A SystmOne coded event.
    /// </summary>
    public class ReadCodeSystmOne : ReadCode
    {
        /// <summary>
        /// Inflate the object with XmlNode.
        /// </summary>
        /// <param name="patient">Patient to add event to.</param>
        /// <param name="node">XmlNode to inflate the object with.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);
            PatientSystmOne.InflateCodeDetails(this, node);
            
            // Only events of this type have a numeric value and units
            _numericValue.Value = Xml.GetValue(node, "Value");
            _numericUnits.Value = Xml.GetValue(node, "Units");
            // A value of exactly "0.0" with no units is treated as no value at all, so "0.0" with
            // units "mmol/L" is kept but a bare "0.0" is cleared.
            if (_numericValue.Value == "0.0" && string.IsNullOrEmpty(_numericUnits.Value))
            {
                _numericValue.Value = string.Empty;
            }
            
            // Linkages are parsed only after the value and units are set, so the event is complete
            // before it is tied to its problems.
            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.ReadCodes.Add(this);
        }
    }
    /// <summary>
    /// A SystmOne recall.
    /// </summary>
    public class RecallSystmOne : Recall
    {
        /// <summary>
        /// Inflate the SystmOne recall.
        /// </summary>
        /// <param name="patient">Patient object.</param>
        /// <param name="node">XML node from which to inflate.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);

            // The recall term comes from the Type element rather than from a coded term.
            _term.Value = Xml.GetValue(node, "Type");
            _freeText.Value = Xml.GetValue(node, "FreeText");
            // The recall date is read with the same date handling as the problem start date.
            _recallDate.Value = Xml.GetDate(node, "RecallDate", false);

            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Recalls.Add(this);
        }
    }
    /// <summary>
    /// A referral.
    /// </summary>
    public class ReferralSystmOne : Referral
    {
        /// <summary>
        /// Inflate the SystmOne referral.
        /// </summary>
        /// <param name="patient">Patient object.</param>
        /// <param name="node">XML node from which to inflate.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);

            // The identifier comes from ReferralUID and not from the basic details, so it
            // overrides any identifier set by InflateBasicDetails.
            _id = Xml.GetValue(node, "ReferralUID");
            // Referral could be outgoing or incoming
            if (node.Name == "ReferralIn")
            { // Incoming
                _incoming = true;
                // Only incoming referrals read a ReferralDate here; outgoing referrals keep
                // whatever date InflateBasicDetails set.
                _date.Value = Xml.GetDate(node, "ReferralDate", false);
                // Incoming referrals take their recipient from Service and their sender from
                // ReferralSource, not from Recipient and Sender.
                _recipient.Value = Xml.GetValue(node, "Service");
                _sender.Value = Xml.GetValue(node, "ReferralSource");
            }
            else
            { // Outgoing
                _incoming = false;
                _recipient.Value = Xml.GetValue(node, "Recipient");
                _sender.Value = Xml.GetValue(node, "Sender");
            }
            
            _type.Value = Xml.GetValue(node, "Type");
            _reason.Value = Xml.GetValue(node, "Reason");
            _referralStatus.Value = Xml.GetValue(node, "Status");
            _outcome.Value = Xml.GetValue(node, "Outcome");
            
            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Referrals.Add(this); 
        }
    }
    /// <summary>
    /// A relationship.
    /// </summary>
    public class RelationshipSystmOne : ExtractCore.Patient.Relationship
    {
        /// <summary>
        /// Inflate the SystmOne relationship.
        /// </summary>
        /// <param name="patient">Patient object.</param>
        /// <param name="node">XML node from which to inflate.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);

            // Names are joined with single spaces even when parts are missing, so a person with no
            // middle names gives "Jane  Smith" with two spaces.
            _term.Value = Xml.GetValue(node, "FirstName") + " " +
                          Xml.GetValue(node, "MiddleNames") + " " +
                          Xml.GetValue(node, "Surname");

            _freeText.Value = Xml.GetValue(node, "Description");

            _type.Value = Xml.GetValue(node, "Type");
            _telephone.Value = Xml.GetValue(node, "Telephone");
            
            // Address parts are read from child paths under Address; a missing Address element
            // leaves every part empty.
            _address.HouseName.Value = Xml.GetValue(node, "Address/HouseName");
            _address.HouseNo.Value = Xml.GetValue(node, "Address/HouseNumber");
            _address.Road.Value = Xml.GetValue(node, "Address/Road");
            _address.Town.Value = Xml.GetValue(node, "Address/Town");
            _address.County.Value = Xml.GetValue(node, "Address/County");
            _address.PostCode.Value = Xml.GetValue(node, "Address/Postcode");
            
            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Relationships.Add(this);
        }
    }
    /// <summary>
    /// A SystmOne test result.
    /// </summary>
    public class TestResultSystmOne : TestResult
    {
        /// <summary>
        /// Inflate the SystmOne test result.
        /// </summary>
        /// <param name="patient">Patient object.</param>
        /// <param name="node">XML node from which to inflate.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            // The user comes from the DoneBy attribute of the parent element, because the result
            // node itself does not carry it.
            _user.Value = Clinical.SystmOne.ExtractUser(Xml.GetValue(node, "../@DoneBy"));
            // A new GUID is used as the identifier, so the same result parsed twice gets two
            // different identifiers.
            _id = System.Guid.NewGuid().ToString();
            _date.Value = Xml.GetDate(node, "IssueDate", false);
            // The entered date is the same object as the issue date.
            _dateEntered = _date;
            _term.Value = Xml.GetValue(node, "BatteryHeaders");
            _freeText.Value = Xml.GetValue(node, "Comments");
            _resultIndicator.Value = Xml.GetValue(node, "Result");
            // Only the first matching follow-up action is taken.
            _followUp.Value = Xml.GetValue(node, "FollowUpActions/FollupAction/Action");
            // Every ReadCode child is collected in document order; duplicates are kept.
            foreach (XmlNode read2Code in node.SelectNodes("ReadCode"))
            {
                _resultIds.Add(read2Code.InnerText);
            }
            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.TestResults.Add(this);
        }
    }
    /// <summary>
    /// A list of users.
    /// </summary>
    public class UserListSystmOne : UserList
    {
        /// <summary>
        /// Inflate the user list from an XML document.
        /// </summary>
        /// <param name="xml">XML document.</param>
        override public void Inflate(string xml)
        {
            // Users are taken from every User element at any depth in the document.
            XmlDocument xmlDoc = Xml.ParseDocument(xml, "");
            foreach (XmlNode userNode in xmlDoc.SelectNodes("//User"))
            {
                UserSystmOne user = new UserSystmOne();
                user.Inflate(userNode);
                this.Add(user);
            }
        }
    }
    /// <summary>
    /// A SystmOne user.
    /// </summary>
    public class UserSystmOne : User
    {
        /// <summary>
        /// InFlate the SystmOne user.
        /// </summary>
        /// <param name="node">XML node from which to inflate.</param>
        override public void Inflate(XmlNode node)
        {
            _username = Xml.GetValue(node, "UserName");
            // The password is always blanked, whatever the XML holds.
            _password = string.Empty;
            _id = System.Guid.NewGuid().ToString();
            _firstname = Xml.GetValue(node, "FirstName");
            _title = Xml.GetValue(node, "Title");
            _surname = Xml.GetValue(node, "Surname");
            _role = Xml.GetValue(node, "Role");
            XmlNode accessNode = node.SelectSingleNode("AccessRights");
            if (accessNode != null)
            {
                foreach (XmlNode access in accessNode.SelectNodes("Access"))
                {
                    // A user is an administrator if any Access entry equals "System
                    // Administrator", ignoring case; no entry ever clears the flag.
                    if(access.InnerText.Equals("System Administrator", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        _isAdmin = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A vaccination.
    /// </summary>
    public class VaccinationSystmOne : ExtractCore.Patient.Vaccination
    {
        /// <summary>
        /// Inflate the SystmOne vaccination.
        /// </summary>
        /// <param name="patient">Patient object.</param>
        /// <param name="node">XML node from which to inflate.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);

            _term.Value = Xml.GetValue(node, "Name");
            // The free text always has the "Batch:" and "Dose:" labels, even when the values are
            // empty, for example "Batch: , Dose: ".
            _freeText.Value = "Batch: " + Xml.GetValue(node, "BatchNumber") + 
                              ", Dose: " + Xml.GetValue(node, "Dosage");
            _contents.Value = Xml.GetValue(node, "Contents");

            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Vaccinations.Add(this);
        }
    }

    /// <summary>
    /// An allergy.
    /// </summary>
    public class AllergySystmOne : ExtractCore.Patient.Allergy
    {
        /// <summary>
        /// Inflate the object with XmlNode.
        /// </summary>
        /// <param name="patient">Patient to add event to.</param>
        /// <param name="node">XmlNode to inflate the object with.</param>
        override public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientSystmOne.InflateBasicDetails(this, node);
            PatientSystmOne.InflateCodeDetails(this, node);

            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Allergies.Add(this);
        }

        /// <summary>
        /// Check a read2 code to see if it is an allergy.
        /// <para>https://systems.hscic.gov.uk/data/infostandards/standards/ccdsapprovedreadcodesvers1r9xlsx.zip</para>
        /// </summary>
        /// <param name="readCode">Code to test.</param>
        /// <returns>True if it is an allergy code, false otherwise.</returns>
        public static bool IsAllergy(string readCode)
        {
            // Codes are matched by prefix; SN5 counts except for SN55, SN56 and SN57, so "SN53" is
            // an allergy but "SN551" is not.
            return readCode.StartsWith("TJ") // Allergies, Hypersensitivities and adverse reactions (for Drugs)
                            || readCode.StartsWith("14L") // MEDICINE SENSITIVITY
                            || readCode.StartsWith("14M") // SENSITIVITY TO FOOD
                            || (readCode.StartsWith("SN5") && !readCode.StartsWith("SN55") && !readCode.StartsWith("SN56") && !readCode.StartsWith("SN57")) // OTHER SENSITIVITY
                            || readCode.StartsWith("U60") // Allergic reactions, not elsewhere classified
                            || readCode.StartsWith("ZV14") // [V] Allergy status
                            || readCode.StartsWith("ZVu6M") // [V] Cat allergy
                            || readCode.StartsWith("ZVu6N") // [V] Pollen allergy
                            || readCode.StartsWith("ZVu6P"); // [V] House dust mite allergy
        }
    }
}
