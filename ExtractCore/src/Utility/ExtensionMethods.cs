/*
 * Extension helpers that turn DateFormat values into words for XML or JSON and back, print dates
 * at the precision a DateFormat gives, and write XML elements or JSON properties. The IfNotEmpty
 * variants leave out both name and value when the text is null or empty, so readers must treat a
 * missing entry as empty.
 */
using System;
using System.Security;
using System.Xml.Serialization;
using ExtractCore.Patient;
using Newtonsoft.Json;

namespace ExtractCore.Utility
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the xml/json ready word for a given enum value
        /// </summary>
        public static string ToString(this DateFormat dateFormat)
        {
            // Maps each named format to the word FromString accepts back; any other value becomes
            // NotKnown.
            switch (dateFormat)
            {
                case DateFormat.Full:
                    return "Full";
                case DateFormat.MonthYear:
                    return "MonthYearOnly";
                case DateFormat.Year:
                    return "YearOnly";
                default:
                    return "NotKnown";
            }
        }

        /// <summary>
        /// Returns the given enum value from an xml/json ready word
        /// </summary>
        public static DateFormat FromString(this DateFormat dateFormat, string value)
        {
            // Matching ignores case, so "yearonly" and "YearOnly" both give Year. The receiver
            // value is never read, and value must not be null.
            switch (value.ToUpperInvariant())
            {
                case "FULL":
                    return DateFormat.Full;
                case "MONTHYEARONLY":
                    return DateFormat.MonthYear;
                case "YEARONLY":
                    return DateFormat.Year;
                case "NOTKNOWN":
                    return DateFormat.NotKnown;
                // Unrecognised words fall back to Full, not NotKnown.
                default:
                    return DateFormat.Full;
            }
        }

        /// <summary>
        /// The date as people read it, to the precision the format gives: for example
        /// 04-Mar-2021 (Full, DateOnly), Mar-2021 (MonthYear), 2021 (Year) or Not Known.
        /// </summary>
        public static string ToNiceString(this DateTime date, DateFormat dateFormat)
        {
            // Month abbreviations come from the current culture, so the text varies with the
            // machine's settings.
            switch (dateFormat)
            {
                case DateFormat.Full:
                    return date.ToString("dd-MMM-yyyy");
                case DateFormat.MonthYear:
                    return date.ToString("MMM-yyyy");
                case DateFormat.Year:
                    return date.ToString("yyyy");
                // NotKnown and any other value print this fixed text whatever the date holds.
                default:
                    return "Not Known";
            }
        }

        public static string ToNiceString(this RedactableDateTimeValue date, DateFormat dateFormat)
        {
            // Formats only the underlying Value; Included and any redactions are not applied here.
            return date.Value.ToNiceString(dateFormat);
        }

        public static void WriteElementStringIfNotEmpty(this System.Xml.XmlWriter xmlWriter, string elementName, string elementContents)
        {
            // Null or empty contents leave out the element entirely rather than writing an empty
            // one.
            if (string.IsNullOrEmpty(elementContents))
                return;

            xmlWriter.WriteElementString(elementName, elementContents);
        }

        /// <summary>
        /// Because T is unconstrained, the call binds to JsonWriter.WriteValue(object), which
        /// writes according to the value's runtime type.
        /// </summary>
        public static void WritePropertyNameValue<T>(this JsonWriter writer, string key, T value)
        {
            writer.WritePropertyName(key);
            writer.WriteValue(value);
        }

        public static void WritePropertyNameValueIfNotEmpty(this JsonWriter writer, string key, string value)
        {
            // The property name is skipped too, so the JSON has no key at all for a null or empty
            // value.
            if (string.IsNullOrEmpty(value))
                return;

            writer.WritePropertyName(key);
            writer.WriteValue(value);
        }
    }
}
