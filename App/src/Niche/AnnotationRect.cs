/*
 * Holds one annotation rectangle: its position and size from PositionedElement, plus colours,
 * opacity, rotation and the DictName, Who, Word and When text fields. Inflate reads these from an
 * AnnotationRect node's attributes, and WriteXml writes them back under the same attribute names,
 * with colours as comma-separated R,G,B. WriteJson writes hex colours and lets the base class add
 * the geometry inside the same object.
 */
using System;
using System.Xml;
using ExtractCore.Utility;
using Newtonsoft.Json;
using Color = System.Drawing.Color;

namespace App.Niche
{
    public class AnnotationRect : PositionedElement
    {
        public float Opacity;
        public float Rotation;
        public Color FillColor = Color.Black;
        public Color OutlineColor = Color.Black;
        public string DictName = string.Empty;
        public string Who = string.Empty;
        public string Word = string.Empty;
        /// <summary>
        /// It is nullable, and both writers put the current time in its place whenever it has no
        /// value.
        /// </summary>
        public DateTime? When = DateTime.MinValue;

        public AnnotationRect(int x, int y, int width, int height, float rotation = 0f)
            : base(x, y, width, height)
        {
            this.Rotation = rotation;
        }

        /// <summary>
        /// Geometry is read by LoadAttributes before the object is built. The constructor's
        /// rotation argument is therefore left at 0, and the initializer then replaces it with the
        /// Rotation attribute.
        /// </summary>
        public static AnnotationRect Inflate(XmlNode node)
        {
            int x, y, w, h;
            LoadAttributes(node, out x, out y, out w, out h);

            var result = new AnnotationRect(x, y, w, h)
            {
                FillColor = ParseColour(node.TryGetAttributeValue("FillColor")),
                OutlineColor = ParseColour(node.TryGetAttributeValue("OutlineColor")),
                Opacity = node.GetSafeFloat("@Opacity"),
                Rotation = node.GetSafeFloat("@Rotation"),
                DictName = node.TryGetAttributeValue("DictName"),
                When = node.TryGetAttributeDate("When"),
                Who = node.TryGetAttributeValue("Who"),
                Word = node.TryGetAttributeValue("Word")
            };

            return result;
        }

        /// <summary>
        /// Expects "R,G,B". "255,0,0" gives red, while a value with any other number of parts, such
        /// as "12,34", keeps all three components at 0 and gives black. A part that does not parse
        /// also becomes 0. Components outside 0 to 255 make FromArgb throw, and that error, like
        /// Split on a null value, lands in the catch and returns black.
        /// </summary>
        private static Color ParseColour(String value)
        {
            try
            {
                var parts = value.Split(',');
                var r = 0;
                var g = 0;
                var b = 0;
                if (parts.Length == 3)
                {
                    int.TryParse(parts[0], out r);
                    int.TryParse(parts[1], out g);
                    int.TryParse(parts[2], out b);
                }

                return Color.FromArgb(r, g, b);
            }
            catch
            {
                return Color.Black;
            }
        }

        private void WriteColourAttribute(XmlWriter writer, string name, Color color)
        {
            writer.WriteAttributeString(name, string.Format("{0},{1},{2}", color.R, color.G, color.B));
        }

        public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("AnnotationRect");
            base.WriteXml(xmlWriter, redactionInterface);
            xmlWriter.WriteAttributeString("FillColor", string.Format("{0},{1},{2}", FillColor.R, FillColor.G, FillColor.B));
            xmlWriter.WriteAttributeString("OutlineColor", string.Format("{0},{1},{2}", OutlineColor.R, OutlineColor.G, OutlineColor.B));
            xmlWriter.WriteAttributeString("Opacity", XmlConvert.ToString(Opacity));
            xmlWriter.WriteAttributeString("Rotation", XmlConvert.ToString(Rotation));
            xmlWriter.WriteAttributeString("DictName", DictName);
            // The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss timestamp with no time zone
            // offset.
            xmlWriter.WriteAttributeString("When", When.HasValue ? When.Value.ToString("s") : DateTime.Now.ToString("s"));
            xmlWriter.WriteAttributeString("Who", Who);
            xmlWriter.WriteAttributeString("Word", Word);
            xmlWriter.WriteEndElement();
        }

        public override void WriteJson(JsonWriter jsonWriter)
        {
            jsonWriter.WriteStartObject();
            jsonWriter.WritePropertyNameValue("FillColor", FillColor.ToHexOpaqueString());
            jsonWriter.WritePropertyNameValue("OutlineColor", OutlineColor.ToHexOpaqueString());
            jsonWriter.WritePropertyNameValue("DictName", DictName);
            jsonWriter.WritePropertyNameValue("When", When.HasValue ? When.Value.ToString("s") : DateTime.Now.ToString("s"));
            jsonWriter.WritePropertyNameValue("Who", Who);
            jsonWriter.WritePropertyNameValue("Word", Word);

            // The base writes x, y, width and height as bare properties, so it must run after this
            // object is opened and before it is closed.
            base.WriteJson(jsonWriter);
            jsonWriter.WriteEndObject();
        }
    }
}
