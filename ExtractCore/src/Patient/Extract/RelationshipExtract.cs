using System;
using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient clinical relationship record.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="Relationship"/> class with
    /// fields that are set when a patient clinical record is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class RelationshipExtract : Relationship
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            // Only the basic details, type, telephone and address are read; the relationship is
            // added to the journal and the relationships list.
            InflateBasicDetails(node);

            _type = Xml.GetRedactableValue(node, "Type");
            _telephone = Xml.GetRedactableValue(node, "Telephone");
            _address.HouseName = Xml.GetRedactableValue(node, "Address/HouseName");
            _address.HouseNo = Xml.GetRedactableValue(node, "Address/HouseNo");
            _address.Road = Xml.GetRedactableValue(node, "Address/Road");
            _address.Village = Xml.GetRedactableValue(node, "Address/Village");
            _address.Town = Xml.GetRedactableValue(node, "Address/Town");
            _address.County = Xml.GetRedactableValue(node, "Address/County");
            _address.PostCode = Xml.GetRedactableValue(node, "Address/PostCode");


            // Journal entry and relationship list are both updated, the same as for other entry
            // types.
            patient.Journal.Add(this);
            patient.Relationships.Add(this);
        }
        #endregion
    }
}
