/*
 * Base for elements with an integer position and size. It supplies shared text, XML and JSON
 * output of those four values, plus a helper that reads them from a node's x, y, width and height
 * attributes.
 */
using System.Text;
using System.Xml;
using ExtractCore;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace App.Niche
{
    public abstract class PositionedElement:IExportable
    {
        public int X;
        public int Y;
        public int Width = 1;
        public int Height = 1;

        public PositionedElement(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public virtual void WriteText(StringBuilder stringBuilder)
        {
            stringBuilder.Append(string.Format("Pos: {0},{1}", X, Y));
            stringBuilder.Append(string.Format(" Size: {0},{1}", Width, Height));
        }

        /// <summary>
        /// Writes attributes only, so the caller must already have opened the element, as
        /// AnnotationRect.WriteXml does.
        /// </summary>
        public virtual void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteAttributeString("x", X.ToString());
            xmlWriter.WriteAttributeString("y", Y.ToString());
            xmlWriter.WriteAttributeString("width", Width.ToString());
            xmlWriter.WriteAttributeString("height", Height.ToString());
        }

        /// <summary>
        /// The ./@ paths read attributes of the node itself, not of its children.
        /// </summary>
        public static void LoadAttributes(XmlNode node
            , out int x
            , out int y
            , out int width
            , out int height)
        {
            x = node.GetInt("./@x");
            y = node.GetInt("./@y");
            width = node.GetInt("./@width");
            height = node.GetInt("./@height");
        }

        /// <summary>
        /// Writes properties without opening an object, so overriding classes wrap this call
        /// between their own start and end of object.
        /// </summary>
        public virtual void WriteJson(JsonWriter jsonWriter)
        {
            jsonWriter.WritePropertyNameValue("x", X);
            jsonWriter.WritePropertyNameValue("y", Y);
            jsonWriter.WritePropertyNameValue("width", Width);
            jsonWriter.WritePropertyNameValue("height", Height);
        }
    }

}
