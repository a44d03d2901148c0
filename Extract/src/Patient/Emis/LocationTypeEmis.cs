using System.Xml; 

namespace Extract.Patient.Emis
{
    using ExtractCore.Patient;
    using ExtractCore.Utility;

    /// <summary>
    /// Lookup item for an Emis <see cref="LocationEmis"/>.
    /// </summary>
    /// <remarks>
    /// Emis associates an id but no free text with a location, but provides a lookup of the free text description.
    /// </remarks>
    public class LocationTypeEmis : Item
    {

        /// <summary>
        /// Initialises an emis location serialized in the transport xml.
        /// </summary>
        /// <param name="patient">The current patient.</param>
        /// <param name="node">The xml node containng the serialized LocationType.</param>
        public override void Inflate(Patient patient, XmlNode node)
        {
            // The RefID becomes the lookup key for location type references, and Description
            // supplies the text shown.
            base.Id = Xml.GetValue(node, "RefID");
            base.FreeText.Value = Xml.GetValue(node, "Description");
        }

        /// <summary>
        /// Returns the description so a lookup result can be used directly as text.
        /// </summary>
        public override string ToString()
        {
            return FreeText.Value;
        }
    }
}
