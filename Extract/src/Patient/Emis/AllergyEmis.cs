using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace Extract.Patient.Emis
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Represents an Emis patient allergy.
    /// </summary>
    public class AllergyEmis : Allergy
    {
        [SuppressMessage("Microsoft.Design", "CA1819:PropertiesShouldNotReturnArrays")]
        private string[] ALLERGY_TYPES = new string[]
        {
              "Non drug allergy"
            , "Drug group allergy"
            , "Drug name allergy"
            , "Drug consituent allergy"
            , "Both drug name and constituent allergy"
        };

        [SuppressMessage("Microsoft.Design", "CA1819:PropertiesShouldNotReturnArrays")]
        private string[] EPISODICITY = new string[]
        {
              "None"
            , "First"
            , "New"
            , "Flare"
            , "End/Discharged"
            , "Changed"
            , "Evolved"
            , "Outcome"
        };

        private  const string UNKNOWN_ALLERGY = "Unknown";

        /// <summary>
        /// Initialises an allergy that has been serialized in the Emis patient data xml schema.
        /// </summary>
        /// <param name="patient">The patient for which the allergy applies.</param>
        /// <param name="node">An <se cref="XmlNode"/> representing the serialized allergy</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            // An allergy without a RefID is abandoned here and never added to the journal or
            // allergy list.
            _id = Xml.GetValue(node, "RefID");

            //if no RefID then the allergy was deleted.
            if (string.IsNullOrEmpty(_id))
            {
                return;
            }
            
            PatientEmis emisPatient = (PatientEmis)patient;
            emisPatient.InflateBasicDetails(this,node);

            if (Xml.HasNode(node, "AllergyType"))
            {
                int type = Xml.GetInt(node, "AllergyType");
                // Out-of-range type codes leave the type unset, whereas a missing AllergyType node
                // gives "Unknown".
                if (type>=0 && type<ALLERGY_TYPES.Length)
                {
                    _allergyType.Value = ALLERGY_TYPES[type];
                }
            }
            else
            {
                _allergyType.Value = UNKNOWN_ALLERGY;
            }
            int ep = Xml.GetInt(node, "Episodicity");
            // The episodicity code indexes the array directly, e.g. 3 gives "Flare"; out-of-range
            // codes leave it unset.
            if (ep>=0 && ep<EPISODICITY.Length)
            {
                _episodicity.Value = EPISODICITY[ep];
            }

            // parse any problem linkages
            emisPatient.ParseProblemLinkages(this, node);

            patient.Journal.Add(this);
            patient.Allergies.Add(this);
        }
    }
}
