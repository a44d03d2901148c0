/*
 * Models one patient: demographic fields, mostly held as redactable values, plus typed item lists
 * such as journal, consultations and medications, which a subclass fills through the abstract
 * Parse. Inflate parses the patient's XML, fetching it from the clinical system when none is
 * cached, and Deflate drops the lists and the system reference again. The XML writers put
 * demographics first, then consultations, then journal items, and a redaction interface, when
 * given, switches them to redacted values and filters removed items. ToXmlStream,
 * ToComplianceXmlStream and WriteJson clear every journal item's Exported flag before writing, and
 * the journal loops skip items whose flag has been set again by then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Extract.Patient.Exceptions;
using ExtractCore.Utility;
using Newtonsoft.Json;

namespace ExtractCore.Patient
{   
    /// <summary>
    /// Representation of a patient with demographics, items and consultations
    /// </summary>
    [ComVisible(true)]
    public abstract class Patient : IExportable
    {
        /// <summary>
        /// Identifier passed to the clinical system when fetching this patient's XML; CanInflate
        /// requires it to be non-empty.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Clinical system queried by Inflate() for the patient XML; Deflate sets it to null.
        /// </summary>
        protected ClinicalSystem _system;

        public Address Address
        {
            get {return _address;}
        }

        /// <summary>
        /// Like the name and contact fields, a redactable value: unredacted XML lets it write
        /// itself, while redacted XML passes it through Item.RedactString in InsurerRedacted mode.
        /// </summary>
        public RedactableStringValue NHSNumber{get;set;} = new RedactableStringValue();

        /// <summary>
        /// Address has no setter, so only this protected field can replace the whole address; the
        /// demographic writers read its seven parts directly from here.
        /// </summary>
        protected Address _address = new Address();
        
        protected RedactableStringValue _alias = new RedactableStringValue();

        public RedactableStringValue Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        protected RedactableStringValue _title = new RedactableStringValue();

        public RedactableStringValue Title
        {
            get { return _title; }
            set { _title = value; }
        }

        protected RedactableStringValue _firstname = new RedactableStringValue();

        public RedactableStringValue Firstname
        {
            get { return _firstname; }
            set { _firstname = value; }
        }

        protected RedactableStringValue _middlenames = new RedactableStringValue();

        public RedactableStringValue Middlenames
        {
            get { return _middlenames; }
            set { _middlenames = value; }
        }

        protected RedactableStringValue _previousnames = new RedactableStringValue();

        public RedactableStringValue PreviousNames
        {
            get { return _previousnames; }
            set { _previousnames = value; }
        }

        protected RedactableStringValue _surname = new RedactableStringValue();

        public RedactableStringValue Surname
        {
            get { return _surname; }
            set { _surname = value; }
        }

        /// <summary>
        /// DOB is written in the sortable "s" format and is never passed to the redactor.
        /// </summary>
        public DateTime DOB { get; set; }

        protected string _sex = string.Empty;

        public string Sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        protected string _registeredgp = string.Empty;

        public string RegisteredGp
        {
            get { return _registeredgp; }
            set { _registeredgp = value; }
        }

        protected string _usualgp = string.Empty;

        public string UsualGp
        {
            get { return _usualgp; }
            set { _usualgp = value; }
        }

        /// <summary>
        /// Backing value for the virtual RegistrationStatus; it appears only in unredacted XML but
        /// always in JSON.
        /// </summary>
        protected string _registrationstatus = string.Empty;

        public virtual string RegistrationStatus()
        {
            return _registrationstatus;
        }

        public DateTime RegistrationDate { get; set; }

        /// <summary>
        /// Earliest entry in the patient journal
        /// </summary>
        public DateTime EarliestEntryDate { get; set; }

        /// <summary>
        /// Earliest date entered into the patient journal
        /// </summary>
        public DateTime EarliestDateEntered { get; set; }

        protected RedactableStringValue _email = new RedactableStringValue();

        public RedactableStringValue Email
        {
            get { return _email; }
            set { _email = value; }
        }

        protected RedactableStringValue _telephoneNumHome = new RedactableStringValue();

        public RedactableStringValue TelephoneNumHome
        {
            get { return _telephoneNumHome; }
            set { _telephoneNumHome = value; }
        }

        protected RedactableStringValue _telephoneNumMobile = new RedactableStringValue();

        public RedactableStringValue TelephoneNumMobile
        {
            get { return _telephoneNumMobile; }
            set { _telephoneNumMobile = value; }
        }

        protected RedactableStringValue _telephoneNumWork = new RedactableStringValue();

        public RedactableStringValue TelephoneNumWork
        {
            get { return _telephoneNumWork; }
            set { _telephoneNumWork = value; }
        }

        #region Properties

        /// <summary>
        /// Raw patient XML last fetched or supplied; ClearXml empties it, and Inflate() fetches
        /// again whenever it is null or empty.
        /// </summary>
        public string Xml{get { return _xml; }}

        protected string _xml;

        /// <summary>
        /// Holds every journal entry; the XML and JSON writers take their standalone items from
        /// this list, while the typed lists below are separate collections.
        /// </summary>
        protected ItemList<Item> _journal = new ItemList<Item>();

        protected ItemList<Alert> _alerts = new ItemList<Alert>();

        protected ItemList<Allergy> _allergies = new ItemList<Allergy>();

        protected ItemList<CarePlan> _carePlans = new ItemList<CarePlan>();

        protected ItemList<Consultation> _consultations = new ItemList<Consultation>();

        protected ItemList<Medication> _medications = new ItemList<Medication>();

        protected ItemList<Medication> _issues = new ItemList<Medication>();

        protected ItemList<ReadCode> _readCodes = new ItemList<ReadCode>();

        protected ItemList<Recall> _recalls = new ItemList<Recall>();

        protected ItemList<Referral> _referrals = new ItemList<Referral>();

        protected ItemList<Relationship> _relationships = new ItemList<Relationship>();

        protected ItemList<Problem> _problems = new ItemList<Problem>();

        protected ItemList<TestRequestHeader> _testRequestHeaders = new ItemList<TestRequestHeader>();

        protected ItemList<TestResult> _testResults = new ItemList<TestResult>();

        protected ItemList<Vaccination> _vaccinations = new ItemList<Vaccination>();

        protected ItemList<Attachment> _attachments = new ItemList<Attachment>(); 

        /// <summary>
        /// Set true only after Parse returns without an ExtractException; the Inflate overloads
        /// write the field directly because the property setter is private.
        /// </summary>
        protected bool _inflated;

        public bool Inflated
        {
            get { return _inflated; } 
            private set { _inflated = value; }
        }
        
        ///<summary>All journal entries</summary>
        public ItemList<Item> Journal => this._journal;

        public ItemList<Alert> Alerts => this._alerts;

        public ItemList<Allergy> Allergies => this._allergies;

        public ItemList<CarePlan> CarePlans => this._carePlans;

        public ItemList<Consultation> Consultations =>this._consultations;

        public ItemList<Medication> Medications => _medications;

        public ItemList<Medication> Issues => _issues;

        public ItemList<Problem> Problems => _problems;

        public ItemList<ReadCode> ReadCodes => _readCodes;
        public ItemList<Recall> Recalls => _recalls;
        public ItemList<Referral> Referrals => _referrals;
        public ItemList<Relationship> Relationships => _relationships;
        public ItemList<TestRequestHeader> TestRequestHeaders => _testRequestHeaders;
        public ItemList<TestResult> TestResults => _testResults;
        public ItemList<Vaccination> Vaccinations => _vaccinations;
        public ItemList<Attachment> Attachments => _attachments; 

        /// <summary>
        /// Returns _system, which is null once Deflate has run.
        /// </summary>
        public ClinicalSystem ClinicalSystem{get { return _system; }}

        #endregion Properties

        /// <summary>
        /// Stores only the id and system; nothing is fetched or parsed until Inflate is called.
        /// </summary>
        public Patient(string id, ClinicalSystem system)
        {
             _system = system;
             Id = id;
        }

	    /// <summary>
	    /// Loads and parses the full record. Cached _xml is reused; otherwise the clinical system
	    /// is asked for it by Id with false as the second argument. An ExtractException from
	    /// fetching or parsing is wrapped in PatientInflationException, and _inflated is then left
	    /// as it was. Since Deflate nulls _system and empties _xml, this fetch path needs a system
	    /// to be attached again.
	    /// </summary>
	    public virtual void Inflate()
        {
            try
            {
                if (string.IsNullOrEmpty(_xml))
                {
                    //Query the clinical system for the xml of the patient with the given Id
                    _xml = ClinicalSystem.GetPatientXml(Id, false);
                }
                // The parsed document goes to the subclass's Parse with demographicsOnly false, so
                // the whole record is read.
                var xmldoc = ExtractCore.Utility.Xml.ParseDocument(_xml, "");
                this.Parse(xmldoc, false);
                _inflated = true;
            }
            catch (ExtractException ex)
            {
                throw new PatientInflationException(ex);
            }
            
        }

        public abstract void Parse(XmlNode node, bool demographicsOnly);


        /// <summary>
        /// Parses supplied XML instead of fetching it. _xml is replaced before parsing, so it holds
        /// the new text even if parsing fails. An ExtractException is only written to the console
        /// and _inflated is then left unchanged, so callers must check Inflated to know whether
        /// parsing succeeded.
        /// </summary>
        public virtual void Inflate(string xml, bool demographicsOnly = false)
        {
            _xml = xml;
            try
            {
                XmlDocument xmldoc = ExtractCore.Utility.Xml.ParseDocument(_xml, "");
                Parse(xmldoc, demographicsOnly);
                _inflated = true;
            }
            catch (ExtractException ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Releases the parsed record: empties the cached XML, drops the clinical system reference
        /// and swaps each item list for a new empty one. Demographic fields are kept, so ToString
        /// and the demographic writers still work afterwards.
        /// </summary>
        public void Deflate()
        {
            ClearXml();
            //Remove the reference to this patients container to allow for GC
            _system = null;
            // Fresh lists replace the old ones, so a caller still holding an old list keeps its
            // contents while this patient stops referencing them.
            _consultations = new ItemList<Consultation>();
            _problems = new ItemList<Problem>();
            _journal = new ItemList<Item>();
            _alerts = new ItemList<Alert>();
            _allergies = new ItemList<Allergy>();
            _carePlans = new ItemList<CarePlan>();
            _medications = new ItemList<Medication>();
            _issues = new ItemList<Medication>();
            _readCodes = new ItemList<ReadCode>();
            _recalls = new ItemList<Recall>();
            _referrals = new ItemList<Referral>();
            _relationships = new ItemList<Relationship>();
            _testRequestHeaders = new ItemList<TestRequestHeader>();
            _testResults = new ItemList<TestResult>();
            _vaccinations = new ItemList<Vaccination>();
            _attachments = new ItemList<Attachment>();

        }

        public void ClearXml()
        {
            _xml = string.Empty;
        }

        /// <summary>
        /// Finds the smallest Date and the smallest DateEntered across journal items, ignoring
        /// values not above DateTime.MinValue as unset. Both searches start at MaxValue so any real
        /// date is smaller, and a search that found nothing is set back to MinValue. Example: items
        /// dated MinValue, D and an earlier E give E; a journal holding only MinValue dates gives
        /// MinValue. The two minima are tracked independently and may come from different items.
        /// </summary>
        public void AddEarliestEntryDate()
        {
            EarliestEntryDate = DateTime.MaxValue;
            EarliestDateEntered = DateTime.MaxValue;
            // Sorting does not change the result, since every item is compared.
            var list = this.Journal.SortedList();
            foreach (var item in list)
            {
                if (item.Date.Value > DateTime.MinValue)
                {
                    if (item.Date.Value < EarliestEntryDate)
                    {
                        EarliestEntryDate = item.Date.Value;
                    }
                }
                if (item.DateEntered.Value > DateTime.MinValue)
                {
                    if (item.DateEntered.Value < EarliestDateEntered)
                    {
                        EarliestDateEntered = item.DateEntered.Value;
                    }
                }
            }
            if (EarliestEntryDate == DateTime.MaxValue)
            {
                EarliestEntryDate = DateTime.MinValue;
            }
            if (EarliestDateEntered == DateTime.MaxValue)
            {
                EarliestDateEntered = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Builds the full patient XML in memory, indented and encoded as UTF-8 without a byte
        /// order mark. A non-empty xsltPath adds an xml-stylesheet processing instruction ahead of
        /// the root element. Closing the writer flushes its output; with these settings the
        /// MemoryStream itself stays open and is left positioned at its end, so a reader must
        /// rewind it first.
        /// </summary>
        public System.IO.MemoryStream ToXmlStream(IRedactionInterface redactor, string xsltPath)
        {
            var stream = new System.IO.MemoryStream();
            var w = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings(){Encoding = new System.Text.UTF8Encoding(false), Indent = true});
            foreach (var item in Journal.SortedList())
            {
                // Cleared because writers such as Problem.WriteXml set Exported, and the journal
                // loop would otherwise skip items still marked from a previous export.
                item.Exported = false;
            }
            w.WriteStartDocument();
            if (!string.IsNullOrEmpty(xsltPath))
            {
                w.WriteProcessingInstruction("xml-stylesheet", $"type=\"text/xsl\" href=\"{xsltPath}\"");
            }
            // Goes through the two-argument WriteXml, which a subclass may override; a null
            // redactor gives unredacted output.
            this.WriteXml(w, redactor);
            w.WriteEndDocument();
            w.Close();
            return stream;
        }

        /// <summary>
        /// Same layout as ToXmlStream, but calls WriteXml with onlyRedactions true. The body then
        /// holds only consultations and journal items that carry redactions or removals, plus
        /// attachments that have a failure reason.
        /// </summary>
        public System.IO.MemoryStream ToComplianceXmlStream(IRedactionInterface redactor, string xsltPath)
        {
            var stream = new System.IO.MemoryStream();
            var xmlWriterSettings = new System.Xml.XmlWriterSettings
            {
                Encoding = new System.Text.UTF8Encoding(false),
                Indent = true
            };
            var w = System.Xml.XmlWriter.Create(stream, xmlWriterSettings);
            foreach (var item in Journal.SortedList())
            {
                item.Exported = false;
            }
            w.WriteStartDocument();
            if (!string.IsNullOrEmpty(xsltPath))
            {
                w.WriteProcessingInstruction("xml-stylesheet", $"type=\"text/xsl\" href=\"{xsltPath}\"");
            }
            this.WriteXml(w, redactor, true);
            w.WriteEndDocument();
            w.Close();
            return stream;
        }

        public string ToComplianceXml(IRedactionInterface redactor, string xsltPath)
        {
            // ToArray copies the whole buffer regardless of the stream position, and no byte order
            // mark was written, so the string starts at the XML declaration.
            return System.Text.Encoding.UTF8.GetString(ToComplianceXmlStream(redactor, xsltPath).ToArray());
        }

        /// <summary>
        /// With no redactor the output is unredacted; with no path, no stylesheet instruction is
        /// written.
        /// </summary>
        public string ToXml(IRedactionInterface redactionInterface = null, string xsltPath = null)
        {
            return System.Text.Encoding.UTF8.GetString(ToXmlStream(redactionInterface, xsltPath).ToArray());
        }

        /// <summary>
        /// Write an XML representation of the demographics component of this Patient
        /// </summary>
        /// <param name="xmlWriter">XML Writer</param>
        /// <param name="redactor">IRedactionInterface implemented redaction filter instance</param>
        protected void WriteDemographicsXml(XmlWriter xmlWriter, IRedactionInterface redactor)
        {
            xmlWriter.WriteStartElement("Demographics");
            xmlWriter.WriteElementString("ID", Id);
            // Without a redactor each name writes itself; with one, each is passed through
            // Item.RedactString in InsurerRedacted mode and written as a plain element string.
            if (redactor == null)
            {
                //Title
                Title.WriteXml("Title", xmlWriter);
                //Firstname
                Firstname.WriteXml("Firstname", xmlWriter);
                //Middlenames
                Middlenames.WriteXml("Middlenames", xmlWriter);
                //Surname
                Surname.WriteXml("Surname", xmlWriter);
                //Alias
                Alias.WriteXml("Alias", xmlWriter);
                PreviousNames.WriteXml("PreviousNames", xmlWriter);
            }
            else
            {
                xmlWriter.WriteElementString("Title", Item.RedactString(Title, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteElementString("Firstname",Item.RedactString(Firstname, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteElementString("Middlenames", Item.RedactString(Middlenames, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteElementString("Surname", Item.RedactString(Surname, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteElementString("Alias", Item.RedactString(Alias, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteElementString("PreviousNames", Item.RedactString(PreviousNames, redactor, RedactionMode.InsurerRedacted));
            }
            // The "s" format gives a sortable ISO-style timestamp, so an unset DateTime appears as
            // 0001-01-01T00:00:00.
            xmlWriter.WriteElementString("DOB", DOB.ToString("s"));
            if (redactor == null)
            {
                NHSNumber.WriteXml("NHSNumber", xmlWriter);
            }
            else
            {
                xmlWriter.WriteElementString("NHSNumber", Item.RedactString(NHSNumber, redactor, RedactionMode.InsurerRedacted));
            }
            xmlWriter.WriteElementString("Sex", Sex);
            // Both branches wrap the seven address parts in one Address element; email and
            // telephone numbers follow outside it.
            if (redactor == null)
            {
                //HouseName
                xmlWriter.WriteStartElement("Address");
                this._address.HouseName.WriteXml("HouseName", xmlWriter);
                //HouseNo
                this._address.HouseNo.WriteXml("HouseNo", xmlWriter);
                //Road
                this._address.Road.WriteXml("Road", xmlWriter);
                //Village
                this._address.Village.WriteXml("Village", xmlWriter);
                //Town
                this._address.Town.WriteXml("Town", xmlWriter);
                //County
                this._address.County.WriteXml("County", xmlWriter);
                //PostCode
                this._address.PostCode.WriteXml("PostCode", xmlWriter);
                xmlWriter.WriteEndElement();
                Email.WriteXml("Email", xmlWriter);
                TelephoneNumHome.WriteXml("TelephoneNumHome", xmlWriter);
                TelephoneNumMobile.WriteXml("TelephoneNumMobile", xmlWriter);
                TelephoneNumWork.WriteXml("TelephoneNumWork", xmlWriter);
            }
            else
            {
                xmlWriter.WriteStartElement("Address");
                //HouseName
                xmlWriter.WriteElementString("HouseName", Item.RedactString(this._address.HouseName, redactor, RedactionMode.InsurerRedacted));
                //HouseNo
                xmlWriter.WriteElementString("HouseNo", Item.RedactString(this._address.HouseNo, redactor, RedactionMode.InsurerRedacted));
                //Road
                xmlWriter.WriteElementString("Road", Item.RedactString(this._address.Road, redactor, RedactionMode.InsurerRedacted));
                //Village
                xmlWriter.WriteElementString("Village", Item.RedactString(this._address.Village, redactor, RedactionMode.InsurerRedacted));
                //Town
                xmlWriter.WriteElementString("Town", Item.RedactString(this._address.Town, redactor, RedactionMode.InsurerRedacted));
                //County
                xmlWriter.WriteElementString("County", Item.RedactString(this._address.County, redactor, RedactionMode.InsurerRedacted));
                //PostCode
                xmlWriter.WriteElementString("PostCode", Item.RedactString(this._address.PostCode, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteEndElement();
                xmlWriter.WriteElementString("Email", Item.RedactString(Email, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteElementString("TelephoneNumHome", Item.RedactString(TelephoneNumHome, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteElementString("TelephoneNumMobile", Item.RedactString(TelephoneNumMobile, redactor, RedactionMode.InsurerRedacted));
                xmlWriter.WriteElementString("TelephoneNumWork", Item.RedactString(TelephoneNumWork, redactor, RedactionMode.InsurerRedacted));
            }
            // GP names and the registration date are written as held, even when a redactor is
            // given.
            xmlWriter.WriteElementString("UsualGp", UsualGp);
            xmlWriter.WriteElementString("RegisteredGp", RegisteredGp);
            xmlWriter.WriteElementString("RegistrationDate", RegistrationDate.ToString("s"));
            // The registration flag and status are left out entirely from redacted output.
            if (redactor == null)
            {
                xmlWriter.WriteElementString("IsRegistered",IsRegistered()?"Yes":"No");
                xmlWriter.WriteElementString("RegistrationStatus", RegistrationStatus());
            }
            // Written whether or not AddEarliestEntryDate has run; until then both hold whatever
            // was last assigned, MinValue by default.
            xmlWriter.WriteElementString("EarliestEntryDate", EarliestEntryDate.ToString("s"));
            xmlWriter.WriteElementString("EarliestDateEntered", EarliestDateEntered.ToString("s"));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Write a JSON representation of the demographics component of this Patient
        /// </summary>
        /// <param name="writer">JSON Writer</param>
        protected void WriteDemographicsJson(JsonWriter writer)
        {
            // This writer has no redaction path: every field, including IsRegistered and
            // RegistrationStatus, is written as held.
            writer.WritePropertyName("Demographics");
            writer.WriteStartObject();
            writer.WritePropertyNameValue("ID", Id);
            Title.WriteJson("Title", writer);
            Firstname.WriteJson("Firstname", writer);
            Middlenames.WriteJson("Middlenames", writer);
            Surname.WriteJson("Surname", writer);
            Alias.WriteJson("Alias", writer);
            PreviousNames.WriteJson("PreviousNames", writer);
            writer.WritePropertyNameValue("DOB", DOB.ToString("s"));
            NHSNumber.WriteJson("NHSNumber", writer);
            writer.WritePropertyNameValue("Sex", Sex);
            writer.WritePropertyName("Address");
            writer.WriteStartObject();
            this._address.HouseName.WriteJson("HouseName", writer);
            this._address.HouseNo.WriteJson("HouseNo", writer);
            this._address.Road.WriteJson("Road", writer);
            this._address.Village.WriteJson("Village", writer);
            this._address.Town.WriteJson("Town", writer);
            this._address.County.WriteJson("County", writer);
            this._address.PostCode.WriteJson("PostCode", writer);
            writer.WriteEndObject();
            Email.WriteJson("Email", writer);
            TelephoneNumHome.WriteJson("TelephoneNumHome", writer);
            TelephoneNumMobile.WriteJson("TelephoneNumMobile", writer);
            TelephoneNumWork.WriteJson("TelephoneNumWork", writer);
            writer.WritePropertyNameValue("UsualGp", UsualGp);
            writer.WritePropertyNameValue("RegisteredGp", RegisteredGp);
            writer.WritePropertyNameValue("RegistrationDate", RegistrationDate.ToString("s"));
            writer.WritePropertyNameValue("IsRegistered", IsRegistered() ? "Yes" : "No");
            writer.WritePropertyNameValue("RegistrationStatus", RegistrationStatus());
            writer.WritePropertyNameValue("EarliestEntryDate", EarliestEntryDate.ToString("s"));
            writer.WritePropertyNameValue("EarliestDateEntered", EarliestDateEntered.ToString("s"));
            writer.WriteEndObject();
        }

        public override string ToString()
        {
            // The redactable values are formatted through their own ToString; DOB uses the
            // sortable "s" format.
            return $"{Id} {NHSNumber} - {Firstname} {Surname} - {DOB.ToString("s")}";
        }

        /// <summary>
        /// Write the XML representation of this Patient and its journal and consultation items.
        /// </summary>
        /// <param name="xmlWriter">Open XML Writer</param>
        /// <param name="redacter">IRedactionInterface implementation</param>
        /// <param name="onlyRedactions">Only Write out the items that have been redacted.</param>
        public void WriteXml(XmlWriter xmlWriter, IRedactionInterface redacter, bool onlyRedactions)
        {
            // Compliance output: after the demographics, a consultation is written through
            // WriteComplianceXml only when it or its children have redactions or removals. When
            // onlyRedactions is false, neither loop writes anything, so the element holds
            // demographics alone.
            xmlWriter.WriteStartElement("Patient");
            WriteDemographicsXml(xmlWriter, redacter);
            
            foreach (var consultation in Consultations.SortedList())
            {
                if (onlyRedactions)
                {
                    if (
                        consultation.ChildrenHaveRedactions() 
                        || consultation.HasRedactions() 
                        || consultation.Removed 
                        || consultation.ChildrenHaveRemovals())
                    {
                        consultation.WriteComplianceXml(xmlWriter, redacter, onlyRedactions);
                    }
                }
            }

            foreach (var item in Journal.SortedList())
            {
                if (onlyRedactions)
                {
                    // Keeps an item only if it has redactions, was removed, or is an Attachment
                    // with a non-empty FailureReason. For example, an untouched attachment with no
                    // failure reason is skipped.
                    if (!item.HasRedactions() && !item.Removed && !(item is Attachment && !string.IsNullOrEmpty(((Attachment)item).FailureReason))) continue;
                    // Items already marked Exported by an earlier write are not written again.
                    if (!item.Exported)
                    {
                        // Attachments and medications use their own compliance writers; every
                        // other item uses its ordinary WriteXml with the redacter.
                        if (item is Attachment)
                        {
                            ((Attachment) item).WriteComplianceXml(xmlWriter, redacter);
                        }
                        else if (item is Medication)
                        {
                            ((Medication) item).WriteXmlCompliance(xmlWriter, redacter);
                        }
                        else
                            item.WriteXml(xmlWriter, redacter);
                    }
                }
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Works out which items sit outside any consultation. Every journal item is first marked
        /// Unlinked, then each consultation, its items, the results of its test results and the
        /// issues of its repeat medications are marked linked again. The order matters: doing the
        /// linked pass first would leave everything marked unlinked.
        /// </summary>
        protected void UpdateUnlinkedStatus()
        {
            foreach (var i in Journal.Dictionary().Values)
            {
                i.Unlinked = true;
            }
            foreach (var cons in Consultations.Dictionary().Values)
            {
                cons.Unlinked = false;
                foreach (var i in cons.Items.Dictionary().Values)
                {
                    i.Unlinked = false;
                    if (i is TestResult)
                    {
                        foreach (var rc in ((TestResult)i).Results.Dictionary().Values)
                        {
                            rc.Unlinked = false;
                        }

                    }
                    else if (i is Medication && ((Medication) i).IsRepeat)
                    {
                        foreach (var iss in ((Medication) i).Issues.Dictionary().Values)
                        {
                            iss.Unlinked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Full export with no extra raw nodes; a null cannot bind to bool, so this call resolves
        /// to the List&lt;XmlNode&gt; overload.
        /// </summary>
        public virtual void WriteXml(XmlWriter xmlWriter, IRedactionInterface redacter)
        {
            WriteXml(xmlWriter, redacter, null);
        }
        
        /// <summary>
        /// Hands the same dictionary list to each journal item; the typed lists are not visited
        /// separately.
        /// </summary>
        public virtual void ConnectDictionaries(List<IRedactionDictionary> dicts)
        {
            foreach (var item in _journal.Dictionary().Values)
            {
                item.ConnectDictionaries(dicts);
            }
        }

        /// <summary>
        /// Full export: demographics, then consultations, then journal items not yet written. With
        /// a redacter, removed consultations, removed items, items whose code the redacter removes,
        /// and relationships are all left out.
        /// </summary>
        public virtual void WriteXml(XmlWriter xmlWriter, IRedactionInterface redacter, List<XmlNode> extraNodes)
        {
            xmlWriter.WriteStartElement("Patient");
            WriteDemographicsXml(xmlWriter, redacter);
            
            foreach (var consultation in Consultations.SortedList())
            {
                if (redacter == null || !consultation.Removed)
                {
                    consultation.WriteXml(xmlWriter, redacter);
                }
            }

            foreach (var item in Journal.SortedList())
            {

                // The removal checks apply only when redacting; unredacted output keeps removed
                // items.
                if (redacter != null && item.Removed) continue;
                if (redacter != null && redacter.IsCodeRemoved(item))
                {
                    continue;
                }
                // Items marked Exported were already written during this export, and this loop
                // never writes TestRequest items.
                if (item.Exported || item is TestRequest) continue;
                if (redacter != null && item is Relationship)
                {
                    continue;
                }
                item.WriteXml(xmlWriter, redacter);
            }
            // Extra nodes are appended verbatim through WriteRaw, and only when no redacter is
            // given, so a redacted export never contains them.
            if (extraNodes != null && redacter == null)
            {
                foreach (XmlNode node in extraNodes)
                {
                    xmlWriter.WriteRaw(node.OuterXml);
                }
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes demographics, a Consultations array, then an Unlinked array of journal items
        /// still not marked Exported. Flags are cleared only after the demographics, so the
        /// Unlinked array holds whatever the consultation writes leave unmarked. No redaction is
        /// applied anywhere in the JSON.
        /// </summary>
        public void WriteJson(JsonWriter jsonWriter)
        {
            jsonWriter.WriteStartObject();
            WriteDemographicsJson(jsonWriter);
            foreach (var item in Journal.SortedList())
            {
                item.Exported = false;
            }
            jsonWriter.WritePropertyName("Consultations");
            jsonWriter.WriteStartArray();
            foreach (var consultation in Consultations.SortedList())
            {
                consultation.WriteJson(jsonWriter);
            }
            jsonWriter.WriteEndArray();
            jsonWriter.WritePropertyName("Unlinked");
            jsonWriter.WriteStartArray();
            foreach (var item in Journal.SortedList())
            {
                if (!item.Exported)
                    item.WriteJson(jsonWriter);
            }
            jsonWriter.WriteEndArray();
            jsonWriter.WriteEndObject();
        }

        /// <summary>
        /// Always throws; a subclass that supports text output must override it.
        /// </summary>
        public virtual void WriteText(System.Text.StringBuilder stringBuilder)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// By default every patient counts as registered, shown as "Yes" in unredacted XML and in
        /// JSON.
        /// </summary>
        public virtual bool IsRegistered()
        {
            return true;
        }

        /// <summary>
        /// Checks only that Id is non-empty, not that a clinical system is attached.
        /// </summary>
        public bool CanInflate()
        {
            return !string.IsNullOrEmpty(Id);
        }

    }

}
