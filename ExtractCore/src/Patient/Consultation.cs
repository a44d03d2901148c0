using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using ExtractCore.Utility;

namespace ExtractCore.Patient
{
	/// <summary>
	/// The Consultation class stores the details of a consultation (also known as a clinical episode) taking place at a location.
	///
	/// GP Extract exports are structured with contents that are grouped first by locaiton, then by consultation
	/// (data not directly associated with a consultation may be made part of a pseudo-consultation - see the location
	/// class file for more details).
	/// </summary>
	public class Consultation : Item
	{
		/// <summary>
		/// False means the clinician has removed this consultation from the insurer extract.
		/// </summary>
		public bool Ticked { get { return _ticked; } set { _ticked = value; } }

		/// <summary>
		/// The location at which the consultation took place.
		/// </summary>
		public RedactableStringValue Location { get { return _location; } set { _location = value; } }

		/// <summary>
		/// The type of location.
		/// </summary>
		public RedactableStringValue LocationType { get { return _locationType; } set { _locationType = value; } }

		/// <summary>
		/// The items recorded as contents of the consultation.
		/// </summary>
		public ItemList<Item> Items { get { return _items; } set { _items = value; } }

		/// <summary>
		/// Override method.  Returns a short description of the consultation.
		/// </summary>
		/// <returns>The consultation, rendered as a string.</returns>
		public override string ToShortString()
		{
			StringBuilder stringBuilder = new StringBuilder();

			// The date always leads; each further part is appended only when non-empty, each
			// preceded by " - ", e.g. "date - user - location".
			stringBuilder.Append(Date.ToString(ClientDateFormat));

			if (!string.IsNullOrEmpty(User.Value))
			{
				stringBuilder.Append(" - ");
				stringBuilder.Append(User);
			}

			if (!string.IsNullOrEmpty(Location.Value))
			{
				stringBuilder.Append(" - ");
				stringBuilder.Append(Location);
			}

			if (!string.IsNullOrEmpty(LocationType.Value))
			{
				stringBuilder.Append(" - ");
				stringBuilder.Append(LocationType);
			}

			if (!string.IsNullOrEmpty(FreeText.Value))
			{
				stringBuilder.Append(" - ");
				stringBuilder.Append(FreeText);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Override method.  Determines whether there are any redactions relating to this item or its children.
		///
		/// The redactions are the only thing of interest in creating a sumarised consultation for compliance-mode export.
		/// </summary>
		/// <returns>True if there are redactions</returns>
		public override bool HasRedactions()
		{
			// An unticked consultation counts as a redaction even when no field or child item is
			// redacted, so clinician removal of the whole consultation is reported in compliance
			// mode.
			return !Ticked || base.HasRedactions() || _location.HasRedactions || _locationType.HasRedactions;
		}

		/// <summary>
		/// Determines whether there are any redactions relating to any of child items.
		/// </summary>
		/// <returns>True if there are redactions on any child items.</returns>
		public bool ChildrenHaveRedactions()
		{
			// Stops at the first child reporting a redaction; an empty item list yields false.
			foreach (Item item in _items.Dictionary().Values)
			{
				if (item.HasRedactions())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether there are any item removals relating to any of child items.
		/// </summary>
		/// <returns>True if there are item removals on any child items.</returns>
		public bool ChildrenHaveRemovals()
		{
			foreach (Item item in _items.Dictionary().Values)
			{
				if (item.Removed)
				{
					return true;
				}

				// An attachment that failed to load is treated as removed, because it will be
				// missing from the extract just as a clinician removal would be.
				if (item is Attachment att && !string.IsNullOrEmpty(att.FailureReason))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns "Consultation".
		/// </summary>
		/// <returns>The string "Consultation".</returns>
		public override string TypeString()
		{
			return "Consultation";
		}

		/// <summary>
		/// Writes the consultation in an XML structured file format in which redactions have already been applied.
		/// </summary>
		/// <param name="xmlWriter">The stream to write to.</param>
		/// <param name="redactionInterface">The API used to apply redactions.</param>
		/// <param name="onlyRedactions">If true (default is false), then the redacted and removed items, along with their parents, will be written.</param>
		public void WriteComplianceXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface, bool onlyRedactions = false)
		{
			// In redactions-only mode a consultation whose children carry no redactions or removals
			// is skipped entirely; redactions on the consultation's own fields or an untick do not by
			// themselves cause it to be written here.
			if (onlyRedactions && !ChildrenHaveRedactions() && !ChildrenHaveRemovals())
			{
				return;
			}

			xmlWriter.WriteStartElement("Consultation");

			base.WriteXml(xmlWriter, redactionInterface);

			// Without a redaction interface the raw redactable values are written with their own
			// markup; with one, the insurer-redacted text replaces them.
			if (redactionInterface == null)
			{
				Location.WriteXml("Location", xmlWriter);
				LocationType.WriteXml("LocationType", xmlWriter);
			}
			else
			{
				xmlWriter.WriteElementString("Location", RedactString(Location, redactionInterface, RedactionMode.InsurerRedacted, this));
				xmlWriter.WriteElementString("LocationType", RedactString(LocationType, redactionInterface, RedactionMode.InsurerRedacted, this));
			}

			var sorted = Items.SortedList();

			foreach (Item item in sorted)
			{
				// The full mode writes every child item; redactions-only mode writes just those
				// redacted or removed.
				if (!onlyRedactions || item.HasRedactions() || item.Removed)
				{
					// Attachments and medications have their own compliance writers; the order of
					// these type tests matters only if a type derives from both.
					if (item is Attachment attachment)
					{
						attachment.WriteComplianceXml(xmlWriter, redactionInterface);
					}
					else if (item is Medication medication)
					{
						medication.WriteXmlCompliance(xmlWriter, redactionInterface);
					}
					else
					{
						item.WriteXml(xmlWriter, redactionInterface);
					}
				}
			}
			xmlWriter.WriteEndElement();
			// Marked exported even when no child items were written, but not when the method
			// returned early.
			Exported = true;
		}

		/// <summary>
		/// Overriden virtual Xml export implementation required for Item class.
		/// </summary>
		/// <param name="xmlWriter">The stream to write to.</param>
		/// <param name="redactionInterface">The API used to apply redactions.  Contains information about insurer redacted and deleted items.</param>
		public override void WriteXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
		{
			xmlWriter.WriteStartElement("Consultation");

			base.WriteXml(xmlWriter, redactionInterface);

			if (redactionInterface == null)
			{
				Location.WriteXml("Location", xmlWriter);
				LocationType.WriteXml("LocationType", xmlWriter);
			}
			else
			{
				xmlWriter.WriteElementString("Location", RedactString(Location, redactionInterface, RedactionMode.InsurerRedacted, this));
				xmlWriter.WriteElementString("LocationType", RedactString(LocationType, redactionInterface, RedactionMode.InsurerRedacted, this));
			}

			var sorted = Items.SortedList();

			foreach (Item item in sorted)
			{
				// Items removed by the clinician or whose code the redaction interface marks as
				// removed are left out of the insurer export; with no interface every item is
				// written.
				if (redactionInterface == null || (!item.Removed && !redactionInterface.IsCodeRemoved(item)))
				{
					item.WriteXml(xmlWriter, redactionInterface);
				}
			}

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
			writer.WritePropertyNameValue("Type", "Consultation");
			base.WriteJson(writer);
			Location.WriteJson("Location", writer);
			LocationType.WriteJson("LocationType", writer);

			writer.WritePropertyName("Items");
			writer.WriteStartArray();
			// JSON export applies no redactions and includes every item, removed or not, in sorted
			// order.
			foreach (Item item in Items.SortedList())
			{
				item.WriteJson(writer);
			}
			writer.WriteEndArray();

			writer.WriteEndObject();
			Exported = true;
		}

		/// <summary>
		/// A text representation of the consultation - used for test comparisons.
		/// </summary>
		/// <param name="stringBuilder">The stream to write to.</param>
		public override void WriteText(StringBuilder stringBuilder)
		{
			base.WriteText(stringBuilder);
			stringBuilder.AppendLine("Location: " + Location?.ToString());
			stringBuilder.AppendLine("LocationType: " + LocationType?.ToString());
		}

		/// <summary>
		/// Returns the value of the named field as a  string, if it exists in this class.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override string GetFieldValue(string name)
		{
			// Base fields take precedence; only an empty base result falls through to the location
			// fields, and an unknown name yields an empty string.
			string value = base.GetFieldValue(name);

			if (string.IsNullOrEmpty(value))
			{
				// A null name would throw here, since ToLower is called without a null check.
				switch (name.ToLower())
				{
					case "location":
						return Location.Value;
					case "locationtype":
						return LocationType.Value;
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

			// A null from the base means the name is not a base field; unknown names return null.
			if (value == null)
			{
				switch (name.ToLower())
				{
					case "location":
						return Location;
					case "locationtype":
						return LocationType;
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

			Location.ClearRedactions();
			LocationType.ClearRedactions();
		}

		/// <summary>
		/// Connect the class to the redaction dictionaries, so it only stores a pointer to the value held in the dictionary, rather than a string copy.
		/// </summary>
		/// <param name="dicts">Default redactions etc. Only redactable strings will be linked in this pass.</param>
		/// 
		public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
		{
			base.ConnectDictionaries(dicts);

			Location.ConnectDictionaries(dicts);
			LocationType.ConnectDictionaries(dicts);
		}

		protected RedactableStringValue _location = new RedactableStringValue();
		protected RedactableStringValue _locationType = new RedactableStringValue();

		protected ItemList<Item> _items = new ItemList<Item>();

		/// <summary>
		/// Whether this should be exported after redaction has been applied.
		/// Defaults to true.
		/// If false, the clinician has decided to remove this consultation from the extract to the insurer.
		/// </summary>
		protected bool _ticked = true;
	}
}
