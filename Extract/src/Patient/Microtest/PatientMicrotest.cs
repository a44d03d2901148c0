using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;

namespace Extract.Patient.Microtest
{
    /// <summary>
    /// A TPP Microtest patient.
    /// </summary>
    public class PatientMicrotest : ExtractCore.Patient.Patient
    {
        /// <summary>
        /// Encounters parsed so far, keyed by their identifier; a later encounter with the same
        /// identifier replaces an earlier one.
        /// </summary>
        private Dictionary<string, ReadCodeMicrotest> _encounters = new Dictionary<string, ReadCodeMicrotest>();

        /// <summary>
        /// Constructor for Microtest patient
        /// </summary>
        /// <param name="id">The unique TPP patient ID</param>
        /// <param name="system">TPP Microtest</param>
        public PatientMicrotest(string id, ClinicalSystem system) : base(id, system)
        {
            Id = id;
            _system = system;
        }

        /// <summary>
        /// Parse the item from the details received from a PatientSearch_TCP command.
        /// </summary>
        /// <param name="node">Node that represents the item.</param>
        public void InflateStub(XmlNode node)
        {
            NHSNumber.Value = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "nhsNo");
            Title.Value = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "title");
            Firstname.Value = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "forenames1");
            Middlenames.Value = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "forenames2");
            Surname.Value = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "surname");
            // The dob attribute is required in yyyy-MM-dd form; a missing attribute or another
            // format throws instead of being skipped.
            DOB = DateTime.ParseExact(node.Attributes["dob"].Value.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            _registrationstatus = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "regTypes");
            _address = new Address();
            _address.Road.Value = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "firstLineOfAddress");
            _address.PostCode.Value = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "postcode");
        }
        
        /// <summary>
        /// Parse the item from the details received from a PATIENT_DETAILS command.
        /// </summary>
        /// <param name="xmlDoc">Document that holds the item.</param>
        public void InflateRegistration(XmlDocument xmlDoc)
        {
            // Without a patient element the existing demographics are left as they are.
            XmlNode demographicsNode = xmlDoc.SelectSingleNode("//patient");
            if (demographicsNode == null)
            {
                return;
            }
            Title.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "title");
            Surname.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "surname");
            Firstname.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "forenames1");
            Middlenames.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "forenames2");

            string dob = ExtractCore.Utility.Xml.GetValue(demographicsNode, "dob");
            // The date of birth must be in yyyy-MM-dd form, for example "1970-01-31", or parsing
            // throws.
            DOB = DateTime.ParseExact(dob, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            _sex = ExtractCore.Utility.Xml.GetValue(demographicsNode, "sex");
            NHSNumber.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "nhs");
            _address = new Address();
            _address.HouseName.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "housename");
            _address.Road.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "roadname");
            _address.Village.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "locality");
            _address.Town.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "post_town");
            _address.County.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "county");
            _address.PostCode.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "postcode");

            _telephoneNumHome.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "telephone1");
            _telephoneNumMobile.Value = ExtractCore.Utility.Xml.GetValue(demographicsNode, "telephone2");
            _usualgp = ExtractCore.Utility.Xml.GetValue(demographicsNode, "usual_gp");
            _registeredgp = ExtractCore.Utility.Xml.GetValue(demographicsNode, "assigned_gp");
            _registrationstatus = ExtractCore.Utility.Xml.GetValue(demographicsNode, "reg_types");
        }

        /// <summary>
        /// The record is put together from the separate RPC tables by the Inflate methods above
        /// and ConnectEncounters, not parsed from a single node.
        /// </summary>
        public override void Parse(XmlNode node, bool demographicsOnly)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Connect up the encounters to their problems / events
        /// </summary>
        public void ConnectEncounters()
        {
            // Problems will be encounter based
            HashSet<string> encountersInProblems = new HashSet<string>();
            // Every problem must be a ProblemMicrotest; any other type makes the cast null and the
            // loop throws.
            foreach (ExtractCore.Patient.Problem problem in Problems.Dictionary().Values)
            {
                ProblemMicrotest problemMicro = problem as ProblemMicrotest;
                foreach (string encounterId in problemMicro.EncounterIds)
                {
                    // Each encounter is attached to the first problem that lists it and is then
                    // recorded so later problems skip it.
                    if (_encounters.ContainsKey(encounterId) && !encountersInProblems.Contains(encounterId))
                    {
                        _encounters[encounterId].PopulateEncounter(problemMicro);
                        encountersInProblems.Add(encounterId);
                    }
                }
            }
            // Setting encounters will be based either on the value or on the unit
            foreach (ExtractCore.Patient.ReadCode readCode in ReadCodes.Dictionary().Values)
            {
                ReadCodeMicrotest readCodeMicro = readCode as ReadCodeMicrotest;
                foreach (string encounterId in readCodeMicro.EncounterIds)
                {
                    // Encounters already given to a problem are not merged again into read codes.
                    if (_encounters.ContainsKey(encounterId) && !encountersInProblems.Contains(encounterId))
                    {
                        ReadCodeMicrotest encounter = _encounters[encounterId];
                        // When the read code has no units, the encounter's value and units are
                        // copied onto it; otherwise the encounter becomes a separate read code.
                        if (string.IsNullOrEmpty(readCodeMicro.NumericUnits.Value))
                        {
                            // Simplest in this case, read code only has a value so copy it accross
                            readCodeMicro.NumericValue = encounter.NumericValue;
                            readCodeMicro.NumericUnits = encounter.NumericUnits;
                        }
                        else
                        {
                            // In this case both the encounter and the read code have a unit so need to create two separate read codes
                            encounter.PopulateEncounter(readCodeMicro);
                            ReadCodes.Add(encounter);
                            Journal.Add(encounter);
                        }
                    }
                }
            }
            // Remove encounters wholly or partially in problems
            foreach (string encounterId in encountersInProblems)
            {
                // Encounters taken by problems are removed from the pending encounters by their
                // identifier.
                _encounters.Remove(encounterId);
            }
            // Add the decoupled encounters back in
            foreach (ReadCodeMicrotest encounter in _encounters.Values)
            {
                ReadCodes.Add(encounter);
                Journal.Add(encounter);
            }
        }

        /// <summary>
        /// Parse the item from the details received from a history_retrieve_TCP command.
        /// </summary>
        /// <param name="historyDoc">Document that holds the items.</param>
        public void InflateHistory(XmlDocument historyDoc)
        {
            // Only history nodes with problemStatus 'Problem' become problems; the next query
            // matches nodes with a different problemStatus value.
            foreach (XmlNode node in historyDoc.SelectNodes("//history[@problemStatus='Problem']"))
            {
                ProblemMicrotest problem = new ProblemMicrotest();
                problem.Inflate(this, node);
                Journal.Add(problem);
            }
            foreach (XmlNode node in historyDoc.SelectNodes("//history[@problemStatus!='Problem']"))
            {
                ReadCodeMicrotest readCode = new ReadCodeMicrotest();
                readCode.Inflate(this, node);
                Journal.Add(readCode);
            }
        }

        /// <summary>
        /// Parse the item from the details received from a history_retrieve_TCP command.
        /// </summary>
        /// <param name="encountersDoc">Document that holds the items.</param>
        public void InflateEncounters(XmlDocument encountersDoc)
        {
            foreach (XmlNode node in encountersDoc.SelectNodes("//encounters"))
            {
                ReadCodeMicrotest encounter = new ReadCodeMicrotest();
                encounter.InflateEncounter(this, node);
                // Encounters are kept aside and only reach the lists through ConnectEncounters, so
                // that call must follow this one.
                _encounters[encounter.Id] = encounter;
            }
        }

        /// <summary>
        /// Parse the item from the details received from a history_retrieve_TCP command.
        /// </summary>
        /// <param name="drugsDoc">Document that holds the items.</param>
        public void InflateDrugs(XmlDocument drugsDoc)
        {
            foreach (XmlNode node in drugsDoc.SelectNodes("//drugs"))
            {
                MedicationMicrotest medication = new MedicationMicrotest();
                medication.Inflate(this, node);
                // Deleted drugs are skipped here because they never set AddToPatient.
                if (medication.AddToPatient)
                {
                    Journal.Add(medication);
                }
            }
        }

        /// <summary>
        /// Parse the item from the details received from a history_retrieve_TCP command.
        /// </summary>
        /// <param name="notesDoc">Document that holds the items.</param>
        public void InflateNotes(XmlDocument notesDoc)
        {
            foreach (XmlNode node in notesDoc.SelectNodes("//notes"))
            {
                ReadCodeMicrotest note = new ReadCodeMicrotest();
                note.InflateNote(this, node);
                Journal.Add(note);
            }
        }

        /// <summary>
        /// Parse the item from the details received from a history_retrieve_TCP command.
        /// </summary>
        /// <param name="documentsDoc">Document that holds the items.</param>
        public void InflateAttachments(XmlDocument documentsDoc)
        {
            foreach (XmlNode node in documentsDoc.SelectNodes("//documents"))
            {
                AttachmentMicrotest attachment = new AttachmentMicrotest();
                attachment.Inflate(this, node);
                Journal.Add(attachment);
            }
        }

        /// <summary>
        /// Parse a patient object from details in a patient details element.
        /// </summary>
        public static ExtractCore.Patient.Patient ParseSearchStub(ClinicalSystem system, XmlNode node)
        {
            // Create new patient object
            string tppId = ExtractCore.Utility.Xml.TryGetAttributeValue(node, "patient_id");
            PatientMicrotest patient = new PatientMicrotest(tppId, system);
            patient.InflateStub(node);
            return patient;
        }
    }
}
