/*
 * Tracks the review state of one attachment: an id, tick and download flags, and a set of page
 * states numbered by position. It reads that state from XML and writes it to XML, JSON or text.
 * FromXml builds the object from an AttachmentState element and hands each PageState node to
 * PageState.FromXml. The write methods pass each page to PageState in the same way, so this class
 * never handles the page format itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using ExtractCore.Utility;
using Newtonsoft.Json;
using ExtractCore;

namespace App.WebService
{
    public class AttachmentState : IExportable
    {
		/// <summary>
		/// The paths start with a slash, so they are resolved from the document root; the given
		/// node must belong to a document whose root is an AttachmentState element. The // step
		/// collects PageState nodes at any depth below that root, in document order.
		/// </summary>
		public static AttachmentState FromXml(XmlNode root)
		{
			AttachmentState attachmentState = new AttachmentState();
            attachmentState.Ticked = ExtractCore.Utility.Xml.GetBool(root, "/AttachmentState/Ticked");
            attachmentState.Id = ExtractCore.Utility.Xml.GetValue(root, "/AttachmentState/Id");
            attachmentState.Downloaded = ExtractCore.Utility.Xml.GetBool(root, "/AttachmentState/Downloaded");

            XmlNodeList pageStateList = root.SelectNodes("/AttachmentState//PageState");
            if (pageStateList != null)
            {
                // Keys are assigned 0, 1, 2 and so on in document order, so three PageState nodes
                // become keys 0 to 2 whatever they contain.
                int i = 0;
                foreach (var pageStateNode in pageStateList)
                {
                    PageState pageState = PageState.FromXml((XmlNode)pageStateNode);
                    attachmentState.PageStates.Add(i, pageState);
                    i++;
                }
            }
			return attachmentState;
		}

        /// <summary>
        /// Report attached.
        /// </summary>
        public string Id = "";

        /// <summary>
        /// True when the attached report has been ticked to delete.
        /// </summary>
        public bool Ticked = false;

        public bool Redacted = false;

        public bool Downloaded = false;

        /// <summary>
        /// Page states keyed by position; FromXml fills the keys from zero upward.
        /// </summary>
        public Dictionary<int, PageState> PageStates = new Dictionary<int, PageState>();

		public void WriteJson(JsonWriter jsonWriter)
        {
			jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyNameValue("Id", Id);
            jsonWriter.WritePropertyNameValue("Ticked", Ticked);
            jsonWriter.WritePropertyNameValue("Downloaded", Downloaded);
			jsonWriter.WritePropertyName("PageStates");
			jsonWriter.WriteStartArray();
			foreach (var pageState in this.PageStates.Values)
			{
				pageState.WriteJson(jsonWriter);
			}
			jsonWriter.WriteEndArray();
			jsonWriter.WriteEndObject();
        }

        public void WriteText(StringBuilder stringBuilder)
        {
            stringBuilder.Append(string.Format("Attachment id: {0}, Pages: {1}", Id, PageStates.Count));
        }

        /// <summary>
        /// The redaction interface is only passed on to each page; the attachment's id and flags
        /// are written unchanged whatever value it has.
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("AttachmentState");
            xmlWriter.WriteElementString("Id", Id);
            xmlWriter.WriteElementString("Ticked", Ticked.ToString());
            xmlWriter.WriteElementString("Downloaded", Downloaded.ToString());

            xmlWriter.WriteStartElement("PageStates");
            foreach (var pageState in PageStates.Values)
                pageState.WriteXml(xmlWriter, redactionInterface);

            xmlWriter.WriteEndElement(); // PageStates
            xmlWriter.WriteEndElement(); // AttachmentState
        }
    }

}
