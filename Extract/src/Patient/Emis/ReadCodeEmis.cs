/*
 * Builds one coded entry from an EMIS Event node. Shared details come from
 * PatientEmis.InflateBasicDetails; the numeric value, units and range are then read and tidied,
 * and the value is cut from the term. Problem links are parsed before the entry joins Journal and
 * ReadCodes.
 */
using System;
using System.Linq;
using System.Xml;
using ExtractCore.Patient;

namespace Extract.Patient.Emis
{
    // Inside the namespace, so that it wins over the namespace Extract.Utility.
    using Utility = ExtractCore.Utility;

    public class ReadCodeEmis : ReadCode
    {
        public int ProblemSection { get; set; }

        #region Methods

        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            PatientEmis emisPatient = (PatientEmis)patient;

            _id = Utility.Xml.GetValue(node, "RefID");
            // A node without a RefID is dropped and is added to no list.
            if (_id == "")
            {
                return;
            }
            emisPatient.InflateBasicDetails(this, node);

            _numericValue.Value = Utility.Xml.GetValue(node, "NumericValue/Value");
            _numericUnits.Value = Utility.Xml.GetValue(node, "NumericValue/Units");
            _numericMinimum.Value = Utility.Xml.GetValue(node, "NumericValue/NumericMinimum");
            // A missing minimum or maximum falls back to the first RangeInformation's MinRange or
            // MaxRange.
            if (_numericMinimum.Value.Length == 0)
            {
                _numericMinimum.Value = Utility.Xml.GetValue(node, "RangeInformationList/RangeInformation/MinRange");
            }
            _numericMaximum.Value = Utility.Xml.GetValue(node, "NumericValue/NumericMaximum");
            if (_numericMaximum.Value.Length == 0)
            {
                _numericMaximum.Value = Utility.Xml.GetValue(node, "RangeInformationList/RangeInformation/MaxRange");
            }
            // A value of 0 with no units counts as no value, and a 0 to 0 range counts as no
            // range.
            if (_numericValue.Value == "0" && _numericUnits.Value == "")
            {
                _numericValue.Value = string.Empty;
            }
            if (_numericMinimum.Value == "0" && _numericMaximum.Value == "0")
            {
                _numericMinimum.Value = string.Empty;
                _numericMaximum.Value = string.Empty;
            }

            ProblemSection = Utility.Xml.GetInt(node, "../ProblemSection");

            // Remove numeric values from the term
            string numerics = " " + _numericValue;
            // If the value and units read as 120 and mmHg, the suffix to strip is " 120 mmHg".
            if (_numericUnits.Value.Length > 0)
            {
                numerics = String.Format("{0} {1}", numerics, _numericUnits);
            }
            // e.g. "Systolic, 120 mmHg" becomes "Systolic," and then "Systolic"; a term without
            // that suffix is kept.
            if (_term.Value.EndsWith(numerics))
            {
                _term.Value = _term.Value.Substring(0, _term.Value.Length - numerics.Length).TrimEnd();
                // look for comma at end
                _term.Value = _term.Value.TrimEnd(',');
            }

            // Parse <ProblemLinkList> node
            emisPatient.ParseProblemLinkages(this, node);
            patient.Journal.Add(this);
            patient.ReadCodes.Add(this);
        }

        #endregion
    }
}
