/*
 * Reads a Microtest problem from the attributes of one xml element. Free-text attributes are
 * escaped for xml, up to two linked encounter record numbers are collected, and the problem is
 * added to the patient's problem list.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;

namespace Extract.Patient.Microtest
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    public class ProblemMicrotest : Problem
    {
        
        public List<string> EncounterIds = new List<string>();

        /// <summary>
        /// Initialises a problem that has been serialized in the Microtest XML transport format.
        /// </summary>
        /// <param name="patient">The patient for which the problem applies.</param>
        /// <param name="node">An <se cref="XmlNode"/> representing the serialized problem</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            _code.Value   = Xml.TryGetAttributeValue(node, "characteristic");
            _scheme       = "READ2";
            _term.Value   = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "rubric"));
            _freeText.Value   = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "description"));
            _user.Value   = SecurityElement.Escape(Xml.TryGetAttributeValue(node, "user_fullname"));
            
            string encounterid1 = Xml.TryGetAttributeValue(node, "encounterRecordNumber1");
            string encounterid2 = Xml.TryGetAttributeValue(node, "encounterRecordNumber2");
            
            // An encounter number counts only when it is present and not "0", so EncounterIds
            // holds zero, one or two entries in attribute order.
            if ( !String.IsNullOrEmpty(encounterid1) && encounterid1!="0" )
            {
                EncounterIds.Add(encounterid1);
            }
            if ( !String.IsNullOrEmpty(encounterid2) && encounterid2!="0" )
            {
                EncounterIds.Add(encounterid2);
            }
         
            string priority = Xml.TryGetAttributeValue(node, "Priority");
            
            // Only a Priority of exactly "0" marks the problem as major; any other value or a
            // missing attribute leaves it minor.
            _isMajor = priority=="0";

            _startDate.Value = Xml.TryGetAttributeDate(node, "startDate");
            _endDate.Value = Xml.TryGetAttributeDate(node, "endDate");

            // A problem is flagged current only when its end date lies after the present moment;
            // otherwise _isCurrent keeps whatever value it already had.
            if (_endDate.Value > DateTime.Now)
            {
                _isCurrent = true;
            }
            patient.Problems.Add(this);
        }

    }
}
