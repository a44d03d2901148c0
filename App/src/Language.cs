using System;
using System.Collections.Generic;
using System.Xml;
using ExtractCore.Utility;

namespace App
{
    /// <summary>
    /// The texts shown for status codes. A language resource is XML of the form
    /// &lt;Codes&gt;&lt;Code name="Emis_AccessDenied"&gt;title || fix&lt;/Code&gt;…&lt;/Codes&gt;, keyed by the name of a
    /// Status.Codes or StatusApp.Codes member; a text may hold {0}… for the status details.
    /// </summary>
    public static class Language
    {
        private static readonly Dictionary<string, string> iTexts = new Dictionary<string, string>();
        private static readonly object iLock = new object();

        /// <summary>
        /// Loads the texts of a language resource. With aReplace the texts loaded before are
        /// dropped first; otherwise the new texts are added over them.
        /// </summary>
        public static void LoadFromResource(string aResource, bool aReplace)
        {
            var doc = new XmlDocument();
            doc.LoadXml(aResource);
            lock (iLock)
            {
                if (aReplace)
                {
                    iTexts.Clear();
                }
                foreach (XmlNode node in doc.SelectNodes("/Codes/Code"))
                {
                    var name = node.Attributes["name"];
                    if (name != null && !string.IsNullOrEmpty(name.Value))
                    {
                        iTexts[name.Value] = node.InnerText.Trim();
                    }
                }
            }
            RLog.Debug("Language texts loaded: " + iTexts.Count);
        }

        /// <summary>
        /// The text of the code. StatusApp codes are carried as Status.Codes values, so a value that
        /// Status.Codes does not name is looked up by its StatusApp.Codes name. A code with no text
        /// gives its name.
        /// </summary>
        public static string GetValue(Status.Codes aCode)
        {
            string name;
            if (Enum.IsDefined(typeof(Status.Codes), aCode))
            {
                name = aCode.ToString();
            }
            else if (Enum.IsDefined(typeof(StatusApp.Codes), (int)aCode))
            {
                name = ((StatusApp.Codes)(int)aCode).ToString();
            }
            else
            {
                name = ((int)aCode).ToString();
            }

            lock (iLock)
            {
                string text;
                if (iTexts.TryGetValue(name, out text))
                {
                    return text;
                }
            }
            return name;
        }
    }
}
