/*
 * Holds a set of patients built from one block of XML against a clinical system; subclasses turn
 * _xml into Patient entries through Inflate. Lookup by id is a linear scan, and the XML, JSON and
 * text writers loop over the patients and hand each one to its own writer.
 */
using ExtractCore.Utility;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{
   
    /// <summary>
    /// Representation of a list of patients
    /// </summary>
    public abstract class PatientList : List<Patient>, IExportable
    {

        protected string _xml;

        protected bool _inflated;

        /// <summary>
        /// Read-only here; only subclasses can set _inflated.
        /// </summary>
        public bool Inflated
        {
            get { return _inflated; } 
        }

        protected ClinicalSystem _system;

	    public PatientList(string xml, ClinicalSystem system)
	    {
            _xml = xml;
            _system = system;
	    }

        public abstract void Inflate();

        /// <summary>
        /// Get a Patient object with a given Id value
        /// </summary>
        /// <param name="id">Patient Identification string</param>
        /// <returns>Patient object or null</returns>
        public Patient GetPatientById(string id)
        {
            // Returns the first patient whose Id equals id by ordinal comparison, or null when
            // none matches or the list is empty.
            foreach (var patient in this)
            {
                if (patient.Id == id)
                {
                    return patient;
                }
            }
            return null;
        }

        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("PatientList");
            foreach (var patient in this)
            {
                // Uses the two-argument overload, so no extra raw nodes are written for any
                // patient.
                patient.WriteXml(xmlWriter, redactionInterface);
            }
            xmlWriter.WriteEndElement();
        }

        public void WriteJson(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Patients");
            writer.WriteStartArray();
            foreach (var patient in this)
            {
                patient.WriteJson(writer);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        public void WriteText(StringBuilder stringBuilder)
        {
            foreach (var patient in this)
            {
                // One tab-indented line per patient: id, comma, NHS number, a dash, then first
                // name and surname, ending in a newline character.
                stringBuilder.Append($"\t{patient.Id},{patient.NHSNumber} - {patient.Firstname} {patient.Surname}\n");
            }
        }
    }

}
