/*
 * Lets a type write itself as XML, JSON or text into a writer or builder the caller supplies.
 */
using System.Text;
using System.Xml;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore
{
    public interface IExportable
    {
        void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface);
        void WriteJson(JsonWriter jsonWriter);
        void WriteText(StringBuilder stringBuilder);
    }
}
