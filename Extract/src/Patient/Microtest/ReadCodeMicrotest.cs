/*
 * Fills a read code from Microtest xml attributes in one of three shapes: a coded entry, an
 * encounter measurement or a patient note. Inflate and InflateNote add the item to the patient's
 * read codes, but InflateEncounter does not. InflateEncounter reads only values and dates, and
 * PopulateEncounter supplies its term, free text, code and scheme from a problem or another read
 * code.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;

namespace Extract.Patient.Microtest
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Handles the parsing of Microtest xml data.
    /// </summary>
    public class ReadCodeMicrotest : ReadCode
    {
        //Encountered Item Ids
        //Provides a way to determine whether an item is a problem or not.
        public List<string> EncounterIds = new List<string>();

        /// <summary>
        /// Initialises a read code that has been serialized in the Microtest XML transport format.
        /// </summary>
        /// <param name="patient">The patient for which the problem applies.</param>
        /// <param name="node">An <se cref="XmlNode"/> representing the serialized problem</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            _id = Xml.TryGetAttributeValue(node, "record_number");
            _date.Value = Xml.TryGetAttributeDate(node, "startDate");
            _dateEntered.Value = Xml.TryGetAttributeDate(node, "addedDate");
            // An entered date equal to DateTime.MinValue is treated as absent and replaced by the
            // start date, so both dates end up the same.
            if (_dateEntered.Value==DateTime.MinValue)
            {
                _dateEntered.Value = _date.Value;
            }
            _code.Value   = Xml.TryGetAttributeValue(node, "characteristic");
            // The READ2 scheme is set only for a non-empty characteristic; otherwise _scheme keeps
            // its prior value.
            if (!String.IsNullOrEmpty(_code.Value))
            {
                _scheme       = "READ2";
            }
            _term.Value   = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "rubric"));
            _freeText.Value   = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "description"));
            _user.Value   = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "user_fullname"));
            string encounterid1 = Xml.TryGetAttributeValue(node, "encounterRecordNumber1");
            string encounterid2 = Xml.TryGetAttributeValue(node, "encounterRecordNumber2");
            
            // As for problems, an empty number or "0" is not treated as a link.
            if ( !String.IsNullOrEmpty(encounterid1) && encounterid1!="0" )
            {
                EncounterIds.Add(encounterid1);
            }
            if ( !String.IsNullOrEmpty(encounterid2) && encounterid2!="0" )
            {
                EncounterIds.Add(encounterid2);
            }
            _numericValue.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "numericalValue"));
            // A numerical value of exactly "0" is blanked, so zero readings and missing ones look
            // the same, while "0.0" is kept.
            if (_numericValue.Value=="0")
            {
                _numericValue.Value = String.Empty;
            }
            _numericUnits.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "unit_definition"));


            patient.ReadCodes.Add(this);
        }
        
        /// <summary>
        /// Reads a measurement row: measured_date is the clinical date, record_date the entered
        /// date, data the value, and field_name and field_desc the term and text. It neither sets a
        /// code nor adds the item to any list.
        /// </summary>
        public void InflateEncounter(Patient patient, XmlNode node)
        {
            _id = Xml.TryGetAttributeValue(node, "record_number");
            _user.Value =SecurityElement.Escape(Xml.TryGetAttributeValue(node, "user_fullname"));
            _date.Value = Xml.TryGetAttributeDate(node, "measured_date");
            _dateEntered.Value = Xml.TryGetAttributeDate(node, "record_date");
            if (_dateEntered.Value==DateTime.MinValue)
            {
                _dateEntered.Value = _date.Value;
            }
            _numericValue.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "data"));
            _term.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "field_name"));
            _freeText.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "field_desc"));

            if (_numericValue.Value=="0")
            {
                _numericValue.Value = String.Empty;
            }
        }

        public void PopulateEncounter(ProblemMicrotest problem)
        {
            // Takes term, free text, code and scheme from the problem, leaving the id, dates, user
            // and value set by InflateEncounter in place.
            _term = problem.Term;
            _freeText = problem.FreeText;
            _code = problem.Code;
            _scheme = problem.Scheme;
        }

        public void PopulateEncounter(ReadCodeMicrotest readcode)
        {
            // Same as the problem overload, with another read code as the source.
            _term = readcode.Term;
            _freeText = readcode.FreeText;
            _code = readcode.Code;
            _scheme = readcode.Scheme;
        }

        /// <summary>
        /// Initialises a note that has been serialized in the Microtest XML transport format.
        /// </summary>
        /// <param name="patient">The patient for whom the note applies.</param>
        /// <param name="node">An <se cref="XmlNode"/> representing the serialized note</param>
        public void InflateNote(Patient patient, XmlNode node)
        {
            _id = Xml.TryGetAttributeValue(node, "record_number");
            _date.Value = Xml.TryGetAttributeDate(node, "date");
            // The last modification time serves as the entered date, falling back to date when
            // absent.
            _dateEntered.Value = Xml.TryGetAttributeDate(node, "last_modified_datetime");
            if (_dateEntered.Value==DateTime.MinValue)
            {
                _dateEntered.Value = _date.Value;
            }
            // Notes carry the fixed header "Patient Notes" and a blank term, scheme and code, so
            // only the text attribute holds content.
            _header.Value = "Patient Notes";
            _term.Value = String.Empty;
            _scheme = String.Empty;
            _code.Value = String.Empty;
            _freeText.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "text"));
            _user.Value = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "user_fullname"));
            patient.ReadCodes.Add(this);
        }
    }
}
