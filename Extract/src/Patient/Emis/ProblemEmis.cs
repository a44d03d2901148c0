using System;
using System.Xml;
using ExtractCore.Patient;

namespace Extract.Patient.Emis
{
    // Inside the namespace, so that it wins over the namespace Extract.Utility.
    using Utility = ExtractCore.Utility;

    public class ProblemEmis : Problem
    {
        /// <summary>
        /// Problems are child events of Consultations (similar to the way events are in
        /// the XML below). They can also be child events of other Problems.
        /// </summary>
        /// <param name="patient">The Patient object.</param>
        /// <param name="node">The XML node of the item holding the Problem element.</param>
        /// <param name="parent">The item the problem belongs to.</param>
        public void Inflate(ExtractCore.Patient.Patient patient, XmlNode node, Item parent)
        {
            // Assign properties based on the Data properties, unless they've been overridden
            _id = "P" + parent.Id; // From Event event/RefID
            _user = parent.User; // From Consultation OriginalAuthor/    AuthorID/RefID
            _date = parent.Date; // From Consultation AssignedDate/AssignedTime && DatePart
            _dateEntered = parent.DateEntered; // From Consultation AssignedDate/OriginalAuthor/SystemDate && DatePart
            _code = parent.Code; // From Event event/Code/Value
            _term = parent.Term; // From Event event/DescriptiveText
            _scheme = parent.Scheme; // From Event event/Code/Scheme
            _freeText = parent.FreeText; // From Event event/DescriptiveText
            // The start date is the same object as the parent's date, which was assigned to _date
            // just above.
            _startDate = Date; // From Consultation AssignedDate/AssignedTime && DatePart

            _endDate.Value = Utility.Xml.GetDate(node, "Problem/EndDate");
            // Any Significance other than 2, missing included, counts as major. Any ProblemStatus
            // other than 0 counts as current.
            _isMajor = Utility.Xml.GetInt(node, "Problem/Significance") != 2;
            _isCurrent = Utility.Xml.GetInt(node, "Problem/ProblemStatus") != 0;

            // Check parent node for ProblemLink - if not, it is a Problem, not
            // a child of a Problem
            string parentProblem = Utility.Xml.GetValue(node, "Problem/ParentProblem/RefID");
            // Only top-level problems go into patient.Problems; a child problem is reached through
            // its link to the parent problem.
            if (String.IsNullOrEmpty(parentProblem))
            {
                patient.Problems.Add(this);
            }
            else
            {
                ProblemLinkIds.Add(parentProblem);
            }
            patient.Journal.Add(this);
        }
    }
}
