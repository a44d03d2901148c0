using System;
using System.Xml;
using System.Collections.Generic;
using ExtractCore.Utility;

namespace ExtractCore.Patient.Extract
{
    /// <summary>
    /// Edited export of patient clinical problem record.
    /// </summary>
    /// <remarks>
    /// This class extends the <see cref="Problem"/> class with
    /// fields that are set when a patient clinical record is exported. These
    /// fields are set in <see cref="Inflate"/>.
    /// </remarks>
    public class ProblemExtract : Problem
    {
        #region Methods

        /// <inheritdoc />
        public override void Inflate(Patient patient, XmlNode node)
        {
            InflateBasicDetails(node);

            _startDate = Xml.GetRedactableDate(node, "StartDate");
            _endDate = Xml.GetRedactableDate(node, "EndDate");
            _isCurrent = Xml.GetBool(node, "IsCurrent");
            _isMajor = Xml.GetBool(node, "IsMajor");

            /* Keep track of item ids */
            foreach(XmlNode itemIdNode in node.SelectNodes("Item"))
            {
                // Item ids are kept as text and resolved against the journal in
                // ConnectProblemItems after every entry is loaded.
                _itemIds.Add(itemIdNode.InnerText);
            }

            // Being in the journal lets a problem be found as the item of another problem and then
            // dropped from the top level.
            patient.Journal.Add(this);
            patient.Problems.Add(this);

        }

        #endregion

        // --------------------------------------------------------------------

        #region Fields

        /// <summary>
        /// List of ids of items associated with this problem. These are interrogated to form 
        /// <see cref="Problem.Items"/>.
        /// </summary>
        protected List<String> _itemIds = new List<String>();

        #endregion

        // --------------------------------------------------------------------

        #region Properties

        internal List<String> ItemIds
        {
            get { return _itemIds; }
        }

        #endregion

    }
}
