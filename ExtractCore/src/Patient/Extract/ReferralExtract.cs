using System;
using System.Xml;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient clinical referral record.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="Referral"/> class with
    /// fields that are set when a patient clinical record is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class ReferralExtract : Referral
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            // Incoming is true only for the exact string "True"; anything else, including absence,
            // means outgoing.
            _incoming = (Xml.GetValue(node, "Incoming") == "True");
            // Every other referral field is redactable.
            _recipient = Xml.GetRedactableValue(node, "Recipient");
            _type = Xml.GetRedactableValue(node, "Type");
            _sender = Xml.GetRedactableValue(node, "Sender");
            _reason = Xml.GetRedactableValue(node, "Reason");
            _referralStatus = Xml.GetRedactableValue(node, "ReferralStatus");
            _outcome = Xml.GetRedactableValue(node, "Outcome");

            patient.Journal.Add(this);
            patient.Referrals.Add(this);

        }
        #endregion
    }
}
