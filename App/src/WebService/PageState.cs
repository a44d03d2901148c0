/*
 * Holds the review flags for one attachment page and the result of a patient name match, and
 * converts them to and from XML and to JSON and text. The name status travels as a number: Unknown
 * 0, NoMatch 1, PartialMatch 2 and FullMatch 3. FromXml, WriteJson and WriteXml all use this same
 * mapping, so a change to it must be made in all three places or a round trip will change the
 * status.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using ExtractCore.Utility;
using Newtonsoft.Json;
using ExtractCore;

namespace App.WebService
{
    public class PageState : IExportable
    {
        /// <summary>
        /// The paths are relative, so root must be the PageState element itself, which is what
        /// AttachmentState.FromXml passes.
        /// </summary>
        public static PageState FromXml(XmlNode root)
        {
            PageState ret = new PageState();
            ret.Ticked = ExtractCore.Utility.Xml.GetBool(root, "Ticked");
            ret.Redacted = ExtractCore.Utility.Xml.GetBool(root, "Redacted");
            int status = ExtractCore.Utility.Xml.GetInt(root, "NameStatus");
            
            ret.Seen = ExtractCore.Utility.Xml.GetBool(root, "Seen");
            // Any number outside 1 to 3 falls to Unknown; for example, a stored 7 reads back as
            // Unknown and is written again as 0.
            switch (status)
            {
                case 3:
                    ret.NameStatus = PatientNameStatus.FullMatch;
                    break;
                case 2:
                    ret.NameStatus = PatientNameStatus.PartialMatch;
                    break;
                case 1:
                    ret.NameStatus = PatientNameStatus.NoMatch;
                    break;
                case 0:
                default:
                    ret.NameStatus = PatientNameStatus.Unknown;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// True when the attached report has been ticked to delete.
        /// </summary>
        public bool Ticked = false;
        public bool Redacted = false;

        public bool Seen = false;
        public PatientNameStatus NameStatus = PatientNameStatus.Unknown;

        /// <summary>
        /// NameStatus is written as a string such as 2 while the flags stay booleans, so JSON
        /// readers get the numeric code as text rather than the enum name.
        /// </summary>
        public void WriteJson(JsonWriter jsonWriter)
        {
			jsonWriter.WriteStartObject();
			jsonWriter.WritePropertyNameValue("Ticked", Ticked);
			jsonWriter.WritePropertyNameValue("Redacted", Redacted);
			string status = "0";
			switch (NameStatus)
			{
				case PatientNameStatus.NoMatch:
					status = "1";
					break;
				case PatientNameStatus.PartialMatch:
					status = "2";
					break;
				case PatientNameStatus.FullMatch:
					status = "3";
					break;
				case PatientNameStatus.Unknown:
				default:
					status = "0";
					break;
			}
			jsonWriter.WritePropertyNameValue("NameStatus", status);
			jsonWriter.WritePropertyNameValue("Seen", Seen);
			jsonWriter.WriteEndObject();
        }

        /// <summary>
        /// Unlike JSON and XML, this text shows the enum name of NameStatus and leaves out
        /// Redacted.
        /// </summary>
        public void WriteText(StringBuilder stringBuilder)
        {
            stringBuilder.Append(String.Format("State - Ticked: {0}, NameStatus: {1}, Seen: {2}", Ticked, NameStatus, Seen));
        }

        /// <summary>
        /// Writes Ticked, Redacted, the numeric name status and Seen; the redaction interface is
        /// ignored, because none of these fields carry text.
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("PageState");
            xmlWriter.WriteElementString("Ticked", Ticked.ToString());
            xmlWriter.WriteElementString("Redacted", Redacted.ToString());
            string status = "0";
            switch (NameStatus)
            {
                case PatientNameStatus.NoMatch:
                    status = "1";
                    break;
                case PatientNameStatus.PartialMatch:
                    status = "2";
                    break;
                case PatientNameStatus.FullMatch:
                    status = "3";
                    break;
                case PatientNameStatus.Unknown:
                default:
                    status = "0";
                    break;
            }
            xmlWriter.WriteElementString("NameStatus", status);
            xmlWriter.WriteElementString("Seen", Seen.ToString());
            xmlWriter.WriteEndElement();
        }
    }
}
