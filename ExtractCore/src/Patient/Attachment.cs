/*
 * Holds one attachment's file metadata, base64 file content, recognition and redaction XML, page
 * selection and image size, and writes them out as XML, compliance XML, JSON or plain text. Each
 * writer calls the base Item writer first for the shared fields and then adds its own, and the XML
 * and JSON writers set Exported when they finish. Extension, Filename and Filepath are redactable
 * values, and they join the base class in redaction clearing, dictionary connection and
 * HasRedactions. Page selection is a set of zero-based page indexes that SetPageTicked and
 * SetPageUnticked maintain and the exporters read. Runtime tags are never written by these
 * writers, while export tags are written by all three structured exports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Newtonsoft.Json;

using ExtractCore.Utility;

namespace ExtractCore.Patient
{	
	/// <summary>
	/// Class that models an Attachment from PCS
	/// </summary>
	[XmlType(TypeName = "Attachment")]
	public class Attachment : Item
	{
		#region Constructors -----------------------------------------

		/// <summary>
		/// Default
		/// </summary>
		public Attachment()
		{
		}

		#endregion

		#region Properties -------------------------------------------
		
		/// <summary>
		/// Tag store, runtime only
		/// </summary>
		public Dictionary<string, object> Tags
		{
			get
			{
				// Returns the live dictionary, so callers can add or remove entries directly
				// without going through SetTag.
				return _tags;
			}
		}

		/// <summary>
		/// Tag store, written on export
		/// </summary>
		public Dictionary<string, string> ExportTags
		{
			get
			{
				// Returns the live dictionary; any entry placed here, directly or through
				// SetExportTag, is written out as a child of Tags by the XML, compliance and JSON
				// exports.
				return _exportTags;
			}
		}

		/// <summary>
		/// IsCached
		/// </summary>
		public bool IsCached
		{
			get
			{
				return _isCached;
			}
			set
			{
				_isCached = value;
			}
		}
		
		/// <summary>
		/// DownloadStatus. Enum to show the stage a media item is at
		/// </summary>
		public AttachmentDownloadStatus DownloadStatus { get { return _downloadStatus; } set { _downloadStatus = value; } }
		
		/// <summary>
		/// DocumentId (unique Id given when upload, X-Ref). Used when a redacted item is replaced, and DocumentId key referenced.
		/// </summary>
		public string DocumentId
		{
			get { return _documentId; }
			set { _documentId = value; }
		}
		
		/// <summary>
		/// Extension
		/// </summary>
		public RedactableStringValue Extension
		{
			get { return _extension; }
			set { _extension = value; }
		}
		
		/// <summary>
		/// FileName
		/// </summary>
		public RedactableStringValue Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}
		
		/// <summary>
		/// FilePath
		/// </summary>
		public RedactableStringValue Filepath
		{
			get { return _filepath; }
			set { _filepath = value; }
		}

		/// <summary>
		/// FileDataReal, after we read the _filedata into this
		/// </summary>
		public byte[] FileDataReal
		{
			// None of the exporters in this class write this array; only the base64 FileData
			// string reaches the output.
			get { return _fileDataReal; }
			set { _fileDataReal = value; }
		}

		/// <summary>
		/// Length of _fileDataReal
		/// </summary>
		public int FileDataRealLength { get; set; }
		
		/// <summary>
		/// FileData, binary image data in base64 format
		/// </summary>
		public string FileData
		{
			get { return _filedata; }
			set { _filedata = value; }
		}
		
		/// <summary>
		/// PatientId
		/// </summary>
		public string PatientId
		{
			get { return _patientId; }
			set { _patientId = value; }
		}
				
		/// <summary>
		/// Xml string for recognition data
		/// </summary>
		public string OcrXml {
			get { return _ocrXml; }
			set { _ocrXml = value; }
		}
		
		/// <summary>
		/// Xml string for redaction data
		/// </summary>
		public string RedactionXml {
			get { return _redactionXml; }
			set { _redactionXml = value; }
		}
		
		/// <summary>
		/// Used to say whether redactionxml is packed or not
		/// </summary>
		public bool RedactionXmlPacked { get { return _redactionXmlPacked; } set { _redactionXmlPacked = value; } }
		
		/// <summary>
		/// FailureReason
		/// </summary>
		public string FailureReason {
			get { return _failureReason; }
			set { _failureReason = value; }
		}
		
		/// <summary>
		/// Ticked
		/// </summary>
		public bool Ticked
		{
			get { return _ticked; }
			set { _ticked = value; }
		}
		
		/// <summary>
		/// Xml string
		/// </summary>
		public string Xml
		{
			get { return _xml; }
			set { _xml = value; }
		}
		
		/// <summary>
		/// ContainsFirstname
		/// </summary>
		public bool ContainsFirstname {
			get { return _containsFirstname; }
			set { _containsFirstname = value; }
		}
		
		/// <summary>
		/// ContainsSurname
		/// </summary>
		public bool ContainsSurname {
			get { return _containsSurname; }
			set { _containsSurname = value; }
		}

		/// <summary>
		/// HasUnrealisedRedactions
		/// </summary>
		public bool HasUnrealisedRedactions {
			get { return _hasUnrealisedRedactions; }
			set { _hasUnrealisedRedactions = value; }
		}

		/// <summary>
		/// HasRealisedRedactions
		/// </summary>
		public bool HasRealisedRedactions {
			get { return _hasRealisedRedactions; }
			set { _hasRealisedRedactions = value; }
		}

		/// <summary>
		/// Any redactions?
		/// </summary>
		public override bool HasRedactions()
		{
			// Realised redactions are not counted here. An attachment whose only flag is
			// HasRealisedRedactions reports false from this method, even though HasImageRedactions
			// reports true.
			return (base.HasRedactions() || Filename.HasRedactions || Extension.HasRedactions || Filepath.HasRedactions || HasUnrealisedRedactions);
		}

		/// <summary>
		/// HasImageRedactions
		/// </summary>
		public bool HasImageRedactions { get { return (HasRealisedRedactions || HasUnrealisedRedactions); } }

		#endregion

		#region Methods ----------------------------------------------

		/// <summary>
		/// Set page ticked, during redaction
		/// </summary>
		public void SetPageTicked(int page)
		{
			// Duplicates are ignored. The index is not checked against PageCount, so a tick at or
			// beyond PageCount is stored but left out of the compliance and JSON page lists, which
			// only loop from 0 to PageCount - 1.
			if (!_tickedPages.Contains(page))
			{
				_tickedPages.Add(page);
			}
		}

		/// <summary>
		/// Set page unticked, during redaction
		/// </summary>
		public void SetPageUnticked(int page)
		{
			// Unticking a page that was never ticked does nothing.
			if (_tickedPages.Contains(page))
			{
				_tickedPages.Remove(page);
			}
		}

		/// <summary>
		/// Set object tag
		/// </summary>
		public void SetTag(string ident, object value)
		{
			// The indexer overwrites any existing value for the same ident instead of throwing. A
			// null ident throws ArgumentNullException from Dictionary.
			_tags[ident] = value;
		}

		/// <summary>
		/// Get object tag
		/// </summary>
		public object GetTag(string ident)
		{
			// Returns null both for a missing key and for a key stored with a null value, so
			// callers cannot tell the two apart.
			if (_tags.ContainsKey(ident))
			{
				return _tags[ident];
			}

			return null;
		}

		/// <summary>
		/// Set string tag
		/// </summary>
		public void SetExportTag(string ident, string value)
		{
			_exportTags[ident] = value;
		}

		/// <summary>
		/// Get string tag
		/// </summary>
		public string GetExportTag(string ident, string defaultValue)
		{
			// defaultValue is returned only when the key is absent. A key stored with an empty
			// string returns that empty string.
			if (_exportTags.ContainsKey(ident))
			{
				return _exportTags[ident];
			}

			return defaultValue;
		}

		/// <summary>
		/// Reset page ticks, used by plugins
		/// </summary>
		public void ResetPageTicks()
		{
			// After a reset, redacted WriteXml skips this attachment unless the redaction
			// interface allows unticked attachments, because its tick test needs at least one
			// ticked page.
			_tickedPages.Clear();
		}

		/// <summary>
		/// Get ticked pages
		/// </summary>
		public HashSet<int> TickedPages()
		{
			// Returns the live set, not a copy, so a caller that changes it changes what later
			// exports write.
			return _tickedPages;
		}

		/// <summary>
		/// ToString override
		/// </summary>
		public override string ToString()
		{
			return String.Format("{0}", _filename);
		}

		/// <summary>
		/// Type
		/// </summary>
		public override string TypeString()
		{
			return "Attachment";
		}

		/// <summary>
		/// Override to inflate any lazy-loaded data
		/// </summary>
		public virtual bool Inflate()
		{
			// The base implementation loads nothing and reports success. Subclasses override it to
			// load lazy data.
			return true;
		}

		/// <summary>
		/// Set PageCount
		/// </summary>
		public void SetPageCount(int pages)
		{
			// PageCount sets the bound of the page loops in the compliance and JSON exports. With
			// zero, those exports write an empty page list whatever ticks are stored.
			_pageCount = pages;
		}

		/// <summary>
		/// PageCount
		/// </summary>
		public int PageCount { get { return _pageCount; } }

		/// <summary>
		/// OriginalWidth
		/// </summary>
		public int OriginalWidth { get { return _originalWidth; } set { _originalWidth = value; } }

		/// <summary>
		/// OriginalHeight
		/// </summary>
		public int OriginalHeight { get { return _originalHeight; } set { _originalHeight = value; } }

		/// <summary>
		/// Width, if redactions then this is original width less redactions
		/// </summary>
		public int Width { get { return _width; } set { _width = value; } }

		/// <summary>
		/// Height, if redactions then this is original height less redactions
		/// </summary>
		public int Height { get { return _height; } set { _height = value; } }

		/// <summary>
		/// Return XML
		/// </summary>
		public string ToXml()
		{
			// Passing a null redaction interface to WriteXml always writes the full unredacted
			// element.
			MemoryStream stream = new MemoryStream();

			// UTF8Encoding(false) leaves out the byte-order mark, so the returned string does not
			// start with a BOM character.
			XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true });

			WriteXml(writer, null);

			// The writer buffers its output, so it must be flushed before the stream's bytes are
			// read.
			writer.Flush();

			return UTF8Encoding.UTF8.GetString(stream.ToArray());
		}

		/// <summary>
		/// Return Compliance XML, because PCS don't produce it
		/// </summary>
		public void WriteComplianceXml(XmlWriter xmlWriter, IRedactionInterface redactionInterface)
		{
			// Unlike WriteXml, this method writes the element every time, whatever the tick state.
			xmlWriter.WriteStartElement("Attachment");
			{
				base.WriteXml(xmlWriter, redactionInterface);

				xmlWriter.WriteElementString("DocumentId", DocumentId);

				// Extension is written as its raw value in both modes. It does not pass through
				// redaction here.
				xmlWriter.WriteElementString("Extension", Extension.Value);

				// With a redaction interface, FilePath is omitted and only FileName is written.
				// Either way, FileName uses its own WriteXml and not RedactString.
				if (redactionInterface == null)
				{
					Filename.WriteXml("FileName", xmlWriter);
					Filepath.WriteXml("FilePath", xmlWriter);
				}
				else
				{
					Filename.WriteXml("FileName", xmlWriter);
				}

				xmlWriter.WriteElementString("FileData", FileData);

				// The XML strings are UTF-8 encoded and then base64 encoded. An empty OcrXml gives
				// an empty base64 string, so the element is skipped. A null OcrXml or RedactionXml
				// would throw in GetBytes.
				xmlWriter.WriteElementStringIfNotEmpty("OcrXml", Convert.ToBase64String(Encoding.UTF8.GetBytes(OcrXml)));
				xmlWriter.WriteElementStringIfNotEmpty("RedactionXml", Convert.ToBase64String(Encoding.UTF8.GetBytes(RedactionXml)));
				xmlWriter.WriteElementStringIfNotEmpty("FailureReason", FailureReason);

				// Flags are spelled out as lowercase "true" and "false", because bool.ToString
				// would give "True" and "False".
				xmlWriter.WriteElementString("Ticked", (Ticked ? "true" : "false"));
				xmlWriter.WriteElementString("ContainsFirstname", (ContainsFirstname ? "true" : "false"));
				xmlWriter.WriteElementString("ContainsSurname", (ContainsSurname ? "true" : "false"));
				xmlWriter.WriteElementString("HasUnrealisedRedactions", (HasUnrealisedRedactions ? "true" : "false"));
				xmlWriter.WriteElementString("HasRealisedRedactions", (HasRealisedRedactions ? "true" : "false"));

				xmlWriter.WriteStartElement("Tags");

				foreach (var item in _exportTags)
				{
					xmlWriter.WriteElementString(item.Key, item.Value);
				}
				
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("TickedPages");

				// Writes one Page element for each index from 0 to PageCount - 1. For example,
				// PageCount 3 with ticks {0, 2} gives index 0 included True, index 1 False and
				// index 2 True. These included values use bool.ToString, so they are capitalised,
				// unlike the flags above.
				for (int i = 0; i < PageCount; i++)
				{
					xmlWriter.WriteStartElement("Page");
					xmlWriter.WriteAttributeString("index", i.ToString());
					xmlWriter.WriteAttributeString("included", _tickedPages.Contains(i).ToString());
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();

			} 
			xmlWriter.WriteEndElement();

			// Set after the element is closed, so it is not set if writing throws partway through.
			Exported = true;
		}

		/// <summary>
		/// Export Json
		/// </summary>
		public override void WriteJson(JsonWriter writer)
		{
			writer.WriteStartObject();

			// Type is written before the base fields, inside the same object.
			writer.WritePropertyNameValue("Type", "Attachment");

			base.WriteJson(writer);

			writer.WritePropertyNameValue("DocumentId", DocumentId);

			Extension.WriteJson("Extension", writer);
			Filename.WriteJson("FileName", writer);
			Filepath.WriteJson("FilePath", writer);

			writer.WritePropertyNameValue("FileData", FileData);
			// PageCount is written as a string here, while the width and height below are written
			// as numbers.
			writer.WritePropertyNameValue("PageCount", PageCount.ToString());
			writer.WritePropertyNameValueIfNotEmpty("OcrXml", Convert.ToBase64String(Encoding.UTF8.GetBytes(OcrXml)));
			writer.WritePropertyNameValueIfNotEmpty("RedactionXml", Convert.ToBase64String(Encoding.UTF8.GetBytes(RedactionXml)));
			writer.WritePropertyNameValueIfNotEmpty("FailureReason", FailureReason);

			writer.WritePropertyNameValue("Ticked", (Ticked ? "true" : "false"));
			writer.WritePropertyNameValue("ContainsFirstname", (ContainsFirstname ? "true" : "false"));
			writer.WritePropertyNameValue("ContainsSurname", (ContainsSurname ? "true" : "false"));
			writer.WritePropertyNameValue("HasUnrealisedRedactions", (HasUnrealisedRedactions ? "true" : "false"));
			writer.WritePropertyNameValue("HasRealisedRedactions", (HasRealisedRedactions ? "true" : "false"));

			writer.WritePropertyName("TickedPages");

			writer.WriteStartObject();

			// TickedPages becomes an object keyed by page index text, with boolean values. For
			// example, PageCount 2 with tick {1} gives {"0":false,"1":true}.
			for (int i = 0; i < PageCount; i++)
			{
				writer.WritePropertyNameValue(i.ToString(), _tickedPages.Contains(i));
			}

			writer.WriteEndObject();

			// Only these five statuses produce a DownloadStatus property. Any other value writes
			// no property at all.
			switch (_downloadStatus)
			{
				case AttachmentDownloadStatus.Excluded: writer.WritePropertyNameValue("DownloadStatus", "Excluded"); break;
				case AttachmentDownloadStatus.NotStarted: writer.WritePropertyNameValue("DownloadStatus", "NotStarted"); break;
				case AttachmentDownloadStatus.InProgress: writer.WritePropertyNameValue("DownloadStatus", "InProgress"); break;
				case AttachmentDownloadStatus.Downloaded: writer.WritePropertyNameValue("DownloadStatus", "Downloaded"); break;
				case AttachmentDownloadStatus.Imported: writer.WritePropertyNameValue("DownloadStatus", "Imported"); break;
			}

			writer.WritePropertyNameValue("OriginalWidth", OriginalWidth);
			writer.WritePropertyNameValue("OriginalHeight", OriginalHeight);
			writer.WritePropertyNameValue("Width", Width);
			writer.WritePropertyNameValue("Height", Height);

            // Export tags become a JSON object. Because they come from a dictionary, the property
            // names are unique.
            writer.WritePropertyName("Tags");
            writer.WriteStartObject();
            foreach (var item in _exportTags)
            {
				writer.WritePropertyNameValue(item.Key, item.Value);
            }
            writer.WriteEndObject();

            writer.WriteEndObject();

			Exported = true;
		}

		/// <summary>
		/// Export Xml
		/// </summary>
		public override void WriteXml(XmlWriter writer, IRedactionInterface redactionInterface)
		{
			// Without a redaction interface, the element is always written. With one, it is
			// written only if the attachment is ticked and has at least one ticked page, or if the
			// interface includes unticked attachments. For example, Ticked true with no ticked
			// pages and unticked attachments excluded writes nothing.
			if ((redactionInterface == null) || (Ticked && TickedPages().Any()) || (redactionInterface != null && redactionInterface.ShouldIncludeUntickedAttachments()))
			{
				writer.WriteStartElement("Attachment");
				{
					base.WriteXml(writer, redactionInterface);

					writer.WriteElementString("DocumentId", DocumentId);

					// The unredacted path lets each value write itself. The redacted path writes
					// plain element strings produced by the inherited RedactString in
					// InsurerRedacted mode.
					if (redactionInterface == null)
					{
						Extension.WriteXml("Extension", writer);
						Filename.WriteXml("FileName", writer);
						Filepath.WriteXml("FilePath", writer);
					}
					else
					{
						writer.WriteElementString("Extension", RedactString(Extension, redactionInterface, RedactionMode.InsurerRedacted, this));
						writer.WriteElementString("FileName", RedactString(Filename, redactionInterface, RedactionMode.InsurerRedacted, this));
						writer.WriteElementString("FilePath", RedactString(Filepath, redactionInterface, RedactionMode.InsurerRedacted, this));
					}

					// The file content is written unchanged in both modes.
					writer.WriteElementString("FileData", FileData);
					
					// Compliance formatter defines these formats
					if (redactionInterface == null)
					{
						// In redacted mode everything from here down is left out, including the
						// tags and the page list.
						writer.WriteElementString("PageCount", PageCount.ToString());

						writer.WriteElementStringIfNotEmpty("OcrXml", Convert.ToBase64String(Encoding.UTF8.GetBytes(OcrXml)));
						writer.WriteElementStringIfNotEmpty("RedactionXml", Convert.ToBase64String(Encoding.UTF8.GetBytes(RedactionXml)));
						writer.WriteElementStringIfNotEmpty("FailureReason", FailureReason);

						writer.WriteElementString("Ticked", (Ticked ? "true" : "false"));
						writer.WriteElementString("ContainsFirstname", (ContainsFirstname ? "true" : "false"));
						writer.WriteElementString("ContainsSurname", (ContainsSurname ? "true" : "false"));
						writer.WriteElementString("HasUnrealisedRedactions", (HasUnrealisedRedactions ? "true" : "false"));
						writer.WriteElementString("HasRealisedRedactions", (HasRealisedRedactions ? "true" : "false"));

						writer.WriteElementString("OriginalWidth", OriginalWidth.ToString());
						writer.WriteElementString("OriginalHeight", OriginalHeight.ToString());
						writer.WriteElementString("Width", Width.ToString());
						writer.WriteElementString("Height", Height.ToString());

						// Ticked pages are joined with commas in the set's enumeration order, for
						// example "0,2". This list is not bounded by PageCount, so out-of-range
						// ticks appear here.
						writer.WriteElementString("TickedPages", String.Join(",", TickedPages().ToArray()));

						switch (_downloadStatus)
						{
							// Only these five statuses produce an element. Any other value writes
							// no DownloadStatus element.
							case AttachmentDownloadStatus.Excluded: writer.WriteElementString("DownloadStatus", "Excluded"); break;
							case AttachmentDownloadStatus.NotStarted: writer.WriteElementString("DownloadStatus", "NotStarted"); break;
							case AttachmentDownloadStatus.InProgress: writer.WriteElementString("DownloadStatus", "InProgress"); break;
							case AttachmentDownloadStatus.Downloaded: writer.WriteElementString("DownloadStatus", "Downloaded"); break;
							case AttachmentDownloadStatus.Imported: writer.WriteElementString("DownloadStatus", "Imported"); break;
						}

						writer.WriteStartElement("Tags");

						foreach (var item in _exportTags)
						{
							writer.WriteElementString(item.Key, item.Value);
						}

						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}

			// Set even when the condition above skipped the element, so a skipped attachment is
			// still marked as exported.
			Exported = true;
		}

		/// <summary>
		/// If not found, default to value base.GetFieldValue, used for customised export xml
		/// </summary>
		public override string GetFieldValue(string name)
		{
			// The base class is asked first, and only a null or empty answer falls through to this
			// class's names. Matching is case-insensitive through ToLower; for example "FileName"
			// becomes "filename" and returns Filename.Value. Booleans come out as "True" or
			// "False". Names not listed, such as ocrxml, redactionxml or ticked, return an empty
			// string.
			string value = base.GetFieldValue(name);

			if (String.IsNullOrEmpty(value))
			{
				switch (name.ToLower())
				{
					case "documentid": return DocumentId;
					case "extension": return Extension.Value;
					case "filename": return Filename.Value;
					case "filepath": return Filepath.Value;
					case "filedata": return FileData;
					case "pagecount": return PageCount.ToString();
					case "failurereason": return FailureReason;
					case "containsfirstname": return ContainsFirstname.ToString();
					case "containssurname": return ContainsSurname.ToString();
					case "originalwidth": return OriginalWidth.ToString();
					case "originalheight": return OriginalHeight.ToString();
					case "width": return Width.ToString();
					case "height": return Height.ToString();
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
		/// If not found, default to value base.GetFieldValue, used for customised export xml
		/// </summary>
		public override RedactableStringValue GetStringField(string name)
		{
			// Works the same way as GetFieldValue, but only Extension, Filename and Filepath are
			// exposed as redactable string fields. Any other unmatched name returns null.
			RedactableStringValue value = base.GetStringField(name);

			if (value == null)
			{
				switch (name.ToLower())
				{
					case "extension": return Extension;
					case "filename": return Filename;
					case "filepath": return Filepath;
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
		/// Return pretty formatted attrs
		/// </summary>
		public override void WriteText(StringBuilder stringBuilder)
		{
			// The sizes are string lengths in characters. FileData's count is the length of the
			// base64 text, not of the decoded bytes. A null FileData, OcrXml or RedactionXml would
			// throw here.
			base.WriteText(stringBuilder);

			stringBuilder.AppendLine("DocumentId: " + DocumentId);
			stringBuilder.AppendLine("Extension: " + Extension);
			stringBuilder.AppendLine("FileName: " + Filename);
			stringBuilder.AppendLine("FilePath: " + Filepath);
			stringBuilder.AppendLine("FileData (size bytes): " + FileData.Length.ToString());
			stringBuilder.AppendLine("OcrXml (size bytes): " + OcrXml.Length.ToString());
			stringBuilder.AppendLine("RedactionXml (size bytes): " + RedactionXml.Length.ToString());
			stringBuilder.AppendLine("FailureReason: " + FailureReason);
			stringBuilder.AppendLine("PatientId: " + PatientId);
			stringBuilder.AppendLine("HasUnrealisedRedactions: " + HasUnrealisedRedactions.ToString());
			stringBuilder.AppendLine("HasRealisedRedactions: " + HasRealisedRedactions.ToString());
			stringBuilder.AppendLine("HasImageRedactions: " + HasImageRedactions.ToString());
			stringBuilder.AppendLine("Ticked: " + Ticked.ToString());
			stringBuilder.AppendLine("OriginalWidth: " + OriginalWidth.ToString());
			stringBuilder.AppendLine("OriginalHeight: " + OriginalHeight.ToString());
			stringBuilder.AppendLine("Width: " + Width.ToString());
			stringBuilder.AppendLine("Height: " + Height.ToString());
		}

		/// <summary>
		/// Remove redacted vales
		/// </summary>
		public override void ClearRedactions()
		{
			// The redaction flags HasUnrealisedRedactions and HasRealisedRedactions are not reset
			// here, so HasRedactions can still report true after clearing.
			base.ClearRedactions();
			Extension.ClearRedactions();
			Filename.ClearRedactions();
			Filepath.ClearRedactions();
		}

		/// <summary>
		/// Support RedactableStringValues connecting to dictionaries
		/// </summary>
		public override void ConnectDictionaries(List<IRedactionDictionary> dicts)
		{
			// Only the three redactable strings are connected to the redaction dictionaries.
			base.ConnectDictionaries(dicts);
			Extension.ConnectDictionaries(dicts);
			Filename.ConnectDictionaries(dicts);
			Filepath.ConnectDictionaries(dicts);
		}

		#endregion

		#region Local fields ----------------------------------------

		/// <summary>
		/// Strings start empty rather than null, so the exporters' GetBytes and Length calls work
		/// without null checks.
		/// </summary>
		protected string _documentId = String.Empty;
		protected RedactableStringValue _extension = new RedactableStringValue();
		protected RedactableStringValue _filename = new RedactableStringValue();
		protected RedactableStringValue _filepath = new RedactableStringValue();
		protected byte[] _fileDataReal = null;
		protected string _filedata = String.Empty;
		protected string _patientId = String.Empty;
		protected bool _containsFirstname = false;
		protected bool _containsSurname = false;
		protected string _ocrXml = String.Empty;
		protected string _redactionXml = String.Empty;
		protected bool _hasUnrealisedRedactions = false;
		protected bool _hasRealisedRedactions = false;
		protected bool _isCached = false;
		protected string _failureReason = String.Empty;
		/// <summary>
		/// New attachments start ticked, but with no ticked pages, so they still fail the
		/// redacted-export test in WriteXml until a page is ticked.
		/// </summary>
		protected bool _ticked = true;
		protected string _xml = String.Empty;
		/// <summary>
		/// Zero-based page indexes of the pages selected during redaction.
		/// </summary>
		protected HashSet<int> _tickedPages = new HashSet<int>();
		protected int _pageCount = 0;
		protected bool _redactionXmlPacked = false;
		protected Dictionary<string, string> _exportTags = new Dictionary<string, string>();
		protected Dictionary<string, object> _tags = new Dictionary<string, object>();
		protected int _originalWidth = 0;
		protected int _originalHeight = 0;
		protected int _width = 0;
		protected int _height = 0;
		protected AttachmentDownloadStatus _downloadStatus = AttachmentDownloadStatus.NotStarted;

		#endregion
	}
}
