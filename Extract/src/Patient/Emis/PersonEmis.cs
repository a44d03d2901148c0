/*
 * Holds one staff member from the record's people list, read from its RefID, mnemonic and name
 * parts; PatientEmis.LookupPerson turns author and GP references into this object's ToString text.
 */
using System;
using System.Linq;
using System.Xml;
using ExtractCore.Patient;

namespace Extract.Patient.Emis
{
    // Inside the namespace, so that it wins over the namespace Extract.Utility.
    using Utility = ExtractCore.Utility;

    public class PersonEmis : Item
    {
         #region Fields
        protected string _mnemonic;
        protected string _name;
        #endregion

        #region Methods
        #region Parsers
        public override void Inflate(ExtractCore.Patient.Patient patient, XmlNode node)
        {
            _id = Utility.Xml.GetValue(node, "RefID");
            _mnemonic = Utility.Xml.GetValue(node, "Mnemonic");
            // Join keeps empty parts, so an empty Title gives a leading space: "", "Ann", "Lee"
            // becomes " Ann Lee".
            _name = String.Join(" ", new[] {Utility.Xml.GetValue(node, "Title"), Utility.Xml.GetValue(node, "FirstNames"), Utility.Xml.GetValue(node, "LastName")});
        }

        public override string ToString()
        {
            // e.g. name "Dr Ann Lee" with mnemonic "AL" gives "Dr Ann Lee (AL)".
            return _name + " (" + _mnemonic + ")";
        }
        #endregion
        #endregion
    }

}
