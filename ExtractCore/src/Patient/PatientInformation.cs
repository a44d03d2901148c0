/*
 * Models a patient's address and two kinds of record item, alerts and allergies, and writes each
 * as XML, JSON, plain text or a one-line summary. Alert and Allergy extend Item. Each writer and
 * lookup calls the base version first and then adds its own fields, so shared fields come before
 * the subclass fields in both output and name lookup. When a redaction interface is passed to XML
 * writing, each extra field goes through Item.RedactString in insurer-redacted mode; otherwise the
 * field writes itself along with its redaction metadata. Writing an item's XML or JSON sets its
 * Exported flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security;

using ExtractCore.Utility;

using Newtonsoft.Json;

namespace ExtractCore.Patient
{
  /// <summary>
  /// Address lines are written from their raw values in JSON and text; in XML only when no
  /// redaction interface is given.
  /// </summary>
  public class Address : IExportable
  {
    /// <summary>
    /// Each line starts as an empty redactable value, so the writers and ToString can read .Value
    /// directly unless a caller assigns null.
    /// </summary>
    public RedactableStringValue County { get; set; } = new RedactableStringValue();
    public RedactableStringValue HouseName { get; set; } = new RedactableStringValue();
    public RedactableStringValue HouseNo { get; set; } = new RedactableStringValue();
    public RedactableStringValue PostCode { get; set; } = new RedactableStringValue();
    public RedactableStringValue Road { get; set; } = new RedactableStringValue();
    public RedactableStringValue Town { get; set; } = new RedactableStringValue();
    public RedactableStringValue Village { get; set; } = new RedactableStringValue();

    /// <summary>
    /// Delegates with a null item; if an interface is given, it is still applied to every line.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter xmlWriter, IRedactionInterface redactionInterface = null)
    {
      WriteXml(xmlWriter, redactionInterface, null);
    }

    /// <summary>
    /// Without a redaction interface the raw values are written; with one, each line goes
    /// through the engine for the given item, so that item's exclusion applies too.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter xmlWriter, IRedactionInterface redactionInterface, Item item)
    {
      // Decided per line by the interface alone. A null interface yields the raw value; otherwise
      // the line is redacted in insurer-redacted mode against the given item, which may be null.
      string Text(RedactableStringValue value) => redactionInterface == null ? value.Value : Item.RedactString(value, redactionInterface, RedactionMode.InsurerRedacted, item);

      xmlWriter.WriteStartElement("Address");

      // Elements are written in this fixed order, not the property order, and each one is emitted
      // even when its value is empty.
      xmlWriter.WriteElementString("HouseName", Text(HouseName));
      xmlWriter.WriteElementString("HouseNo", Text(HouseNo));
      xmlWriter.WriteElementString("Road", Text(Road));
      xmlWriter.WriteElementString("Village", Text(Village));
      xmlWriter.WriteElementString("Town", Text(Town));
      xmlWriter.WriteElementString("County", Text(County));
      xmlWriter.WriteElementString("PostCode", Text(PostCode));

      xmlWriter.WriteEndElement();
    }

    public void WriteJson(JsonWriter writer)
    {
      // Written as a nested property, so the caller must already have an object open on the
      // writer; values are raw, with no redaction.
      writer.WritePropertyName("Address");
      writer.WriteStartObject();

      writer.WritePropertyName("HouseName");
      writer.WriteValue(HouseName.Value);
      writer.WritePropertyName("HouseNo");
      writer.WriteValue(HouseNo.Value);
      writer.WritePropertyName("Road");
      writer.WriteValue(Road.Value);
      writer.WritePropertyName("Village");
      writer.WriteValue(Village.Value);
      writer.WritePropertyName("Town");
      writer.WriteValue(Town.Value);
      writer.WritePropertyName("County");
      writer.WriteValue(County.Value);
      writer.WritePropertyName("PostCode");
      writer.WriteValue(PostCode.Value);

      writer.WriteEndObject();
    }

    public override string ToString()
    {
      // Uses the platform newline, giving one escaped line per non-empty part.
      return ToString(System.Environment.NewLine);
    }

    /// <summary>
    /// Skips null or empty parts, escapes XML special characters in each part, and appends the
    /// separator after every kept part, including the last. Example: Road "A &amp; B", Town "X" and
    /// separator ", " give "A &amp;amp; B, X, "; when all parts are empty the result is an empty
    /// string.
    /// </summary>
    public string ToString(string separator)
    {
      StringBuilder str = new StringBuilder();
      if (!string.IsNullOrEmpty(HouseName.Value))
      {
        str.Append(SecurityElement.Escape(HouseName.Value) + separator);
      }
      if (!string.IsNullOrEmpty(HouseNo.Value))
      {
        str.Append(SecurityElement.Escape(HouseNo.Value) + separator);
      }
      if (!string.IsNullOrEmpty(Road.Value))
      {
        str.Append(SecurityElement.Escape(Road.Value) + separator);
      }
      if (!string.IsNullOrEmpty(Village.Value))
      {
        str.Append(SecurityElement.Escape(Village.Value) + separator);
      }
      if (!string.IsNullOrEmpty(Town.Value))
      {
        str.Append(SecurityElement.Escape(Town.Value) + separator);
      }
      if (!string.IsNullOrEmpty(County.Value))
      {
        str.Append(SecurityElement.Escape(County.Value) + separator);
      }
      if (!string.IsNullOrEmpty(PostCode.Value))
      {
        str.Append(SecurityElement.Escape(PostCode.Value) + separator);
      }

      return str.ToString();
    }

    public void WriteText(StringBuilder stringBuilder)
    {
      // Unlike ToString, every line is written even when empty, and each value is formatted
      // through its own ToString without escaping.
      stringBuilder.AppendFormat("HouseName: {0}{1}", HouseName, Environment.NewLine);
      stringBuilder.AppendFormat("HouseNo: {0}{1}", HouseNo, Environment.NewLine);
      stringBuilder.AppendFormat("Road: {0}{1}", Road, Environment.NewLine);
      stringBuilder.AppendFormat("Village: {0}{1}", Village, Environment.NewLine);
      stringBuilder.AppendFormat("Town: {0}{1}", Town, Environment.NewLine);
      stringBuilder.AppendFormat("County: {0}{1}", County, Environment.NewLine);
      stringBuilder.AppendFormat("PostCode: {0}{1}", PostCode, Environment.NewLine);
    }
  }

  /// <summary>
  /// Item within medical record representing an alert.
  /// </summary>
  public class Alert : Item
  {
    public RedactableStringValue Severity { get { return _severity; } set { _severity = value; } }
    protected RedactableStringValue _severity = new RedactableStringValue();

    /// <summary>
    /// Starts with the date in ClientDateFormat, then adds " - " and each non-empty field in the
    /// order user, term, free text, severity. A term "X" with severity "High" and no user or text
    /// gives "&lt;date&gt; - X - High".
    /// </summary>
    public override string ToShortString()
    {
      StringBuilder buf = new StringBuilder();
      buf.Append(Date.ToString(ClientDateFormat));
      if (!string.IsNullOrEmpty(User.Value))
      {
        buf.Append(" - ");
        buf.Append(User);
      }
      if (!string.IsNullOrEmpty(Term.Value))
      {
        buf.Append(" - ");
        buf.Append(Term);
      }
      if (!string.IsNullOrEmpty(FreeText.Value))
      {
        buf.Append(" - ");
        buf.Append(FreeText);
      }
      if (!string.IsNullOrEmpty(Severity.Value))
      {
        buf.Append(" - ");
        buf.Append(Severity);
      }

      return buf.ToString();
    }
    public override string TypeString()
    {
      return "Alert";
    }

    /// <summary>
    /// The Alert element is opened before the base writes the shared fields, so all fields sit
    /// inside it, and Severity comes last.
    /// </summary>
    public override void WriteXml(System.Xml.XmlWriter xmlWriter, IRedactionInterface redactor)
    {
      xmlWriter.WriteStartElement("Alert");
      base.WriteXml(xmlWriter, redactor);

      // Without an interface, Severity writes itself together with its redaction metadata; with
      // one, only the redacted text is written, as a plain element.
      if (redactor == null)
      {
        Severity.WriteXml("Severity", xmlWriter);
      }
      else
      {
        xmlWriter.WriteElementString("Severity", RedactString(Severity, redactor, RedactionMode.InsurerRedacted, this));
      }

      xmlWriter.WriteEndElement();

      // Set only after the closing tag is written, so an exception partway through leaves the
      // alert unmarked.
      Exported = true;
    }

    public override void WriteJson(JsonWriter writer)
    {
      // Writes a complete object, so the caller supplies the enclosing array or property; the
      // "Type" property comes first and carries the kind name.
      writer.WriteStartObject();

      writer.WritePropertyNameValue("Type", "Alert");
      base.WriteJson(writer);
      Severity.WriteJson("Severity", writer);

      writer.WriteEndObject();

      Exported = true;
    }

    /// <summary>
    /// Writes Severity's raw value whatever interface is passed, and unlike WriteXml it leaves
    /// Exported unchanged.
    /// </summary>
    public override void WriteXmlCompliance(System.Xml.XmlWriter xmlWriter, IRedactionInterface redactionInterface)
    {
      xmlWriter.WriteStartElement("Alert");
      base.WriteXmlCompliance(xmlWriter, redactionInterface);

      xmlWriter.WriteElementString("Severity", Severity.Value);
      xmlWriter.WriteEndElement();
    }

    public override void WriteText(StringBuilder stringBuilder)
    {
      base.WriteText(stringBuilder);
      stringBuilder.AppendLine("Severity: " + Severity);
    }

    /// <summary>
    /// A base result wins only when it is non-empty; an empty base value falls through to this
    /// class's fields. Names match in any case, e.g. "SEVERITY", and unknown names give an empty
    /// string.
    /// </summary>
    public override string GetFieldValue(string name)
    {
      string rtn = base.GetFieldValue(name);
      if (!string.IsNullOrEmpty(rtn))
      {
        return rtn;
      }

      switch (name.ToLower())
      {
        case "severity":
          return Severity.Value;
        default:
          break;
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns the field object itself, so callers can change its redaction state; null means no
    /// class in the chain knows the name.
    /// </summary>
    public override RedactableStringValue GetStringField(string name)
    {
      RedactableStringValue aRtn = base.GetStringField(name);
      if (aRtn != null)
      {
        return aRtn;
      }

      switch (name.ToLower())
      {
        case "severity":
          return Severity;
        default:
          break;
      }

      return null;
    }

    /// <summary>
    /// Base fields are cleared first, then Severity.
    /// </summary>
    public override void ClearRedactions()
    {
      base.ClearRedactions();
      Severity.ClearRedactions();
    }

    public override bool HasRedactions()
    {
      // Short-circuits, so Severity is checked only when the base fields report no redactions.
      return base.HasRedactions() || Severity.HasRedactions;
    }

    /// <summary>
    /// The same list is handed to the base fields and to Severity.
    /// </summary>
    public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
    {
      base.ConnectDictionaries(dicts);
      Severity.ConnectDictionaries(dicts);
    }
  }

  /// <summary>
  /// Item within medical record representing an allergy.
  /// </summary>
  public class Allergy : Item
  {
    public RedactableStringValue AllergyType { get { return _allergyType; } set { _allergyType = value; } }
    protected RedactableStringValue _allergyType = new RedactableStringValue();
    public RedactableStringValue Episodicity { get { return _episodicity; } set { _episodicity = value; } }
    protected RedactableStringValue _episodicity = new RedactableStringValue();

    public override string TypeString()
    {
      return "Allergy";
    }    
    /// <summary>
    /// Same layout as the alert summary, with the allergy type and episodicity added after the free
    /// text when non-empty.
    /// </summary>
    public override string ToShortString()
    {
      StringBuilder buf = new StringBuilder();
      buf.Append(Date.ToString(ClientDateFormat));
      if (!string.IsNullOrEmpty(User.Value))
      {
        buf.Append(" - ");
        buf.Append(User);
      }
      if (!string.IsNullOrEmpty(Term.Value))
      {
        buf.Append(" - ");
        buf.Append(Term);
      }
      if (!string.IsNullOrEmpty(FreeText.Value))
      {
        buf.Append(" - ");
        buf.Append(FreeText);
      }
      if (!string.IsNullOrEmpty(AllergyType.Value))
      {
        buf.Append(" - ");
        buf.Append(AllergyType);
      }
      if (!string.IsNullOrEmpty(Episodicity.Value))
      {
        buf.Append(" - ");
        buf.Append(Episodicity);
      }


      return buf.ToString();
    }

    /// <summary>
    /// Same pattern as Alert: the element wraps the base fields, and each extra field is written
    /// raw with metadata or redacted, depending on the interface.
    /// </summary>
    public override void WriteXml(System.Xml.XmlWriter writer, IRedactionInterface redactor)
    {
      writer.WriteStartElement("Allergy");
      base.WriteXml(writer, redactor);

      if (redactor == null)
      {
        AllergyType.WriteXml("AllergyType", writer);
        Episodicity.WriteXml("Episodicity", writer);
      }
      else
      {
        writer.WriteElementString("AllergyType", RedactString(AllergyType, redactor, RedactionMode.InsurerRedacted, this));
        writer.WriteElementString("Episodicity", RedactString(Episodicity, redactor, RedactionMode.InsurerRedacted, this));
      }
      
      writer.WriteEndElement();

      Exported = true;
    }

    public override void WriteJson(JsonWriter writer)
    {
      // Writes a complete object that starts with the "Allergy" type property, then the base
      // fields, then the two allergy fields.
      writer.WriteStartObject();

      writer.WritePropertyNameValue("Type", "Allergy");
      base.WriteJson(writer);
      AllergyType.WriteJson("AllergyType", writer);
      Episodicity.WriteJson("Episodicty", writer);

      writer.WriteEndObject();
      Exported = true;
    }

    public override void WriteText(StringBuilder aText)
    {
      base.WriteText(aText);
      aText.AppendLine("AllergyType: " + AllergyType);
      aText.AppendLine("Episodicity: " + Episodicity);
    }

    /// <summary>
    /// Same lookup order as Alert: a non-empty base value first, then "allergytype" or
    /// "episodicity" in any case, else an empty string.
    /// </summary>
    public override string GetFieldValue(string name)
    {
      string aRtn = base.GetFieldValue(name);
      if (!string.IsNullOrEmpty(aRtn))
      {
        return aRtn;
      }

      switch (name.ToLower())
      {
        case "allergytype":
          return AllergyType.Value;
        case "episodicity":
          return Episodicity.Value;
        default:
          break;
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns null for names that neither the base nor this class recognise.
    /// </summary>
    public override RedactableStringValue GetStringField(string name)
    {
      RedactableStringValue aRtn = base.GetStringField(name);
      if (aRtn != null)
      {
        return aRtn;
      }

      switch (name.ToLower())
      {
        case "allergytype":
          return AllergyType;
        case "episodicity":
          return Episodicity;
        default:
          break;
      }

      return null;
    }

    public override void ClearRedactions()
    {
      base.ClearRedactions();
      AllergyType.ClearRedactions(); 
      Episodicity.ClearRedactions();
    }

    /// <summary>
    /// Short-circuits in order: base, then AllergyType, then Episodicity.
    /// </summary>
    public override bool HasRedactions()
    {
      return base.HasRedactions() || AllergyType.HasRedactions || Episodicity.HasRedactions;
    }
    /// <summary>
    /// Every field receives the same dictionary list.
    /// </summary>
    public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
    {
      base.ConnectDictionaries(dicts);
      AllergyType.ConnectDictionaries(dicts);
      Episodicity.ConnectDictionaries(dicts);
    }
  }

}
