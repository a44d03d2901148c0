/*
 * Turns one SystmOne clinical event element into a consultation: it reads the event's id, user,
 * place and time, splits the narrative into comment entries, then builds one item for each
 * recognised child element and adds it to the consultation's items. Timestamps are staggered so
 * the consultation sorts before its contents: the event time is moved 10 seconds back, comments
 * sit at the original time, and SortDate is a further minute earlier. An 'Entered at:' suffix in
 * the user field is moved into the location, and once every item exists the same suffix is cut
 * from their users.
 */
using ExtractCore;
using ExtractCore.Patient;
using ExtractCore.Utility;
using Extract.Clinical;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Extract.Patient.SystmOne
{
    public class ConsultationSystmOne : Consultation
    {
        /// <summary>
        /// With an event time of 10:00:00, _date holds 09:59:50 and this returns 09:58:50.
        /// </summary>
        public override System.DateTime SortDate
        {
            get { return _date.Value.AddMinutes(-1); }
        }

        /// <summary>
        /// Matches one section letter followed by a colon and not preceded by a letter, digit or
        /// underscore, so "S: cough" matches at S while "IS:" gives no match.
        /// </summary>
        static Regex _dividerRegex = new Regex(@"((?<!\w)[A|C|D|E|H|I|O|P|S|T](?=:))"); // Any sequence of comments/entries
        /// <summary>
        /// Captures one to five letters, digits or dots inside parentheses, e.g. "(X1.2)" captures
        /// "X1.2".
        /// </summary>
        static Regex _readcodeRegex = new Regex(@"\(([A-Za-z0-9.]{1,5})\)"); // ReadCode in format (#####) or (A##.#)

        private static readonly string ENTERED_AT_TEXT = "Entered at:"; // String to split User and Location for 'Entered at:' user users

        /// <summary>
        /// Checks the user DoneAt field for items which begin with 'Entered at: ', splitting this into the user/location fields.
        /// </summary>
        /// <returns>True if an Entered At item is found, otherwise false.</returns>
        private bool HandleEnteredAt()
        {
            if (string.IsNullOrEmpty(_user.Value))
            {
                return false;
            }
            if (!_user.Value.Contains(ENTERED_AT_TEXT))
            {
                return false;
            }

            try
            {
                // For a user "Dr A Entered at: Main Site", the user becomes "Dr A", the previous
                // DoneAt value moves to the location type and the location becomes "Main Site".
                int enteredAtIndex = _user.Value.IndexOf(ENTERED_AT_TEXT);
                int startLocationIndex = enteredAtIndex + ENTERED_AT_TEXT.Length;
                // A marker with nothing after it leaves every field as it was and reports no
                // entry.
                if (startLocationIndex >= _user.Value.Length)
                {
                    return false;
                }

                string enteredAtPart = _user.Value.Substring(startLocationIndex).Trim();
                _user.Value = _user.Value.Remove(enteredAtIndex).TrimEnd();
                // This copies the original DoneAt value into the location type before the next
                // line replaces the location.
                _locationType.Value = _location.Value;
                _location.Value = enteredAtPart;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Consultations have a 'DoneBy' field but items do not. This checks items for 'Entered at: ' maintained at the end of the field,
        /// removing it for a consistent user.
        /// </summary>
        private void UpdateUsers()
        {
            // Runs over the items already added, so it only has effect after the Add calls; the
            // text from the marker onward is cut, e.g. "Nurse B Entered at: Clinic" becomes "Nurse
            // B".
            foreach (var item in _items.Dictionary().Values)
            {
                try
                {
                    if (string.IsNullOrEmpty(item.User.Value))
                    {
                        continue;
                    }
                    if (item.User.Value.Contains(ENTERED_AT_TEXT))
                    {
                        item.User.Value = item.User.Value.Remove(item.User.Value.IndexOf(ENTERED_AT_TEXT)).TrimEnd();
                    }
                }
                catch
                {
                    continue;
                }
            }
        }

        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            // The fields assigned below come after the base call, so their values replace any the
            // base set for them.
            base.Inflate(patient, node);

            _id             = string.Format(@"C{0}", Xml.GetValue(node, "@EventUID"));
            _user.Value     = Xml.GetValue(node, "@DoneBy");
            _location.Value = Xml.GetValue(node, "@DoneAt");
            // The marker is split off before ExtractUser runs, so the user is extracted without
            // the location text.
            bool foundEntry = HandleEnteredAt();

            _user.Value = Clinical.SystmOne.ExtractUser(_user.Value);
            // Moved 10 seconds earlier so the consultation precedes its comment entries, which are
            // dated at _date plus 10 seconds, that is the original event time.
            _date.Value = Xml.GetDate(node, "@DateTime").AddSeconds(-10);
            _dateEntered = _date;

            // Deal with narrative comments
            List<string> lines = new List<string>();
            // Each narrative line is trimmed and the lines are rejoined with CRLF; AddComments
            // later turns these line breaks into spaces.
            foreach (XmlNode lineNode in node.SelectNodes("Narrative/Line"))
            {
                lines.Add(lineNode.InnerText.Trim());
            }
            string comments = string.Join("\r\n", lines);
            // Comment entries are skipped only when the joined text is empty, such as when there
            // are no Narrative/Line elements.
            if (!string.IsNullOrEmpty(comments))
            {
                this.AddComments(patient, comments);
            }

            // Deal with further items
            foreach (XmlNode alertNode in node.SelectNodes("Reminder"))
            {
                this.AddAlert(patient, alertNode);
            }
            foreach (XmlNode rNode in node.SelectNodes("CarePlan"))
            {
                this.AddCarePlan(patient, rNode);
            }
            // Instructions that have an obsolete child element are left out.
            foreach (XmlNode instructionNode in node.SelectNodes("Instruction[not(obsolete)]"))
            {
                this.AddInstruction(patient, instructionNode);
            }
            foreach (XmlNode mNode in node.SelectNodes("Medication | RepeatMedication"))
            {
                this.AddMedication(patient, mNode);
            }
            // ClinicalCode elements are visited three times: those with a ProblemUID become
            // problems, those with an Allergy child become allergies, and every one also becomes a
            // read code below, so one element can yield several items.
            foreach (XmlNode problemNode in node.SelectNodes("ClinicalCode[count(ProblemUID)>0]"))
            {
                this.AddProblem(patient, problemNode);
            }
            foreach (XmlNode result in node.SelectNodes("Report"))
            {
                this.AddTestResult(patient, result);
            }
            foreach (XmlNode aNode in node.SelectNodes("ClinicalCode[count(Allergy)>0]"))
            {
                this.AddAllergy(patient, aNode);
            }
            foreach (XmlNode oNode in node.SelectNodes("ClinicalCode"))
            {
                this.AddReadCode(patient, oNode);
            }
            foreach (XmlNode rNode in node.SelectNodes("Recall"))
            {
                this.AddRecall(patient, rNode);
            }
            foreach (XmlNode rNode in node.SelectNodes("Relationship"))
            {
                this.AddRelationship(patient, rNode);
            }
            foreach (XmlNode rNode in node.SelectNodes("ReferralIn | ReferralOut"))
            {
                this.AddReferral(patient, rNode);
            }
            foreach (XmlNode vNode in node.SelectNodes("Vaccination"))
            {
                this.AddVaccination(patient, vNode);
            }
            foreach (XmlNode aNode in node.SelectNodes("Attachment | Letter"))
            {
                this.AddAttachment(patient, aNode);
            }

            // Update users if an entered at was detected
            if (foundEntry)
            {
                UpdateUsers();
            }

            // Linkages are read from the event element itself, after all its items have been
            // created.
            PatientSystmOne.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
        }

        /// <summary>
        /// Converts the available abbreviations into the long form used in-application.
        /// </summary>
        /// <param name="abbr">Abbreviation character being converted.</param>
        /// <returns>The long form text as used by the application.</returns>
        private static string FromAbbreviation(char abbr)
        {
            // Covers the letters the divider regex accepts; any other character yields an empty
            // term.
            switch (abbr)
            {
                case 'A': return "Assessment";
                case 'C': return "c/o (Presenting Complaint)";
                case 'D': return "Diagnosis";
                case 'E': return "Examination";
                case 'H': return "History";
                case 'I': return "Investigation";
                case 'O': return "Objective";
                case 'P': return "Plan";
                case 'S': return "Subjective";
                case 'T': return "Treatment";
                default: return "";
            }
        }

        /// <summary>
        /// Splits the narrative at each section marker into one comment entry per section, or a
        /// single entry when no marker is found; every entry is dated 10 seconds after _date and
        /// numbered with the consultation id plus _c0, _c1 and so on.
        /// </summary>
        private void AddComments(ExtractCore.Patient.Patient patient, string text)
        {
            text += " "; // Space removes trailing complications with the regex matching.

            // Match diagnoses and the entries, to get the remaining comments (useful when there is no entries).
            MatchCollection divMatches = _dividerRegex.Matches(text);

            List<string> sections = new List<string>();
            // Each section runs from one marker to the next and the last runs to the end, e.g. "S:
            // cough P: rest " gives "S: cough " and "P: rest ".
            for (int d = 0; d < divMatches.Count; d++)
            {
                if (d + 1 < divMatches.Count)
                {
                    sections.Add(text.Substring(divMatches[d].Index, divMatches[d+1].Index - divMatches[d].Index));
                }
                else
                {
                    sections.Add(text.Substring(divMatches[d].Index));
                }
            }

            int comment = 0;
            foreach (string section in sections)
            {
                string cType = FromAbbreviation(section[0]);
                // Skips the letter and colon, so "S: cough " gives the term Subjective and the
                // text "cough".
                string cText = section.Substring(2).Trim();

                // divMatches is reused here to hold the read code matches found within this
                // section.
                divMatches = _readcodeRegex.Matches(cText);

                ReadCodeSystmOne newComment = new ReadCodeSystmOne();
                newComment.Id = string.Format(@"{0}_c{1}", _id, comment++);
                newComment.Header.Value = "Comment";
                newComment.Term.Value = cType;
                newComment.Date.Value = _date.Value.AddSeconds(10);
                newComment.DateEntered.Value = _date.Value.AddSeconds(10);
                newComment.User = this._user;
                // Exactly one parenthesised code is taken as a CTV3 code and removed from the free
                // text; with none or several, the text is kept whole and no code is set.
                if (divMatches.Count == 1)
                {
                    newComment.Code.Value = divMatches[0].Groups[1].Value;
                    newComment.Scheme = "CTV3";
                    newComment.FreeText.Value = cText.Replace(string.Format("({0})", newComment.Code),
                                    "").Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
                }
                else
                {
                    newComment.FreeText.Value = cText.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
                }
                _items.Add(newComment);
                patient.Journal.Add(newComment);
            }
            // Create a single comment entry if there was no individual sections
            if (sections.Count == 0)
            {
                // The whole narrative, including the appended space, becomes one comment with the
                // Comment header and no term.
                ReadCodeSystmOne newComment = new ReadCodeSystmOne();
                newComment.Id = string.Format(@"{0}_c{1}", _id, comment++);
                newComment.Header.Value = "Comment";
                newComment.Date.Value = _date.Value.AddSeconds(10);
                newComment.DateEntered.Value = _date.Value.AddSeconds(10);
                newComment.User.Value = this._user.Value;
                newComment.FreeText.Value = text.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
                _items.Add(newComment);
                patient.Journal.Add(newComment);
            }
        }

        /// <summary>
        /// This and the other single-type Add methods below create the item, let its Inflate read
        /// the element, and append it to the consultation's items; AddCarePlan also copies the
        /// plan's instructions into the items.
        /// </summary>
        private void AddAlert(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            AlertSystmOne alert = new AlertSystmOne();
            alert.Inflate(patient, node);
            _items.Add(alert);
        }

        private void AddAttachment(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            AttachmentSystmOne attach = new AttachmentSystmOne();
            attach.Inflate(patient, node);
            _items.Add(attach);
        }

        private void AddCarePlan(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            CarePlanSystmOne carePlan = new CarePlanSystmOne();
            carePlan.Inflate(patient, node);
            _items.Add(carePlan);
            // Instructions are included with care plans in journal consultations
            foreach (Item i in carePlan.Instructions.SortedList())
            {
                _items.Add(i);
            }
        }

        private void AddInstruction(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            InstructionSystmOne instruction = new InstructionSystmOne();
            instruction.Inflate(patient, node);
            _items.Add(instruction);
        }

        private void AddMedication(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            MedicationSystmOne medication = new MedicationSystmOne();
            medication.Inflate(patient, node);
            _items.Add(medication);
        }

        private void AddProblem(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            ProblemSystmOne problem = new ProblemSystmOne();
            problem.Inflate(patient, node);
            _items.Add(problem);
        }

        private void AddTestResult(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            TestResultSystmOne testResult = new TestResultSystmOne();
            testResult.Inflate(patient, node);
            _items.Add(testResult);
        }

        private void AddAllergy(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            AllergySystmOne allergy = new AllergySystmOne();
            allergy.Inflate(patient, node);
            _items.Add(allergy);
        }

        private void AddReadCode(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            ReadCodeSystmOne readCode = new ReadCodeSystmOne();
            readCode.Inflate(patient, node);
            _items.Add(readCode);
        }

        private void AddRecall(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            RecallSystmOne recall = new RecallSystmOne();
            recall.Inflate(patient, node);
            _items.Add(recall);
        }

        private void AddReferral(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            ReferralSystmOne referral = new ReferralSystmOne();
            referral.Inflate(patient, node);
            _items.Add(referral);
        }

        private void AddRelationship(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            RelationshipSystmOne relationship = new RelationshipSystmOne();
            relationship.Inflate(patient, node);
            _items.Add(relationship);
        }

        private void AddVaccination(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            VaccinationSystmOne vaccination = new VaccinationSystmOne();
            vaccination.Inflate(patient, node);
            _items.Add(vaccination);
        }
    }
}
