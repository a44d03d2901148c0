using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using ExtractCore;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{
    /// <summary>A list of users</summary>
    public abstract class UserList : List<User>, IExportable
    {
        /// <summary>Inflate a user list from xml</summary>
        /// <param name="xml">An xml string</param>
        public abstract void Inflate(string xml);

        /// <summary>Write a list of users as text e.g. for the log file. Note redactionInterface is not supported and will be ignored.</summary>
        /// <param name="stringBuilder">Writer for output</param>
        public void WriteText(StringBuilder stringBuilder)
        {
            // Only the count is written here; the users themselves are not listed in text output.
            stringBuilder.AppendFormat("Userlist, ct = {0}{1}", Count, Environment.NewLine);
        }

        /// <summary>Write a list of users to an xml file</summary>
        /// <param name="xmlWriter">File for output</param>
        /// <param name="redactionInterface">Redaction context if being redacted (not supported)</param>
        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
        {
            xmlWriter.WriteStartElement("Users");
            // Users are written in list order, each through User.WriteXml, which ignores
            // redaction.
            foreach (User user in this)
            {
                user.WriteXml(xmlWriter, redactionInterface);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>Write a list of users to an json file</summary>
        /// <param name="writer">Json writer</param>
        public void WriteJson(JsonWriter writer)
        {
            // The array is wrapped in an object, as {"Users":[...]}, and is empty when the list is
            // empty.
            writer.WriteStartObject();

            writer.WritePropertyName("Users");
            writer.WriteStartArray();
            foreach (User user in this)
            {
                user.WriteJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }
}
