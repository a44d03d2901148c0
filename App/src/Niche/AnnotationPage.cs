/*
 * Reads a page of rectangle annotations from XML and writes it back out as XML, JSON or a one-line
 * text summary. Inflate builds one AnnotationRect from each AnnotationRect child of the page node.
 * The write methods pass their own writer to each rectangle, so the rectangle's output nests
 * inside the page's element or object.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ExtractCore;
using ExtractCore.Utility;
using Newtonsoft.Json;
using XmlUtil = ExtractCore.Utility.Xml;

namespace App.Niche
{
    public class AnnotationPage : IExportable
    {
        public List<AnnotationRect> Annotations = new List<AnnotationRect>();

        public int Index;

        public static AnnotationPage Inflate(XmlNode node)
        {
            return AnnotationPage.Inflate(node, 0);
        }

        /// <summary>
        /// When the node has no pageindex attribute, the caller's hint becomes the index, and the
        /// one-argument overload passes 0. Only direct AnnotationRect children are read, in
        /// document order.
        /// </summary>
        public static AnnotationPage Inflate(XmlNode node, int hint)
        {
            var page = new AnnotationPage();

            if (node.Attributes["pageindex"] == null)
            {
                page.Index = hint;
            }
            else
            {
                page.Index = XmlUtil.TryGetAttributeInt(node, "pageindex");
            }

            var nl = node.SelectNodes("AnnotationRect");
            foreach (XmlNode n in nl)
            {
                page.Annotations.Add(AnnotationRect.Inflate(n));
            }

            return page;
        }

        public void WriteJson(JsonWriter jsonWriter)
        {
            jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyNameValue("Index", Index);
            jsonWriter.WritePropertyName("Annotations");

            jsonWriter.WriteStartArray();
            foreach (var annotation in Annotations)
            {
                annotation.WriteJson(jsonWriter);
            }
            jsonWriter.WriteEndArray();
            jsonWriter.WriteEndObject();
        }

        /// <summary>
        /// Writes only the index and the count, for example "Page: index=3, annotationct=2", and
        /// not the rectangles themselves.
        /// </summary>
        public void WriteText(StringBuilder stringBuilder)
        {
            stringBuilder.Append(string.Format("Page: index={0}, annotationct={1}", Index, Annotations.Count));
        }

        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("Page");
            xmlWriter.WriteAttributeString("pageindex", Index.ToString());

            foreach (var annotation in Annotations)
            {
                annotation.WriteXml(xmlWriter, null);
            }

            xmlWriter.WriteEndElement();
        }
    }
}
