using System.Xml; 

namespace Extract.Patient.Emis
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Reprents an Emis <see cref="Location"/>.
    /// </summary>
    public class LocationEmis : Item
    {
        /// <summary>
        /// An Emis <see cref="Location"/> is typed.
        /// </summary>
        private string _locationType;

        /// <summary>
        /// Initialises an emis location serialized in the transport xml.
        /// </summary>
        /// <param name="patient">The current patient.</param>
        /// <param name="node">The xml node containng the serialized Location.</param>
        /// <remarks>
        /// Currently all that is used is the location name but the id can be used to locate the further user meta-data.
        /// </remarks>
        public override void Inflate(Patient patient, XmlNode node)
        {
            // Only the name and type are kept; the type text is resolved through the patient's
            // location type lookup.
            _id = Xml.GetValue(node, "RefID");
            _freeText.Value = Xml.GetValue(node, "LocationName");
            _locationType = ((PatientEmis)patient).LookupLocationType(Xml.GetValue(node,"LocationTypeID/RefID"));
        }

        /// <summary>
        /// Returns the location name, so the location can be displayed directly as text.
        /// </summary>
        public override string ToString()
        {
            return _freeText.Value;
        }
    }
}
