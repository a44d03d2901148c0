/*
 * Reads values from parsed XML and serializes an integer that carries redaction metadata.
 * RedactableIntValue writes its value plus an Included flag as XML or JSON, and its FromXml reads
 * either that shape or a bare integer element through the Xml helpers. The Xml helpers evaluate
 * XPath paths relative to a given node. When a path matches nothing or the text does not parse,
 * they return an empty string, 0, false or DateTime.MinValue. ParseDocument turns raw text into a
 * document and wraps parse errors in its own exception type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

using ExtractCore.Utility;

namespace ExtractCore.Utility
{
  /// <summary>
  /// Used for redaction metadata
  /// </summary>
  public class RedactableIntValue : RedactableValue<int>
  {
    /// <summary>
    /// Defaults the value to 0.
    /// </summary>
    public RedactableIntValue()
      : base(0)
    {
    }

    public RedactableIntValue(int val)
      : base(val)
    {
    }

    public override string ToString()
    {
      return _value.ToString();
    }

    /// <summary>
    /// Value and Included become child elements. The flag is written by bool.ToString as "True" or
    /// "False", which GetBool reads back because bool parsing ignores case.
    /// </summary>
    public override void WriteXml(string tagName, XmlWriter writer)
    {
      writer.WriteStartElement(tagName);

      writer.WriteElementString("Value", this.Value.ToString());
      writer.WriteElementString("Included", this.Included.ToString());

      writer.WriteEndElement();
    }

    /// <summary>
    /// Both members are written as JSON strings, not as a number and a boolean.
    /// </summary>
    public override void WriteJson(string tagName, Newtonsoft.Json.JsonWriter writer)
    {
      writer.WritePropertyName(tagName);
      writer.WriteStartObject();
      writer.WritePropertyNameValue("Value", this.Value.ToString());
      writer.WritePropertyNameValue("Included", this.Included.ToString());
      writer.WriteEndObject();
    }

    static public RedactableIntValue FromXml(XmlNode node)
    {
      RedactableIntValue aRtn = new RedactableIntValue();
      // A missing node yields a default instance with value 0.
      if (node == null)
      {
        return aRtn;
      }

      // Two shapes are accepted. <X><Value>5</Value><Included>False</Included></X> gives 5,
      // excluded. <X>5</X> reads the node's own text and gives 5, included. A Value child with no
      // Included child also counts as included.
      if (Xml.HasNode(node, "Value"))
      {
        aRtn.Value = Xml.GetInt(node, "Value");
        if (Xml.HasNode(node, "Included"))
        {
          aRtn.Included = Xml.GetBool(node, "Included");
        }
        else
        {
          aRtn.Included = true;
        }
      }
      else
      {
        aRtn.Value = Xml.GetInt(node, ".");
        aRtn.Included = true;
      }

      return aRtn;
    }
  }

  /// <summary>
  /// Xml Utility functions
  /// </summary>
  public static class Xml
  {
    /// <summary>
    /// Wraps the XmlException raised by LoadXml, so callers catch a single project exception type.
    /// </summary>
    public class ParseDocumentException : ExtractException
    {
      public ParseDocumentException()
      {
      }

      public ParseDocumentException(Exception inner)
        : base(inner)
      {
      }
    }

    public static XmlDocument ParseDocument(string xml, string xmlNamespace = "")
    {
      return ParseDocument(
        xml, 
        new List<string>() { xmlNamespace }
        );
    }

    public static XmlDocument ParseDocument(string xml, List<string> namespaces)
    {
      // Every occurrence of each string is removed from the raw text before parsing, wherever it
      // appears and not only inside namespace declarations.
      foreach (string s in namespaces)
      {
        // String.Replace throws on an empty search string, so empty entries are skipped, including
        // the default argument passed by the other overload.
        if (!string.IsNullOrEmpty(s))
        {
          xml = xml.Replace(s, string.Empty);
        }
      }

      XmlDocument doc = new XmlDocument();
      try
      {
        doc.LoadXml(xml);
      }
      catch (XmlException e)
      {
        throw new ParseDocumentException(e);
      }

      return doc;
    }

    public static bool HasNode(this XmlNode node, string path)
    {
      return node.SelectSingleNode(path) != null;
    }
    
    /// <summary>
    /// OuterXml includes the node's own tags and attributes, not just its text; a missing node
    /// gives an empty string.
    /// </summary>
    public static string GetValueXml(XmlNode node, string path)
    {
      XmlNode aNode = node.SelectSingleNode(path);
      if (aNode != null)
      {
        return aNode.OuterXml.Trim();
      }
      else
      {
        return "";
      }
    }

    /// <summary>
    /// InnerText joins the text of all descendants, then the result is trimmed; a missing node
    /// gives an empty string.
    /// </summary>
    public static string GetValue(this XmlNode node, string path)
    {
      XmlNode aNode = node.SelectSingleNode(path);
      if (aNode != null)
      {
        return aNode.InnerText.Trim();
      }
      else
      {
        return "";
      }
    }

    /// <summary>
    /// Same as GetValue, but the manager resolves prefixed names in the path.
    /// </summary>
    public static string GetValue(XmlNode node, string path, XmlNamespaceManager nsMgr)
    {
      XmlNode aNode = node.SelectSingleNode(path, nsMgr);
      if (aNode != null)
      {
        return aNode.InnerText.Trim();
      }
      else
      {
        return "";
      }
    }

    public static XmlNode GetNode(XmlNode node, string path)
    {
      return node.SelectSingleNode(path);
    }

    public static RedactableStringValue GetRedactableValue(XmlNode node, string path)
    {
      return RedactableStringValue.FromXml(GetNode(node, path));
    }

    public static RedactableDateTimeValue GetRedactableDate(XmlNode node, string path, bool aSearchUpwards = false)
    {
      return RedactableDateTimeValue.FromXml(GetNode(node, path));
    }

    public static RedactableIntValue GetRedactableInt(XmlNode node, string path)
    {
      return RedactableIntValue.FromXml(GetNode(node, path));
    }

    /// <summary>
    /// A missing node, empty text or a non-integer gives 0, because TryParse sets its output to 0
    /// on failure.
    /// </summary>
    public static int GetInt(this XmlNode node, string path)
    {
      string val = GetValue(node, path);
      int intVal = 0;
      if (val.Length >= 0)
      {
        int.TryParse(val, out intVal);
      }
      return intVal;
    }

    public static double GetDouble(this XmlNode node, string path)
    {
      string val = GetValue(node, path);
      double doubleVal = 0;
      double.TryParse(val, out doubleVal);
      return doubleVal;
    }

    /// <summary>
    /// Only "true" or "false" in any case will parse; "1", "yes", other text or a missing node all
    /// give false.
    /// </summary>
    public static bool GetBool(this XmlNode node, string path)
    {
      string val = GetValue(node, path);
      bool boolVal = false;
      bool.TryParse(val, out boolVal);
      return boolVal;
    }

    public static bool HasAttribute(XmlNode node, string name)
    {
      // Attributes is null for nodes that are not elements, such as text nodes.
      if (node.Attributes == null)
      {
        return false;
      }
      if (node.Attributes[name] == null)
      {
        return false;
      }
      return true;
    }

    public static int TryGetAttributeInt(XmlNode node, string name)
    {
      if (node.Attributes == null)
      {
        return 0;
      }
      if (node.Attributes[name] == null)
      {
        return 0;
      }
      int val = 0;
      int.TryParse(node.Attributes[name].Value, out val);
      return val;
    }

    public static string TryGetAttributeValue(this XmlNode node, string name)
    {
      if (node.Attributes == null)
      {
        return string.Empty;
      }
      if (node.Attributes[name] == null)
      {
        return string.Empty;
      }

      return node.Attributes[name].Value.ToString();
    }

    public static bool TryGetAttributeBool(XmlNode node, string name)
    {
      if (node.Attributes == null)
      {
        return false;
      }
      if (node.Attributes[name] == null)
      {
        return false;
      }

      // Only "true", compared case-insensitively, counts; any other value gives false.
      return (string.Compare(node.Attributes[name].Value.ToString(), "true", StringComparison.InvariantCultureIgnoreCase) == 0);
    }

    public static DateTime TryGetAttributeDate(this XmlNode node, string name)
    {
      // Get the attribute value as string
      string value = TryGetAttributeValue(node, name);

      // Return minimum datetime for an empty value
      if (string.IsNullOrEmpty(value))
      {
        return DateTime.MinValue;
      }

      DateTime result = DateTime.MinValue;

      string[] formats = { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };

      // Only a plain date or a date with a "T" and time to the second is accepted; anything else,
      // such as a day-first date, leaves result at MinValue.
      DateTime.TryParseExact(value, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);

      return result;
    }

    public static DateTime GetDate(XmlNode node, string path, bool aSearchUpwards = false)
    {
      return GetDate(node, path, "", aSearchUpwards);
    }

    public static DateTime GetDate(XmlNode node, string path, string aTimePath, bool aSearchUpwards = false)
    {
      XmlNode aCurrentNode = node;

      string val = "";
      // With upward search on, the path is retried at each ancestor until a non-empty value is
      // found or the root is passed; otherwise only the starting node is tried.
      while (true)
      {
        val = GetValue(aCurrentNode, path);
        // We found anything?
        if (string.IsNullOrEmpty(val) == false || aSearchUpwards == false || aCurrentNode.ParentNode == null)
        {
          break;
        }
        aCurrentNode = aCurrentNode.ParentNode; // try again at the parent node
      }

      // The time is read from the node where the loop stopped. "00:00" is ignored, and any other
      // time is joined with a space so the "date HH:mm" formats can match.
      if (aTimePath.Length > 0)
      {
        string tim = GetValue(aCurrentNode, aTimePath);
        if (tim.Length > 0 && tim != "00:00")
        {
          val += " " + tim;
        }
      }

      // "Not Known" in any case, an empty value, or text that matches no format gives MinValue.
      if (val.Length > 0 && !val.Equals("Not Known", StringComparison.OrdinalIgnoreCase))
      {
        // Matched exactly with the invariant culture. Partial forms set the missing parts to 1, so
        // "MM/yyyy" becomes the first of that month and "yyyy" becomes the first of January.
        string[] formats = { "yyyy-MM-ddTHH:mm:ss.0Z", "yyyy-MM-ddTHH:mm:ss", "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "dd/MM/yyyy", "MM/yyyy HH:mm:ss", "MM/yyyy HH:mm", "MM/yyyy", "yyyy HH:mm:ss", "yyyy HH:mm", "yyyy", 
                             "yyyy-MM-dd", "dd/MM/yyyy HH:mm:ss tt" };
        DateTime dateVal;
        if (DateTime.TryParseExact(val, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateVal))
        {
          return dateVal;
        }
      }
      return DateTime.MinValue;
    } // End of GetDate
  }

}
