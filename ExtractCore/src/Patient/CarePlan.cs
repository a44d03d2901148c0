/*
 * Holds a care plan's visit frequency, goal, three dates and linked instructions, and exports them
 * as XML or JSON after the base Item fields. In redacted XML, each text and date field passes
 * through RedactString, with dates given the "s" format. Instructions that the interface marks as
 * removed are skipped there, and instructions are only ever written as Ids. Name lookups try the
 * base class first, and the redaction helpers treat the string fields and the date fields
 * differently.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using System.Xml.Serialization;

using Newtonsoft.Json;

using ExtractCore.Utility;

// ReSharper disable once CheckNamespace
namespace ExtractCore.Patient
{	
	/// <summary>
	/// Class that models a CarePlan from PCS
	/// </summary>
	[XmlType(TypeName = "CarePlan")]
	public class CarePlan : Item
	{
		/// <summary>
		/// Default
		/// </summary>
		public CarePlan()
		{
		}
		
		/// <summary>
		/// VisitFrequency
		/// </summary>
		public RedactableStringValue VisitFrequency
		{
			get { return _visitFrequency; }
			set { _visitFrequency = value; }
		}
		
		/// <summary>
		/// Goal
		/// </summary>
		public RedactableStringValue Goal
		{
			get { return _goal; }
			set { _goal = value; }
		}

		/// <summary>
		/// ReviewDate
		/// </summary>
		public RedactableDateTimeValue ReviewDate
		{
			get { return _reviewDate; }
			set { _reviewDate = value; }
		}

		/// <summary>
		/// NextDueDate
		/// </summary>
		public RedactableDateTimeValue NextDueDate
		{
			get { return _nextDueDate; }
			set { _nextDueDate = value; }
		}

		/// <summary>
		/// LastCompletedDate
		/// </summary>
		public RedactableDateTimeValue LastCompletedDate
		{
			get { return _lastCompletedDate; }
			set { _lastCompletedDate = value; }
		}

		/// <summary>
		/// Instructions
		/// </summary>
		public ItemList<Instruction> Instructions { get { return _instructions; } }

		/// <summary>
		/// Type
		/// </summary>
		public override string TypeString()
		{
			// This returns "Careplan", while the XML element name and the JSON Type value are both
			// "CarePlan".
			return "Careplan";
		}


		/// <summary>
		/// Export Xml
		/// </summary>
		public override void WriteXml(System.Xml.XmlWriter writer, IRedactionInterface redactionInterface)
		{
			writer.WriteStartElement("CarePlan");
			{
				base.WriteXml(writer, redactionInterface);

				// Without an interface, each value writes itself. With one, plain strings from
				// RedactString are written in InsurerRedacted mode.
				if (redactionInterface == null)
				{
					VisitFrequency.WriteXml("VisitFrequency", writer);
					Goal.WriteXml("Goal", writer);
					ReviewDate.WriteXml("ReviewDate", writer);
					NextDueDate.WriteXml("NextDueDate", writer);
					LastCompletedDate.WriteXml("LastCompletedDate", writer);
				}
				else
				{
					writer.WriteElementString("VisitFrequency", RedactString(VisitFrequency, redactionInterface, RedactionMode.InsurerRedacted, this));
					writer.WriteElementString("Goal", RedactString(Goal, redactionInterface, RedactionMode.InsurerRedacted, this));
					// The date fields pass "s" as an extra format argument to RedactString; the
					// string fields do not.
					writer.WriteElementString("ReviewDate", RedactString(ReviewDate, redactionInterface, RedactionMode.InsurerRedacted, "s", this));
					writer.WriteElementString("NextDueDate", RedactString(NextDueDate, redactionInterface, RedactionMode.InsurerRedacted, "s", this));
					writer.WriteElementString("LastCompletedDate", RedactString(LastCompletedDate, redactionInterface, RedactionMode.InsurerRedacted, "s", this));
				}

				// Each kept instruction becomes a separate InstructionId element, in the order the
				// dictionary enumerates them.
				foreach (Instruction i in Instructions.Dictionary().Values)
				{
					// Instructions are filtered only when a redaction interface is present.
					// Without one, every instruction Id is written.
					if (redactionInterface == null || !redactionInterface.IsCodeRemoved(i))
					{
						writer.WriteElementString("InstructionId", i.Id);
					}
				}
			}
			writer.WriteEndElement();

			Exported = true;
		}


		/// <summary>
		/// Export Json
		/// </summary>
		public override void WriteJson(JsonWriter writer)
		{
			writer.WriteStartObject();
			{
				writer.WritePropertyNameValue("Type", "CarePlan");

				base.WriteJson(writer);

				// JSON export has no redaction interface, so every field is written through its
				// own WriteJson.
				VisitFrequency.WriteJson("VisitFrequency", writer);
				Goal.WriteJson("Goal", writer);
				ReviewDate.WriteJson("ReviewDate", writer);
				NextDueDate.WriteJson("NextDueDate", writer);
				LastCompletedDate.WriteJson("LastCompletedDate", writer);

				// Instructions are referenced by Id, as in the XML export.
				writer.WritePropertyName("InstructionIds");
				writer.WriteStartArray();
				// Unlike the redacted XML path, no IsCodeRemoved filter applies here, so every
				// instruction Id is listed.
				foreach (Instruction i in Instructions.Dictionary().Values)
				{
					writer.WriteValue(i.Id);
				}
				writer.WriteEndArray();
			}
			writer.WriteEndObject();

			Exported = true;
		}

		/// <summary>
		/// If not found, default to value base.GetFieldValue, used for customised export xml
		/// </summary>
		public override string GetFieldValue(string name)
		{
			// The base class is asked first, and only a null or empty answer falls through. Dates
			// are returned through their ToString. Unmatched names return an empty string.
			string value = base.GetFieldValue(name);

			if (String.IsNullOrEmpty(value))
			{
				switch (name.ToLower())
				{
					case "visitfrequency": return VisitFrequency.Value;
					case "goal": return Goal.Value;
					case "reviewdate": return ReviewDate.ToString();
					case "nextduedate": return NextDueDate.ToString();
					case "lastcompleteddate": return LastCompletedDate.ToString();
					default: break;
				}
			}
			else
			{
				return value;
			}

			return String.Empty;
		}

		/// <summary>
		/// If not found, default to value base.GetDateField, used for customised export xml
		/// </summary>
		public override RedactableDateTimeValue GetDateField(string name)
		{
			// The three dates are exposed only when the base class returns null for the name.
			// Matching is case-insensitive.
			RedactableDateTimeValue value = base.GetDateField(name);

			if (value == null)
			{
				switch (name.ToLower())
				{
					case "reviewdate": return ReviewDate; 
					case "nextduedate": return NextDueDate; 
					case "lastcompleteddate": return LastCompletedDate; 
					default: break;
				}
			}
			else
			{
				return value;
			}

			return null;
		}

		/// <summary>
		/// If not found, default to value base.GetStringField, used for customised export xml
		/// </summary>
		public override RedactableStringValue GetStringField(string name)
		{
			// Only VisitFrequency and Goal are exposed here. Any other unmatched name returns
			// null.
			RedactableStringValue value = base.GetStringField(name);

			if (value == null)
			{
				switch (name.ToLower())
				{
					case "visitfrequency": return VisitFrequency;
					case "goal": return Goal;
					default: break;
				}
			}
			else
			{
				return value;
			}

			return null;
		}

		/// <summary>
		/// Remove redacted vales
		/// </summary>
		public override void ClearRedactions()
		{
			base.ClearRedactions();
			VisitFrequency.ClearRedactions();
			Goal.ClearRedactions();
			// Dates are reset by marking them included again, rather than by a ClearRedactions
			// call as the string fields are.
			ReviewDate.Included = true;
			NextDueDate.Included = true;
			LastCompletedDate.Included = true;
		}

		/// <summary>
		/// Any redactions?
		/// </summary>
		public override bool HasRedactions()
		{
			// Unlike the dictionary connection below, this check covers the date fields as well.
			return (base.HasRedactions() || VisitFrequency.HasRedactions || Goal.HasRedactions || ReviewDate.HasRedactions || NextDueDate.HasRedactions || LastCompletedDate.HasRedactions);
		}

		/// <summary>
		/// Support RedactableStringValues connecting to dictionaries
		/// </summary>
		public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
		{
			// Only the two string fields are connected to the dictionaries. The dates are not.
			base.ConnectDictionaries(dicts);
			VisitFrequency.ConnectDictionaries(dicts);
			Goal.ConnectDictionaries(dicts);
		}



		protected RedactableStringValue _visitFrequency = new RedactableStringValue();
		protected RedactableStringValue _goal = new RedactableStringValue();
		/// <summary>
		/// Created once, and the property has no setter, so callers fill this list instead of
		/// replacing it.
		/// </summary>
		protected ItemList<Instruction> _instructions = new ItemList<Instruction>();
		protected RedactableDateTimeValue _reviewDate = new RedactableDateTimeValue();
		protected RedactableDateTimeValue _nextDueDate = new RedactableDateTimeValue();
		protected RedactableDateTimeValue _lastCompletedDate = new RedactableDateTimeValue();
	}
}
