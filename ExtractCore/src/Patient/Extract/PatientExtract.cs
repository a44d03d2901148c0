/*
 * Builds a patient from an exported XML record. Parse reads demographics first and then, unless
 * only demographics are wanted, inflates each clinical list with its Extract item type. Finally it
 * links items that refer to each other by id. The Extract items collect raw id lists during
 * inflation, and the Connect methods resolve those ids against the patient's dictionaries, so they
 * must run after every list is filled. Linking also prunes lists: issues leave the medication list
 * and nested problems leave the problem list.
 */
using System;
using Extract.Patient.Exceptions;
using System.Xml;
using System.Collections.Generic;
using ExtractCore.Utility;
using System.Linq;
using System.Runtime.InteropServices;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient clinical record.
    /// </summary>
    [ComVisible(true)]
    public class PatientExtract : Patient
    {
        /// <summary>
        /// Initialise with an id and its undelying clinical system.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="clinicalSystem"></param>
        public PatientExtract(String id, ClinicalSystem clinicalSystem = null)
            : base(id, clinicalSystem)
        {
        }

        /// <summary>
        /// These status strings count as registered, and IsRegistered compares against them with
        /// exact, case-sensitive equality, so "Permanent" matches but "permanent" does not.
        /// </summary>
        private static readonly String[] RegistrationTypes = new string[] { "Registered", "Regular", "Permanent" };

        /// <inheritdoc />
        public override bool IsRegistered()
        {
            return RegistrationTypes.Contains(RegistrationStatus());
        }

        #region Methods

        /// <inheritdoc />
        public override void Parse(XmlNode node, Boolean demographicsOnly)
        {
            // Get demographics root
            XmlNode demographics = node.SelectSingleNode("//Patient/Demographics");
            // The XPath starts with //, so it searches the whole document that owns node and takes
            // the first Demographics element under any Patient element.
            if (demographics == null)
            {
                // A missing Demographics element stops the parse before any field is set.
                throw new PatientParseException("Missing demographics node");
            }

            // Demographics are read before the clinical lists, so Id and EarliestEntryDate are
            // already set when the later steps run.
            ParseDemographics(demographics);

            // With demographicsOnly, the clinical lists stay unfilled and none of the linking
            // below runs.
            if (demographicsOnly)
            {
                /* Only need demographics */
                return;
            }

            // Get clinical data root
            XmlNode root = node.SelectSingleNode("//Patient");

            // Get clinical data
            _consultations.Inflate(this, typeof(ConsultationExtract), root, "Consultation");
            _problems.Inflate(this, typeof(ProblemExtract), root, "Problem");
            _alerts.Inflate(this, typeof(AlertExtract), root, "Alert", true);
            _allergies.Inflate(this, typeof(AllergyExtract), root, "Allergy", true);
            _attachments.Inflate(this, typeof(AttachmentExtract), root, "Attachment", true);
            // Issues and repeats are inflated together into one medication list, and
            // ConnectMedicationIssues separates them later.
            _medications.Inflate(this, typeof(MedicationExtract), root, "Medication", true);
            // Read codes must be inflated before ConnectTestResultReadCodes, which looks up result
            // ids in this list.
            _readCodes.Inflate(this, typeof(ReadCodeExtract), root, "ReadCode", true);
            _recalls.Inflate(this, typeof(RecallExtract), root, "Recall", true);
            _referrals.Inflate(this, typeof(ReferralExtract), root, "Referral", true);
            _testRequestHeaders.Inflate(this, typeof(TestRequestHeaderExtract), root, "TestRequestHeader", true);
            _testResults.Inflate(this, typeof(TestResultExtract), root, "TestResult", true);
            _vaccinations.Inflate(this, typeof(VaccinationExtract), root, "Vaccination", true);
            // Note: This uses ItemList because there is no InstructionList
            new ItemList<Instruction>().Inflate(this, typeof(InstructionExtract), root, "Instruction", true);
            // AddEarliestEntryDate is called only when the value read from demographics is still
            // DateTime.MinValue, and only after all lists are inflated.
            if (EarliestEntryDate == DateTime.MinValue)
            {
                AddEarliestEntryDate();
            }

            // Issue linking removes linked issues from the medication list, so after Parse that
            // list holds no linked issues.
            ConnectMedicationIssues();
            // Care plans resolve instruction ids through the journal only.
            ConnectCarePlansInstructions();
            // Problem linking also removes problems that are listed as items of another problem.
            ConnectProblemItems();
            ConnectTestResultReadCodes();

            UpdateUnlinkedStatus();
        }

        /// <summary>
        /// Parse demographics xml
        /// </summary>
        /// <param name="node"></param>
        protected void ParseDemographics(XmlNode node)
        {
            // The ID element replaces the id passed to the constructor.
            Id = Utility.Xml.GetValue(node, "ID");
            Title = Utility.Xml.GetRedactableValue(node, "Title");
            Firstname = Utility.Xml.GetRedactableValue(node, "Firstname");
            Middlenames = Utility.Xml.GetRedactableValue(node, "Middlenames");
            Surname = Utility.Xml.GetRedactableValue(node, "Surname");
            Alias = Utility.Xml.GetRedactableValue(node, "Alias");
            PreviousNames = Utility.Xml.GetRedactableValue(node, "PreviousNames");
            DOB = Utility.Xml.GetDate(node, "DOB");
            NHSNumber = Utility.Xml.GetRedactableValue(node, "NHSNumber");
            Sex = Utility.Xml.GetValue(node, "Sex");
            _address.HouseName = Utility.Xml.GetRedactableValue(node, "Address/HouseName");
            _address.HouseNo = Utility.Xml.GetRedactableValue(node, "Address/HouseNo");
            _address.Road = Utility.Xml.GetRedactableValue(node, "Address/Road");
            _address.Village = Utility.Xml.GetRedactableValue(node, "Address/Village");
            _address.Town = Utility.Xml.GetRedactableValue(node, "Address/Town");
            _address.County = Utility.Xml.GetRedactableValue(node, "Address/County");
            _address.PostCode = Utility.Xml.GetRedactableValue(node, "Address/PostCode");
            Email = Utility.Xml.GetRedactableValue(node, "Email");
            TelephoneNumHome = Utility.Xml.GetRedactableValue(node, "TelephoneNumHome");
            TelephoneNumMobile = Utility.Xml.GetRedactableValue(node, "TelephoneNumMobile");
            TelephoneNumWork = Utility.Xml.GetRedactableValue(node, "TelephoneNumWork");
            UsualGp = Utility.Xml.GetValue(node, "UsualGp");
            RegisteredGp = Utility.Xml.GetValue(node, "RegisteredGp");
            RegistrationDate = Utility.Xml.GetDate(node, "RegistrationDate");
            // The status is kept as the raw exported string, with no normalisation of case or
            // spacing.
            _registrationstatus = Utility.Xml.GetValue(node, "RegistrationStatus");
            // Parse compares this value against DateTime.MinValue to decide whether
            // AddEarliestEntryDate runs.
            EarliestEntryDate = Utility.Xml.GetDate(node, "EarliestEntryDate");
            EarliestDateEntered = Utility.Xml.GetDate(node, "EarliestDateEntered");
        }

        /// <summary>
        /// Connect any medication repeats with their corresponding issues and vice-versa.
        /// </summary>
        protected void ConnectMedicationIssues()
        {
            // For each medication...
            foreach (Medication i in _medications.Dictionary().Values)
            {
                // This is an exact type check, so only direct MedicationExtract instances have
                // their IssueIds read and a subclass would be skipped.
                if (i.GetType() == typeof(MedicationExtract))
                {
                    MedicationExtract pMedication = (MedicationExtract)i;
                    // Get issue ids
                    foreach (String s in pMedication.IssueIds)
                    {
                        // Does an issue with this id exist?
                        if (_medications.Dictionary().ContainsKey(s))
                        {
                            // Have an issue and a repeat - connect
                            Medication lIssue = _medications.Dictionary()[s];
                            // For example, a repeat R with IssueIds [A, B] and medications {R, A,
                            // B, C} ends with A and B in _issues, each with RepeatId R and listed
                            // in R.Issues. Ids that are not in the medication list are ignored.
                            _issues.Add(lIssue);
                            lIssue.RepeatId = pMedication.Id;
                            pMedication.Issues.Add(lIssue);
                        }
                    }
                }
            }

            // Issues are removed only after the loop above has finished enumerating the medication
            // dictionary, which leaves the example with {R, C}.
            foreach (Medication i in _issues.Dictionary().Values)
            {
                _medications.Dictionary().Remove(i.Id);
            }
        }

        /// <summary>
        /// Connect test results with any read codes the system has failed to detect.
        /// </summary>
        protected void ConnectTestResultReadCodes()
        {
            // For each test result...
            foreach (TestResult i in _testResults.Dictionary().Values)
            {
                // Each result id is looked up among the patient's top-level read codes, and ids
                // with no match are skipped.
                foreach (String s in i.ResultIds)
                {
                    // Result read code corresponds to a top level read code (not part of a test
                    // request)...
                    if (_readCodes.Dictionary().ContainsKey(s))
                    {
                        i.Results.Add(_readCodes.Dictionary()[s]);
                    }
                }
            }
        }

        /// <summary>
        /// Connect any instructions with the care plans they are part of.
        /// </summary>
        protected void ConnectCarePlansInstructions()
        {
            // Instruction ids are resolved against the whole journal, keyed by item id.
            Dictionary<String, Item> lpItems = _journal.Dictionary();

            // Connect care plans to instructions
            foreach (CarePlan p in _carePlans.Dictionary().Values)
            {
                // Every care plan must be a CarePlanExtract, otherwise this cast throws
                // InvalidCastException.
                foreach (String s in ((CarePlanExtract)p).InstructionIds)
                {
                    if (lpItems.ContainsKey(s))
                    {
                        // The journal item with a matching id must be an Instruction, otherwise
                        // the cast throws.
                        p.Instructions.Add((Instruction)lpItems[s]);
                    }
                }
            }

        }

        /// <summary>
        /// Connect any problems with the letters and events that compose them.
        /// </summary>
        protected void ConnectProblemItems()
        {
            // Ids of nested problems are gathered here and removed only after the problem
            // dictionary has been enumerated.
            List<String> lRemoveIds = new List<String>();
            Dictionary<String, Item> lpItems = _journal.Dictionary();

            // Connect problems with their item ids
            foreach (Problem p in _problems.Dictionary().Values)
            {
                if (p.GetType() == typeof(ProblemExtract))
                {
                    foreach (String s in ((ProblemExtract)p).ItemIds)
                    {
                        // Journal item corresponding to item id
                        if (lpItems.ContainsKey(s))
                        {
                            p.Items.Add(lpItems[s]);
                            // For example, if problem P lists item ids [Q, L] and Q is a
                            // ProblemExtract, both Q and L join P.Items and Q is queued for
                            // removal, so Q survives only inside P.
                            if (lpItems[s].GetType() == typeof(ProblemExtract))
                            {
                                lRemoveIds.Add(lpItems[s].Id);
                            }
                        }
                    }
                }
            }
            /* Remove problems if they belong to other problems */
            foreach (String s in lRemoveIds)
            {
                // This removes nested problems from the problem list only and leaves the journal
                // untouched.
                _problems.Dictionary().Remove(s);
            }
        }

        #endregion

    }
}
