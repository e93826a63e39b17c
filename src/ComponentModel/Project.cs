/*
 * Models repository entries and fields as property objects and moves their metadata to and from
 * XML. DocumentProperties.ReadXml walks a Document element and hands each child to the reader of
 * the matching part, then takes its Template from the field store's. FieldProperties writes its
 * settings as a fixed sequence of elements that ReadXmlProperties reads back in the same order.
 * FieldValueStore keys each field's values by name as an object array, writing binary values as
 * base64 with a byte count and others as text. EntryLock ties lock release to Dispose, and
 * DocumentStoreResult carries an item with its outcome.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Obnevio.BatchProcessor.UI;
using Obnevio.ComponentModel;
using System.Runtime.CompilerServices;
using Obnevio.BatchProcessor.Detail;
using Obnevio.Collections;
using System.IO.Compression;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Represents a Single entry (document or folder) in Obnevio
    /// </summary>
    public class EntryProperties : ObnevioItemProperties
    {
        private String path;
        private EntryType entryType;
        private FolderProperties parentFolder;
        /// <summary>
        /// Template and volume start as empty objects, so DocumentProperties.ReadXml can read
        /// Volume and TemplateProperties elements straight into them.
        /// </summary>
        private TemplateProperties template = new TemplateProperties();
        private VolumeProperties volume = new VolumeProperties();
        private List<TagProperties> tags = new List<TagProperties>();
        private List<FieldProperties> addlFields = new List<FieldProperties>();
        private bool isReadOnlyMetadata = false;

        /// <summary>
        /// Gets/Sets what the relative path is for this document.
        /// The path is relative to the root.
        /// </summary>
        public String Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        public FolderProperties ParentFolder
        {
            get { return this.parentFolder; }
            set { this.parentFolder = value; }
        }

        /// <summary>
        /// Starts empty; DocumentProperties.ReadXml fills it from a Fields element and then reuses
        /// its TemplateProperties as this entry's Template.
        /// </summary>
        private FieldValueStore fieldValues = new FieldValueStore();
        /// <summary>
        /// This is the variable storing the values associated with the template.
        /// </summary>
        public FieldValueStore FieldValues
        {
            get { return this.fieldValues; }
            set { this.fieldValues = value; }
        }

        private TagValueStore tagValues = new TagValueStore();
        /// <summary>
        /// This is the collection of values associated with the tags.
        /// </summary>
        public TagValueStore TagValues
        {
            get { return this.tagValues; }
            set { this.tagValues = value; }
        }

        /// <summary>
        /// Gets/sets what type of entry this is, a document or folder
        /// </summary>
        public EntryType EntryType
        {
            get { return this.entryType; }
            set { this.entryType = value; }
        }

        /// <summary>
        /// Gets/sets the volume information of this entry.
        /// </summary>
        public VolumeProperties Volume
        {
            get { return this.volume; }
            set { this.volume = value; }
        }

        /// <summary>
        /// Gets/sets the value containing the template information.
        /// </summary>
        public TemplateProperties Template
        {
            get { return this.template; }
            set { this.template = value; }
        }

        public bool IsMetadataReadOnly
        {
            get { return isReadOnlyMetadata; }
            set { isReadOnlyMetadata = value; }
        }
    }

    public class DocumentProperties : EntryProperties
    {
        /// <summary>
        /// Stays null unless a Signature element is read or the property is set.
        /// </summary>
        private SignatureProperties signature = null;
        private PageStore pageStore = new PageStore();
        private int pageNum = -1;

        public SignatureProperties Signature
        {
            get { return this.signature; }
            set { this.signature = value; }
        }

        public PageStore PageStore
        {
            get { return this.pageStore; }
            set { this.pageStore = value; }
        }

        public int PageNumber
        {
            get { return this.pageNum; }
            set { this.pageNum = value; }
        }

        public override void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            // Returns without moving the reader unless it stands on a Document element, so the
            // caller must position it there first.
            if (reader.Name != "Document")
                return;
            Name = reader.GetAttribute("Name");

            // Children sit deeper than the Document element; the loop ends at the first node back
            // at this depth, its end tag, or at the end of input.
            int mainDepth = reader.Depth;
            while (reader.Read() && reader.Depth > mainDepth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    // ElectronicFile itself is not read; the next Read steps into its content,
                    // which the loop then visits node by node like any other.
                    case "ElectronicFile":
                        continue;
                    case "DocumentProperties":
                        {
                            int docPropertiesDepth = reader.Depth;
                            // The readers below move past the elements they read, so only other
                            // nodes are stepped over with Read.
                            reader.Read();
                            // Ends when the reader returns to the depth of DocumentProperties, on
                            // its end tag; the outer loop's Read then moves past it.
                            while (reader.Depth > docPropertiesDepth)
                            {
                                if (reader.NodeType != XmlNodeType.Element)
                                {
                                    reader.Read();
                                    continue;
                                }

                                switch (reader.Name)
                                {
                                    case "Folder":
                                        {
                                            // Each Folder element replaces ParentFolder with a new
                                            // object.
                                            this.ParentFolder = new FolderProperties();
                                            ParentFolder.ReadXml(reader, version, provider);
                                            break;
                                        }
                                    case "Volume":
                                        // Volume and TemplateProperties are read into the objects
                                        // already held, not into new ones.
                                        this.Volume.ReadXml(reader, version, provider);
                                        break;
                                    case "TemplateProperties":
                                        this.Template.ReadXml(reader, version, provider);
                                        break;
                                    case "Template":
                                        {
                                            TemplateProperties template = new TemplateProperties();
                                            // The Id attribute must be read before
                                            // ReadElementString, which reads the element's text
                                            // and moves the reader past the element.
                                            string idAttr = reader.GetAttribute("Id");
                                            string templateName = reader.ReadElementString();
                                            int numId = -1;
                                            int.TryParse(idAttr, out numId);

                                            template.Id = numId;
                                            template.Name = templateName;
                                            this.Template = template;
                                            break;
                                        }
                                    case "Tags":
                                        this.TagValues.ReadXml(reader, version, provider);
                                        break;
                                    case "Fields":
                                        this.FieldValues.ReadXml(reader, version, provider);
                                        // Runs after the values are read, so Template becomes the
                                        // very object the field store filled from the Fields
                                        // attributes, replacing any template read earlier from a
                                        // Template or TemplateProperties element; an element after
                                        // Fields can replace it again.
                                        this.Template = FieldValues.TemplateProperties;
                                        break;
                                    case "Signature":
                                        this.signature = new SignatureProperties();
                                        this.signature.ReadXml(reader);
                                        break;
                                    default:
                                        // Any other node advances the reader by one, so it goes
                                        // into unlisted elements and visits their content node by
                                        // node.
                                        reader.Read();
                                        break;
                                }
                            }
                            break;
                        }
                    case "Pages":
                        {
                            int pageDepth = reader.Depth;
                            // Like the outer loop, this visits every node under Pages and stops on
                            // its end tag.
                            while (reader.Read() && reader.Depth > pageDepth)
                            {
                                if (reader.NodeType != XmlNodeType.Element)
                                    continue;

                                if (reader.Name == "Page")
                                {
                                    LfPage p = new LfPage();
                                    p.ReadXml(reader);
                                    // Pages are appended to the existing store, which is not
                                    // cleared first, so reading twice into the same object keeps
                                    // the earlier pages.
                                    pageStore.Add(p);
                                }
                            }
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Carries the outcome of storing an entry: the item, a success flag, and collections exposed
    /// through getters only, so callers add to the existing errors, invalid field names and data
    /// rather than replacing them.
    /// </summary>
    public class DocumentStoreResult<T> where T : EntryProperties
    {
        private List<Exception> errors = new List<Exception>();
        private List<string> invalidFields = new List<string>();
        private PropertyBag data = new PropertyBag();
        private T item;
        private bool success;

        public T Item
        {
            get { return item; }
            set { item = value; }
        }

        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        public PropertyBag Data
        {
            get { return data; }
        }

        public IList<Exception> Errors
        {
            get { return errors; }
        }

        public IList<string> InvalidFields
        {
            get { return invalidFields; }
        }
    }

    /// <summary>
    /// Base for a lock on one entry: the lock counts as held from construction, and a derived class
    /// supplies ReleaseLock to give it up.
    /// </summary>
    public abstract class EntryLock : IDisposable
    {
        private EntryProperties lockedEntry;
        private bool isLocked;
        protected EntryLock(EntryProperties entry)
        {
            isLocked = true;
            lockedEntry = entry;
        }
        /// <summary>
        /// Gets whether or not the entry is locked.
        /// </summary>
        public virtual bool IsLocked
        {
            get { return isLocked; }
        }
        /// <summary>
        /// Gets the object that has been locked.
        /// </summary>
        public virtual EntryProperties LockedEntry
        {
            get { return lockedEntry; }
        }

        /// <summary>
        /// Call this method once you no longer need to
        /// lock the object.
        /// </summary>
        public bool UnlockObject()
        {
            // IsLocked turns false only when ReleaseLock reports success; after a failed release
            // the lock still counts as held and UnlockObject can be called again.
            bool success = ReleaseLock();
            if (success)
                isLocked = false;
            return success;
        }

        /// <summary>
        /// Releases the lock of the object that is held.
        /// </summary>
        /// <returns></returns>
        protected abstract bool ReleaseLock();

        /// <summary>
        /// Releases the lock of the entry and calls
        /// a Dispose().
        /// </summary>
        public void Dispose()
        {
            // Releases the lock before Dispose(true), so ReleaseLock still runs while a derived
            // class's resources are in place.
            UnlockObject();
            Dispose(true);
        }

        /// <summary>
        /// Override.  Dispose method cleanup.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>
    /// Represents a Metadata Field.
    /// </summary>
    public class FieldProperties : ObnevioItemProperties
    {
        private List<string> validationErrors = new List<string>();
        private object defaultValue = null;

        /// <summary>
        /// The copy constructor gives the copy its own set, while Clone shares this set with its
        /// source.
        /// </summary>
        private HashSet<int> parentFormFieldIds = new HashSet<int>();
        private string displayName;
        private bool multiValued = false;
        private string regex;
        private string regexError;
        private bool required = false;
        private int size = 0;
        private List<string> listValues;
        private FieldType type;
        private String mask;
        private bool isFormField = false;
        /// <summary>
        /// Defaults to all three required rights; ReadXmlProperties falls back to the same set when
        /// the Security element is absent.
        /// </summary>
        private FieldSecurity security = FieldSecurity.MaintenanceRequired | FieldSecurity.UserRequired | FieldSecurity.DocumentManagerRequired;
        private bool isParentFormField = false;
        private bool isRestricted = false;
        private int groupId;
        private string groupName;

        public FieldProperties()
        {
           
        }

        /// <summary>
        /// Creates a copy of the given field, with its repository, user and time stamp.
        /// </summary>
        public FieldProperties(FieldProperties copy)
            : base(copy.Name, copy.Id, copy.Repository, copy.User)
        {
            // TimeStamp, Rank and the private settings are copied here; Name, Id, Repository and
            // User go through the base constructor.
            TimeStamp = copy.TimeStamp;
            Rank = copy.Rank;
            displayName = copy.displayName;
            defaultValue = copy.defaultValue;
            multiValued = copy.multiValued;
            regex = copy.regex;
            regexError = copy.regexError;
            required = copy.required;
            size = copy.size;
            type = copy.type;
            mask = copy.mask;
            isFormField = copy.isFormField;
            security = copy.security;
            isParentFormField = copy.isParentFormField;
            isRestricted = copy.isRestricted;
            groupId = copy.groupId;
            groupName = copy.groupName;
            // New collections, so later changes to the copy's parent ids, list values or
            // validation errors do not reach the source.
            parentFormFieldIds = new HashSet<int>(copy.parentFormFieldIds);
            // A null list stays null in the copy.
            if (copy.listValues != null)
                listValues = new List<string>(copy.listValues);
            validationErrors = new List<string>(copy.validationErrors);
        }

        /// <summary>
        /// The position of the field in its template.
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// Writes one element per setting in a fixed order; ReadXmlProperties reads them back by
        /// position, so any element added, removed or moved here must change there too. The base
        /// class's elements follow last.
        /// </summary>
        protected override void WriteXmlProperties(XmlWriter writer, IServiceProvider provider)
        {
            // A null default is written as an empty element.
            writer.WriteElementString("Default", defaultValue == null 
                ? String.Empty : defaultValue.ToString());

            // Booleans are lowercased because XML Schema booleans, which
            // ReadElementContentAsBoolean parses, accept true and false but not True and False.
            writer.WriteElementString("MultiValued", multiValued.ToString().ToLowerInvariant());
            writer.WriteElementString("FormField", isFormField.ToString().ToLowerInvariant());
            writer.WriteElementString("ParentFormField", isParentFormField.ToString().ToLowerInvariant());
            writer.WriteElementString("Restricted", isRestricted.ToString().ToLowerInvariant());
            writer.WriteElementString("Regex", regex);
            writer.WriteElementString("RegexError", regexError);
            writer.WriteElementString("Required", required.ToString().ToLowerInvariant());
            writer.WriteElementString("Size", size.ToString());
            // FieldType and Security are written as enum text, which Enum.Parse in
            // ReadXmlProperties turns back into the value.
            writer.WriteElementString("FieldType", type.ToString());
            writer.WriteElementString("Security", security.ToString());
            writer.WriteElementString("GroupId", groupId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            
            // ListValues is always written, empty when there are no values, so reading back gives
            // an empty list rather than null.
            writer.WriteStartElement("ListValues");
            if (listValues != null)
            {
                foreach (String value in listValues)
                {
                    writer.WriteElementString("ListValue", value);
                }
            }
            writer.WriteEndElement();
            base.WriteXmlProperties(writer, provider);
        }

        /// <summary>
        /// Reads the elements in the order WriteXmlProperties writes them; each
        /// ReadElementContentAs call reads the current element and moves to the next, so a missing
        /// or reordered element is misread or throws. Only Security and GroupId are checked by name
        /// and may be absent.
        /// </summary>
        protected override void ReadXmlProperties(XmlReader reader, Version version, IServiceProvider provider)
        {
            // Default comes back as its text; an empty Default element gives an empty string.
            defaultValue = reader.ReadElementContentAsObject();
            multiValued = reader.ReadElementContentAsBoolean();
            isFormField = reader.ReadElementContentAsBoolean();
            isParentFormField = reader.ReadElementContentAsBoolean();
            isRestricted = reader.ReadElementContentAsBoolean();
            regex = reader.ReadElementContentAsString();
            regexError = reader.ReadElementContentAsString();
            required = reader.ReadElementContentAsBoolean();
            size = reader.ReadElementContentAsInt();

            string fieldTypeString = reader.ReadElementContentAsString();
            // Enum.Parse throws on text that names no FieldType member.
            type = (FieldType)Enum.Parse(typeof(FieldType), fieldTypeString);

            if (reader.Name == "Security")
            {
                string securityString = reader.ReadElementContentAsString();
                security = (FieldSecurity)Enum.Parse(typeof(FieldSecurity), securityString);
            }  
            else
                security = FieldSecurity.MaintenanceRequired | FieldSecurity.UserRequired | FieldSecurity.DocumentManagerRequired;

            // GroupId keeps its current value when the element is absent.
            if (reader.Name == "GroupId")
            {
                groupId = reader.ReadElementContentAsInt();
            }
            // Steps into ListValues: with items the reader lands on the first ListValue and, after
            // the loop, on the ListValues end tag, which ReadEndElement consumes; an empty
            // ListValues is written self-closing, so Read lands on the next element and no end tag
            // is read.
            reader.Read();

            // A fresh list on each read, so listValues is never null afterwards and earlier values
            // are dropped.
            listValues = new List<string>();
            while (reader.Name == "ListValue")
            {
                listValues.Add(reader.ReadElementContentAsString());
            }

            if (reader.NodeType == XmlNodeType.EndElement)
                reader.ReadEndElement();
            base.ReadXmlProperties(reader, version, provider);
        }

        public object DefaultValue
        {
            get 
            { 
                // With no default set the getter yields null; the switch has no type cases, so
                // every type returns null.
                if (defaultValue == null)
                {
                    switch (this.Type)
                    {
                        default:
                            return null;
                    }
                }
                // A set default is returned as its text, so setting 5 reads back as "5".
                return defaultValue.ToString();
            }
            set { this.defaultValue = value; }
        }

        public bool IsMultiValued
        {
            get{ return this.multiValued; }
            set{ this.multiValued = value; }
        }

        public bool IsFormField
        {
            get { return this.isFormField; }
            set { this.isFormField = value; }
        }
        public bool IsParentFormField
        {
            get { return this.isParentFormField; }
            set { this.isParentFormField = value; }
        }
        public HashSet<int> ParentFormFieldIds
        {
            get { return parentFormFieldIds; }
            private set { parentFormFieldIds = value; }
        }

        public int GroupId
        {
            get { return groupId; }
            set { this.groupId = value; }
        }

        public string GroupName
        {
            get { return groupName; }
            set { this.groupName = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { this.displayName = value; }
        }


        public bool IsRestricted
        {
            get { return isRestricted; }
            set { isRestricted = value; }
        }

        public string RegexError
        {
            get { return this.regexError; }
            set { this.regexError = value;}
        }

        public string Regex
        {
            get {return this.regex;}
            set { this.regex = value;}
        }

        public FieldSecurity FieldSecurity
        {
            get { return this.security; }
            set { this.security = value; }
        }

        public bool HasRight(FieldSecurity security)
        {
            // True only when every bit of the requested rights is set on the field. With
            // UserRequired and MaintenanceRequired set, asking for UserRequired gives true, asking
            // for UserRequired and DocumentManagerRequired gives false, and asking for no bits
            // gives true.
            return (FieldSecurity & security) == security;
        }

        public bool IsRequired
        {
            get { return this.required; }
            set {this.required = value;}
        }

        public int Size
        {
            get { return this.size; }
            set { this.size = value;}
        }

        public IEnumerable<String> ListValues
        {
            get 
            {
                // A missing list yields a new empty list each time; it is not stored on the field.
                if (this.listValues == null)
                    return new List<String>();
                return listValues;
            }
            // The setter copies the given sequence; new List throws ArgumentNullException when it
            // is null.
            set{ this.listValues = new List<String>(value);}
        }

        [CLSCompliant(false)]
        public FieldType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        internal String Mask
        {
            get { return this.mask; }
            set { this.mask = value; }
        }

        /// <summary>
        /// Provides a list of validation issues that occured when trying to set this
        /// field to a value.  Each report generated is an issue that resulted in
        /// trying to set a specific object for this field.
        /// </summary>
        public List<string> ValidationErrors
        {
            get { return this.validationErrors; }
            // Copies the given list, so later changes to the caller's list do not reach the field.
            set { this.validationErrors = new List<string>(value); }
        }

        public FieldProperties Clone()
        {
            // Unlike the copy constructor, Clone copies only Id and Name from the base class,
            // leaving repository, user and time stamp at their defaults.
            FieldProperties cloned = new FieldProperties();
            cloned.Id = this.Id;
            cloned.Name = this.Name;
            cloned.DisplayName = this.DisplayName;
            cloned.defaultValue = this.defaultValue;
            cloned.multiValued = this.multiValued;
            cloned.regex = this.regex;
            cloned.regexError = this.regexError;
            cloned.required = this.required;
            cloned.size = this.size;
            cloned.type = this.type;
            cloned.mask = this.mask;
            cloned.isFormField = this.isFormField;
            cloned.security = this.security;
            cloned.isParentFormField = this.isParentFormField;
            cloned.isRestricted = this.isRestricted;
            cloned.groupId = this.groupId;
            cloned.groupName = this.groupName;
            cloned.Rank = this.Rank;
            // The clone shares the source's parent form field id set, so adding an id to either
            // changes both.
            cloned.ParentFormFieldIds = this.ParentFormFieldIds;
            if (this.listValues != null)
            {
                cloned.listValues = new List<string>();
                cloned.listValues.AddRange(this.listValues);
            }
            if (this.validationErrors != null)
            {
                cloned.validationErrors = new List<string>();
                cloned.validationErrors.AddRange(validationErrors);
            }

            return cloned;
        }
        /// <summary>
        /// Determines if the string value is one of the list values defined
        /// for this field, ignoring case.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        public bool ContainsValue(string stringValue)
        {
            // Ordinal comparison ignoring case, so "YES" matches a list value "yes"; with no list
            // set the result is false.
            if (this.listValues != null)
            {
                foreach (String value in this.listValues)
                {
                    if (String.Compare(value, stringValue, StringComparison.OrdinalIgnoreCase) == 0)
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Stores metadata field values by field name.
    /// </summary>
    public class FieldValueStore : IDictionary<string, Object[]>
    {
        /// <summary>
        /// Filled from the Fields element's Template and TemplateId attributes by ReadXml; WriteXml
        /// writes only its name.
        /// </summary>
        private TemplateProperties templateProperties = new TemplateProperties();
        /// <summary>
        /// Created on first use by InternalStore; every member goes through that property, so a
        /// derived class overriding it replaces the storage for all of them.
        /// </summary>
        private Dictionary<string, object[]> internalStore;

        /// <summary>
        /// Gets/Sets specific information about the template.  There isn't a direct "connection"
        /// to the object that has these values, but it's just a place to store the data
        /// </summary>
        public TemplateProperties TemplateProperties
        {
            get { return this.templateProperties; }
            set { this.templateProperties = value; }
        }

        /// <summary>
        /// Gets what Dictionary object is being used to store the internal values
        /// </summary>
        protected virtual Dictionary<string, Object[]> InternalStore
        {
            get
            {
                if (internalStore == null)
                    internalStore = new Dictionary<string, Object[]>();
                return internalStore;
            }
        }

        /// <summary>
        /// Counts how many unique fields are stored into this template object
        /// </summary>
        public int FieldCount
        {
            get { return this.InternalStore.Count; }
        }

        /// <summary>
        /// Gets the unique field names that correspond with this
        /// template.
        /// </summary>
        public Dictionary<String, Object[]>.KeyCollection FieldNames
        {
            get { return this.InternalStore.Keys; }
        }

        /// <summary>
        /// Determines if a specific field is in the template.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public bool ContainsField(String fieldName)
        {
            return this.InternalStore.ContainsKey(fieldName);
        }

        /// <summary>
        /// Gets/Sets the values of a field.  Setting null removes the field.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public Object[] this[String fieldName]
        {
            get 
            {
                // A missing field reads as null, whereas the explicit IDictionary indexer throws
                // for a missing key.
                if (ContainsField(fieldName))
                    return this.InternalStore[fieldName];
                return null;
            }
            set 
            {
                // Null removes the field; the explicit IDictionary indexer stores null instead,
                // which WriteXml later skips.
                if (value == null)
                    this.InternalStore.Remove(fieldName);
                else
                    this.InternalStore[fieldName] = value; 
            }
        }

        public void SetDefaultValue(String fieldName, object defaultValue)
        {
            // An array is stored as the field's values and any other value as a one-element array;
            // a null default is stored as a single null value, not removed. The array must cast to
            // Object[], so string[] works but int[] throws InvalidCastException.
            if (defaultValue is Array)
                this[fieldName] = (Object[])defaultValue;
            else
                this[fieldName] = new Object[] { defaultValue };
        }

        /// <summary>
        /// Clears all of the values currently in this template
        /// </summary>
        public void Clear()
        { 
            this.InternalStore.Clear();
        }

        /// <summary>
        /// Clears values out of the field value store based on the current
        /// template
        /// </summary>
        /// <param name="template"></param>
        public void Clear(TemplateProperties template)
        {
            // Removes only the fields the template names; values of other fields stay.
            foreach (FieldProperties template_field in template.Fields)
                this.InternalStore.Remove(template_field.Name);
        }

        public void Clear(FieldProperties field)
        {
            
            this.InternalStore.Remove(field.Name);
        }
        public void Clear(IEnumerable<string> fields)
        {
            // Goes through the indexer with null, so names not present are ignored.
            foreach (String field in fields) { this[field] = null; }
        }

        /// <summary>
        /// Attempts to get the value out of the collection
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(string fieldName, out object[] value)
        {
            return InternalStore.TryGetValue(fieldName, out value);
        }

        #region IDictionary<string,object[]> Members

        void IDictionary<string, object[]>.Add(string key, object[] value)
        {
            // Throws for a name already present, unlike the indexer, which overwrites.
            InternalStore.Add(key, value);
        }

        bool IDictionary<string, object[]>.ContainsKey(string key)
        {
            return InternalStore.ContainsKey(key);
        }

        ICollection<string> IDictionary<string, object[]>.Keys
        {
            get { return InternalStore.Keys; }
        }

        bool IDictionary<string, object[]>.Remove(string key)
        {
            return InternalStore.Remove(key);
        }

        bool IDictionary<string, object[]>.TryGetValue(string key, out object[] value)
        {
            return InternalStore.TryGetValue(key, out value);
        }

        ICollection<object[]> IDictionary<string, object[]>.Values
        {
            get { return InternalStore.Values; }
        }

        object[] IDictionary<string, object[]>.this[string key]
        {
            get { return InternalStore[key]; }
            set { InternalStore[key] = value; }
        }

        #endregion

        #region ICollection<KeyValuePair<string,object[]>> Members

        void ICollection<KeyValuePair<string, object[]>>.Add(KeyValuePair<string, object[]> item)
        {
            (InternalStore as ICollection<KeyValuePair<string, object[]>>).Add(item);
        }

        void ICollection<KeyValuePair<string, object[]>>.Clear()
        {
            InternalStore.Clear();
        }

        bool ICollection<KeyValuePair<string, object[]>>.Contains(KeyValuePair<string, object[]> item)
        {
            return (InternalStore as ICollection<KeyValuePair<string, object[]>>).Contains(item);
        }

        void ICollection<KeyValuePair<string, object[]>>.CopyTo(KeyValuePair<string, object[]>[] array, int arrayIndex)
        {
            (InternalStore as ICollection<KeyValuePair<string, object[]>>).CopyTo(array, arrayIndex);
        }

        int ICollection<KeyValuePair<string, object[]>>.Count
        {
            get { return InternalStore.Count; }
        }

        bool ICollection<KeyValuePair<string, object[]>>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<KeyValuePair<string, object[]>>.Remove(KeyValuePair<string, object[]> item)
        {
            return (InternalStore as ICollection<KeyValuePair<string, object[]>>).Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,object[]>> Members

        IEnumerator<KeyValuePair<string, object[]>> IEnumerable<KeyValuePair<string, object[]>>.GetEnumerator()
        {
            return InternalStore.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return InternalStore.GetEnumerator();
        }

        #endregion
        public void Assign(FieldValueStore fieldValueStore)
        {
            // Clears before copying, so fields absent from the source are dropped, and passing
            // this store itself leaves it empty. TemplateProperties is not copied.
            this.Clear();
            foreach (String key in fieldValueStore.FieldNames)
            {
                // Each value array is copied by CloneValue, so later changes to the source's
                // arrays do not reach this store.
                this[key] = CloneValue(fieldValueStore[key]);
            }
        }

        /// <summary>
        /// Reads this object from XML
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        /// <param name="provider"></param>
        public void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            // Returns without moving the reader unless it stands on a Fields element; otherwise
            // every earlier value is cleared before reading.
            if (reader.Name != "Fields") { return; }
            this.Clear();

            this.templateProperties.Name = reader.GetAttribute("Template");
            string idStr = reader.GetAttribute("TemplateId");
            int id = -1;
            // TemplateId is optional; when missing or not a number the template keeps its current
            // Id.
            if (int.TryParse(idStr, out id))
            {
                this.templateProperties.Id = id;
            }

            // Only happens if the element is empty (like this
            // <Fields Template="Generic" Count="0" />
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            // ReadToDescendant and ReadToNextSibling visit each Field child in turn; after the
            // last one, the reader is left on the Fields end tag, which the check at the end
            // consumes.
            if (reader.ReadToDescendant("Field"))
            {
                do
                {
                    string name = reader.GetAttribute("Name");
                    // A field the template does not name is read as String type.
                    FieldProperties field = this.templateProperties.GetFieldByName(name);
                    FieldType fieldType = field != null ? field.Type : FieldType.String;
                    List<Object> values = new List<object>();
                    // Same pattern for the Value children of one Field; a Field with no Value
                    // elements stores an empty array, which WriteXml later skips.
                    if (reader.ReadToDescendant("Value"))
                    {
                        do
                        {
                            string numBytesString = reader.GetAttribute("Bytes");
                            if (!string.IsNullOrEmpty(numBytesString))
                            {
                                // int.Parse throws FormatException when Bytes is not a number; the
                                // count caps how many decoded bytes are kept.
                                int numBytes = int.Parse(numBytesString);
                                if (numBytes < 0)
                                    throw new XmlException("The Bytes attribute of a field value must not be negative.");
                                byte[] buffer = ReadBase64Content(reader, numBytes);
                                values.Add(buffer);
                            }
                            else
                            {
                                // The hook reads through a subtree reader, so the reader ends on
                                // the Value end tag however much of the element the hook reads.
                                using (XmlReader valueReader = reader.ReadSubtree())
                                {
                                    valueReader.Read();
                                    values.Add(ReadFieldDataReadFromXml(valueReader, name, fieldType, false));
                                }
                            }
                        }
                        while (reader.ReadToNextSibling("Value"));
                    }

                    // A later Field with the same name replaces the earlier one's values.
                    this[name] = values.ToArray();
                }
                while (reader.ReadToNextSibling("Field"));
            }

            // Consumes the Fields end tag, leaving the reader on the node after the element, as
            // the empty-element branch does.
            if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Writes metadata field values to XML
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="provider"></param>
        public void WriteXml(XmlWriter writer, IServiceProvider provider)
        {
            // Writes one Field per name whose value array is non-empty; Count is FieldCount, which
            // also counts the null or empty entries skipped below.
            writer.WriteStartElement("Fields");
            writer.WriteAttributeString("Template", this.templateProperties.Name);
            writer.WriteAttributeString("Count", this.FieldCount.ToString());

            foreach (KeyValuePair<string, Object[]> kv in this)
            {
                if (kv.Value == null || kv.Value.Length == 0) { continue; }

                writer.WriteStartElement("Field");
                writer.WriteAttributeString("Name", kv.Key);
                foreach (Object value in kv.Value)
                {
                    // A binary value is written as base64 with its Bytes count, the form ReadXml
                    // reads back; any other value as its ToString text.
                    byte[] bytes = value as byte[];
                    if (bytes != null)
                    {
                        writer.WriteStartElement("Value");
                        writer.WriteAttributeString("Bytes", bytes.Length.ToString());
                        writer.WriteBase64(bytes, 0, bytes.Length);
                        writer.WriteEndElement();
                    }
                    else
                        writer.WriteElementString("Value", value.ToString());
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the text of one Value element; the reader stands on that element. Derived stores
        /// decode or convert the value by its field type.
        /// </summary>
        protected virtual object ReadFieldDataReadFromXml(XmlReader reader, string invariantFieldName, FieldType fieldType, bool dataIsInvariant)
        {
            // The base store returns the element's text unchanged, ignoring the field type and the
            // invariant flag.
            return reader.ReadString();
        }

        /// <summary>
        /// Turns number, date and time text of the current culture into invariant text. Text that
        /// does not parse, and other field types, are returned unchanged.
        /// </summary>
        protected static string ConvertLocalFieldDataToInvariant(string data, FieldType type)
        {
            // Null or empty input is returned as is.
            if (string.IsNullOrEmpty(data))
                return data;
            CultureInfo local = CultureInfo.CurrentCulture;
            CultureInfo invariant = CultureInfo.InvariantCulture;
            long integer;
            decimal number;
            DateTime date;
            switch (type)
            {
                case FieldType.Integer:
                case FieldType.Short:
                case FieldType.LongInteger:
                    // All three integer types parse as long, allowing group separators: under
                    // en-US "1,234" becomes "1234". Text beyond the long range fails to parse and
                    // comes back unchanged.
                    if (long.TryParse(data, NumberStyles.Integer | NumberStyles.AllowThousands, local, out integer))
                        return integer.ToString(invariant);
                    break;
                case FieldType.Double:
                case FieldType.Money:
                    // Double and Money parse as decimal with group separators, a decimal point and
                    // a currency symbol, but no exponent: under de-DE "1.234,5" becomes "1234.5",
                    // while "1E5" stays as given.
                    if (decimal.TryParse(data, NumberStyles.Number | NumberStyles.AllowCurrencySymbol, local, out number))
                        return number.ToString(invariant);
                    break;
                case FieldType.Date:
                    if (DateTime.TryParse(data, local, DateTimeStyles.None, out date))
                        return Utils.DateTimeUtility.DateToAscii(date);
                    break;
                case FieldType.Time:
                    // NoCurrentDateDefault makes text holding only a time take the minimum date
                    // rather than today's.
                    if (DateTime.TryParse(data, local, DateTimeStyles.NoCurrentDateDefault, out date))
                        return Utils.DateTimeUtility.TimeToAscii(date);
                    break;
                case FieldType.DateTime:
                    if (DateTime.TryParse(data, local, DateTimeStyles.None, out date))
                        return Utils.DateTimeUtility.DateTimeToAscii(date);
                    break;
            }
            return data;
        }

        /// <summary>
        /// Decodes the base64 content of the current Value element, keeping at most maxBytes bytes.
        /// </summary>
        private static byte[] ReadBase64Content(XmlReader reader, int maxBytes)
        {
            // Read through a subtree reader, so the reader ends on the Value end tag as after a
            // text value, however much of the content is read.
            using (XmlReader valueReader = reader.ReadSubtree())
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // Positions the subtree reader on the Value element, where
                // ReadElementContentAsBase64 must start.
                valueReader.Read();
                byte[] chunk = new byte[4096];
                int remaining = maxBytes;
                int read;
                // Reads in chunks of up to 4096 bytes, never asking for more than remain. With
                // maxBytes 10 and 16 decoded bytes, one call fills 10 and the loop stops; with
                // only 4 decoded bytes the result is 4 bytes long; with maxBytes 0 the result is
                // empty.
                while (remaining > 0 &&
                    (read = valueReader.ReadElementContentAsBase64(chunk, 0, Math.Min(chunk.Length, remaining))) > 0)
                {
                    stream.Write(chunk, 0, read);
                    remaining -= read;
                }
                // Content past maxBytes is read and dropped, which also ends the element.
                while (valueReader.ReadElementContentAsBase64(chunk, 0, chunk.Length) > 0) { }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Copies each value: strings by string.Copy, ICloneable values by Clone, so a byte[]
        /// becomes a new array with the same bytes, and anything else shared by reference. A null
        /// array stays null.
        /// </summary>
        private Object[] CloneValue(Object[] objArray)
        { 
            if (objArray != null)
                return objArray.Select(o=> 
                    {
                        if (o is string)
                            return string.Copy((string)o);
                        if (o is ICloneable)
                            return ((ICloneable)o).Clone();
                        return o;
                    }).ToArray();
            return objArray;
        }
    }
}
