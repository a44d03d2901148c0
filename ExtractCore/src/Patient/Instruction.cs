using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using Newtonsoft.Json;
using ExtractCore.Utility;

namespace ExtractCore.Patient
{
	/// <summary>
	/// The Instruction class stores the details of an instruction to the patient
	/// </summary>
	public class Instruction : Item
	{
		/// <summary>
		/// A redacted last-completed date counts as a redaction for the instruction even though the
		/// date is not a redactable string field.
		/// </summary>
		public override bool HasRedactions() { return _lastCompleted.HasRedactions || base.HasRedactions(); }

		/// <summary>
		/// Container storage for the last completed name
		/// </summary>
		public RedactableStringValue LastCompletedBy { get { return _lastCompletedBy; } }

		/// <summary>
		/// Container for the ID associated with a care plan, where present.
		/// </summary>
		public string CarePlanId { get { return _carePlanId; } }

		/// <summary>
		/// Container storage for last completed date / time
		/// </summary>
		public RedactableDateTimeValue LastCompleted { get { return _lastCompleted; } }

		/// <summary>
		/// Returns "Instruction".
		/// </summary>
		/// <returns>The string "Instruction".</returns>
		public override string TypeString()
		{
			return "Instruction";
		}

		/// <summary>
		/// Override method.  Returns the instruction as a short string, based on date, username and text.
		/// </summary>
		/// <returns>The instruction as a short string.</returns>
		public override string ToShortString()
		{
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append(Date.ToString(ClientDateFormat));

			if (!string.IsNullOrEmpty(User.Value))
			{
				stringBuilder.Append(" - ");
				stringBuilder.Append(User);
			}

			if (!string.IsNullOrEmpty(Term.Value))
			{
				stringBuilder.Append(" - ");
				stringBuilder.Append(Term);
			}

			if (!string.IsNullOrEmpty(FreeText.Value))
			{
				stringBuilder.Append(" - ");
				stringBuilder.Append(FreeText);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Overriden virtual Xml export implementation required for Item class.
		/// </summary>
		/// <param name="xmlWriter">The stream to write to.</param>
		/// <param name="redactionInterface">The API used to apply redactions.  Contains information about insurer redacted and deleted items.</param>
		public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
		{
			xmlWriter.WriteStartElement("Instruction");

			// The instruction XML writes only these fields, not the base item fields, so the date,
			// user and term of the base item are absent from this element.
			xmlWriter.WriteElementString("Id", Id);

			if (redactionInterface == null)
			{
				FreeText.WriteXml("FreeText", xmlWriter);
				LastCompletedBy.WriteXml("LastCompletedBy", xmlWriter);
			}
			else
			{
				xmlWriter.WriteElementString("FreeText", RedactString(FreeText, redactionInterface, RedactionMode.InsurerRedacted, this));
				xmlWriter.WriteElementString("LastCompletedBy", RedactString(LastCompletedBy, redactionInterface, RedactionMode.InsurerRedacted, this));
			}
			// LastCompleted is written in sortable ISO form; with a redaction interface it goes
			// through the engine, like the item's Date.
			xmlWriter.WriteElementString("LastCompleted", (redactionInterface == null) ? LastCompleted.ToString("s") : RedactString(LastCompleted, redactionInterface, RedactionMode.InsurerRedacted, "s", this));

			xmlWriter.WriteEndElement();
			Exported = true;
		}

		/// <summary>
		/// Overriden virtual json export implementation required for Item class.
		/// </summary>
		/// <param name="writer">The stream to write to.</param>
		public override void WriteJson(JsonWriter writer)
		{
			writer.WriteStartObject();
			writer.WritePropertyNameValue("Type", "Instruction");

			writer.WritePropertyNameValue("Id", Id);
			// JSON export carries no LastCompleted value and applies no redactions.
			FreeText.WriteJson("FreeText", writer);
			LastCompletedBy.WriteJson("LastCompletedBy", writer);

			writer.WriteEndObject();
			Exported = true;
		}

		/// <summary>
		/// A text representation of the instruction - used for test comparisons.
		/// </summary>
		/// <param name="stringBuilder">The stream to write to.</param>
		public override void WriteText(StringBuilder stringBuilder)
		{
			base.WriteText(stringBuilder);
			stringBuilder.AppendLine("LastCompleted: " + LastCompleted.ToString("s"));
			stringBuilder.AppendLine("LastCompletedBy: " + LastCompletedBy?.ToString());
		}

		/// <summary>
		/// Returns the value of the named field as a  string, if it exists in this class.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override string GetFieldValue(string name)
		{
			string value = base.GetFieldValue(name);

			if (string.IsNullOrEmpty(value))
			{
				// The null-conditional means a null name falls through to an empty string here,
				// unlike GetStringField and GetDateField, which would throw.
				switch (name?.ToLower())
				{
					case "lastcompleted":
						// Uses the default format here, unlike the "s" format used in the XML and
						// text exports.
						return LastCompleted.ToString();
					case "lastcompletedby":
						return LastCompletedBy.ToString();
				}
			}
			else
			{
				return value;
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the named field as a string, if it exists in the class.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override RedactableStringValue GetStringField(string name)
		{
			var value = base.GetStringField(name);

			if (value == null)
			{
				switch (name.ToLower())
				{
					case "lastcompletedby":
						return LastCompletedBy;
				}
			}
			else
			{
				return value;
			}

			return null;
		}

		/// <summary>
		/// Returns the named field as a DateTime, if it exists in the class.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override RedactableDateTimeValue GetDateField(string name)
		{
			var value = base.GetDateField(name);

			if (value == null)
			{
				switch (name.ToLower())
				{
					case "lastcompleted":
						return LastCompleted;
				}
			}
			else
			{
				return value;
			}

			return null;

		}

		/// <summary>
		/// Recursive clear redactions, to remove any set in this line and its child items.
		/// </summary>
		public override void ClearRedactions()
		{
			base.ClearRedactions();

			// The date has no ClearRedactions of its own, so clearing consists of marking it
			// included again.
			LastCompleted.Included = true;
			LastCompletedBy.ClearRedactions();
		}

		/// <summary>
		/// Connect the class to the redaction dictionaries, so it only stores a pointer to the value held in the dictionary, rather than a string copy.
		/// </summary>
		/// <param name="dicts">Default redactions etc. Only redactable strings will be linked in this pass.</param>
		/// 
		public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
		{
			base.ConnectDictionaries(dicts);

			// Only the redactable string is linked; the date value is not connected to the
			// dictionaries.
			LastCompletedBy.ConnectDictionaries(dicts);
		}

		/// <summary>
		/// Storage for the last completed by name
		/// </summary>
		protected RedactableStringValue _lastCompletedBy = new RedactableStringValue();

		/// <summary>
		/// Storage for the Id from a related care plan
		/// </summary>		
		protected string _carePlanId = string.Empty;

		/// <summary>
		/// Storage for last completed date / time
		/// </summary>
		protected RedactableDateTimeValue _lastCompleted = new RedactableDateTimeValue();
	}
}
