/*
 * Adapts one repository connection to IRepositoryInfoProvider. It lists volumes, templates,
 * fields, link types, tags and public stamps. It also reconciles property objects the caller
 * already holds (volumes, templates, fields and entries) with the repository, looking them up by
 * id first and then by name or path. Repository calls go through the Lfso90Connection in
 * internalConnection, so an instance needs the one-argument constructor, and Dispose releases that
 * connection. The volume, tag and template builders and PopulateTemplateProperties report progress
 * through the Started, Update and Ended events. Lookup failures are caught and turned into
 * UpdateResult values, with selected not-found error codes mapped to DoesNotExist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LFSO110Lib;
using LFSOFolderBrowser;
using Obnevio.BatchProcessor.ComponentModel.Design;
using Obnevio.Project;

// ReSharper disable RedundantNameQualifier
namespace Obnevio.BatchProcessor.ComponentModel.LFSO90
{
    /// <summary>
    /// The provider raises its own progress events, so a caller subscribes to this object to follow
    /// the list builds and template loading.
    /// </summary>
    internal class DocumentClassInfoProvider : IRepositoryInfoProvider, IDisposable, IConnectionProgress
    {
        /// <summary>
        /// These codes are compared with LFSOException.ErrorCode in the Update methods. A match
        /// turns a failed lookup into a normal result flagged DoesNotExist instead of a failure
        /// result.
        /// </summary>
        private const int EntryNotFoundErrorCode = 9001;
        private const int VolumeNotFoundErrorCode = 9006;
        private const int TemplateNotFoundErrorCode = 9015;
        private const int FieldNotFoundErrorCode = 9016;

        /// <summary>
        /// Only the one-argument constructor sets this field, and Dispose sets it back to null.
        /// Every repository member reads it without a null check.
        /// </summary>
        private Lfso90Connection internalConnection;
        /// <summary>
        /// Backing field for FieldFactory, which creates a default instance the first time it is
        /// read while this is null.
        /// </summary>
        private IFieldFactory fieldFactory;

        #region IRepositoryInfoProvider

        public DocumentClassInfoProvider(Lfso90Connection internalConnection)
        {
            this.internalConnection = internalConnection;
        }

        /// <summary>
        /// Leaves internalConnection unset, so only members that never touch the repository, such
        /// as FieldFactory, can be used on such an instance.
        /// </summary>
        public DocumentClassInfoProvider()
        {
        }

        #region Volumes

        public IEnumerable<VolumeProperties> Volumes
        {
            // Builds a new list from the repository on every read and raises the progress events
            // each time; nothing is cached.
            get { return BuildVolumeList(); }
        }

        /// <summary>
        /// Reconciles the caller's volume in place. A known id is looked up first and a differing
        /// name is copied back; otherwise, or if that lookup throws, the name is looked up and a
        /// differing id is copied back. For example, Id 7 with a stale name returns the repository
        /// name with NameChanged. Id -1 with a name whose repository id is 3 returns Id 3 with
        /// IdChanged. Matching values give NoChange.
        /// </summary>
        public UpdateResult<VolumeProperties> UpdateVolume(VolumeProperties volume)
        {
            ILFDatabase lFDatabase = internalConnection.Repository;
            Exception storedException = null;
            UpdateResults updateResult = UpdateResults.NoChange;
            UpdateProperties retriveProperties = UpdateProperties.None;
            int errorCode;
            // -1 marks an id that is not known yet; only in that case is the id lookup skipped.
            if (volume.Id != -1)
            {
                // First we try to see if any instantiated objects have this ID.
                try
                {
                    ILFVolume lfVol = lFDatabase.GetVolumeByID(volume.Id);
                    // Both branches return, so once the id lookup succeeds the name lookup never
                    // runs.
                    if (lfVol.Name != volume.Name)
                    {
                        volume.Name = lfVol.Name;
                        updateResult |= UpdateResults.NameChanged;
                    }
                    else
                    {
                        return new UpdateResult<VolumeProperties>(volume, updateResult, retriveProperties);
                    }
                    return new UpdateResult<VolumeProperties>(volume, updateResult, retriveProperties);
                }
                catch (Exception e)
                {
                    // Any exception is kept, so if the name lookup also fails, the error from the
                    // id lookup is the one that decides the result.
                    storedException = e;
                }
            }

            // ID did not match or the ID was -1.

            try
            {
                // Only a COMException from this lookup is caught, and it is stored only when the
                // id step left no error; other exception types propagate.
                ILFVolume lfVol = lFDatabase.GetVolumeByName(volume.Name);
                if (lfVol.ID != volume.Id)
                {
                    volume.Id = lfVol.ID;
                    updateResult |= UpdateResults.IdChanged;
                }
                else
                {
                    return new UpdateResult<VolumeProperties>(volume, updateResult, retriveProperties);
                }
                return new UpdateResult<VolumeProperties>(volume, updateResult, retriveProperties);
            }
            catch(COMException e) { storedException = storedException ?? e; }

            // The result depends on the by-id error, or on the by-name error when the id was -1.
            if (storedException is COMException lfe && LFSOException.IsLFSOException(lfe))
            {
                errorCode = new LFSOException(lfe).ErrorCode;
                // Only the volume-not-found code becomes a DoesNotExist result carrying the
                // caller's unchanged object. Every other stored error falls through to the failure
                // result below.
                if (errorCode == VolumeNotFoundErrorCode)
                {
                    updateResult |= UpdateResults.DoesNotExist;
                    return new UpdateResult<VolumeProperties>(volume, updateResult, retriveProperties);
                }
            }
            // storedException is non-null here, because every lookup that succeeded has already
            // returned.
            return new UpdateResult<VolumeProperties>(volume, storedException);

        }

        #endregion

        #region Templates

        public IEnumerable<TemplateProperties> Templates
        {
            get { return BuildTemplateList(); }
        }

        /// <summary>
        /// Uses the same id-then-name reconciliation as UpdateVolume, applied to templates, with
        /// the template-not-found code mapped to DoesNotExist.
        /// </summary>
        public UpdateResult<TemplateProperties> UpdateTemplate(TemplateProperties template)
        {
            ILFDatabase lFDatabase = internalConnection.Repository;
            Exception storedException = null;
            UpdateResults updateResult = UpdateResults.NoChange;
            UpdateProperties retriveProperties = UpdateProperties.None;
            int errorCode;
            if (template.Id != -1)
            {
                // First we try to see if any instantiated objects have this ID.
                try
                {
                    ILFTemplate lfDoc = lFDatabase.GetTemplateByID(template.Id);
                    if (lfDoc.Name != template.Name)
                    {
                        template.Name = lfDoc.Name;
                        updateResult |= UpdateResults.NameChanged;
                    }
                    else
                    {
                        return new UpdateResult<TemplateProperties>(template, updateResult, retriveProperties);
                    }
                    return new UpdateResult<TemplateProperties>(template, updateResult, retriveProperties);
                }
                catch (Exception e)
                {
                    storedException = e;
                }
            }

            // ID did not match or the ID was -1.

            try
            {
                ILFTemplate lfDoc = lFDatabase.GetTemplateByName(template.Name);
                if (lfDoc.ID != template.Id)
                {
                    template.Id = lfDoc.ID;
                    updateResult |= UpdateResults.IdChanged;
                }
                else
                {
                    return new UpdateResult<TemplateProperties>(template, updateResult, retriveProperties);
                }
                return new UpdateResult<TemplateProperties>(template, updateResult, retriveProperties);
            }
            catch(COMException e) { storedException = storedException ?? e; }

            // As in UpdateVolume, when both lookups failed, the error from the id lookup takes
            // precedence over the one from the name lookup.
            if (storedException is COMException lfe && LFSOException.IsLFSOException(lfe))
            {
                errorCode = new LFSOException(lfe).ErrorCode;
                if (errorCode == TemplateNotFoundErrorCode)
                {
                    updateResult |= UpdateResults.DoesNotExist;
                    return new UpdateResult<TemplateProperties>(template, updateResult, retriveProperties);
                }
            }
            return new UpdateResult<TemplateProperties>(template, storedException);
        }

        /// <summary>
        /// Loads the template through GetObject, which tries the id, then the name, with retries.
        /// It returns a new TemplateProperties with fields, required-field names and table groups,
        /// and leaves templateInfo untouched. It returns null when GetObject gives up; a not-found
        /// error from the name lookup propagates.
        /// </summary>
        public TemplateProperties RetrieveFullTemplate(TemplateProperties templateInfo, bool getEditableFields, bool getCreatableFields)
        {
            // Handle the Empty Template properly
            if (templateInfo.IsEmptyTemplate)
            {
                // The empty template has no repository counterpart, so it is returned as-is
                // without any lookup.
                return templateInfo;
            }

            ILFTemplate template =
                GetObject<ILFTemplate>(
                    GetTemplate, templateInfo, CrErrorEnum.LFCR_E_PSET_NOT_FOUND);
            
            if (template != null)
            {
                var info = new TemplateProperties();
                // Raises Started, Update and Ended while filling Fields and TemplateRequiredFields
                // on the new object.
                PopulateTemplateProperties(template, info, getEditableFields, getCreatableFields);
                info.Name = template.Name;
                info.Id = template.ID;
                info.Repository = internalConnection.Repository.Name;
                info.User = internalConnection.UserName;
                // BuildTemplateList does not set this flag, so only objects produced here carry
                // it.
                info.IsInitialized = true;
                return info;
            }
            return null;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Registers a GenericDataStore under the key on first use, so later calls find it
        /// registered instead of creating another one.
        /// </summary>
        private Obnevio.ComponentModel.IDataStore GetDataStore()
        {
            if (!BaseProject.HasDataStore("Lfso80"))
            {
                BaseProject.SetDataStore(new Obnevio.ComponentModel.GenericDataStore("Lfso80"));
            }
            return BaseProject.GetDataStore("Lfso80");
        }

        public IFieldFactory FieldFactory
        {
            get { 
                // Assigning null makes the next read create a new default Lfso90FieldFactory.
                if (fieldFactory == null)
                {
                    fieldFactory = new Lfso90FieldFactory();
                }
                return fieldFactory;
            }
            set{
                fieldFactory = value;
            }
        }

        public IEnumerable<FieldProperties> Fields
        {
            get { return BuildFieldList(); }
        }

        /// <summary>
        /// Lists every template field in the repository using the light population, which skips
        /// rights, token migration and list values. Any error is shown to the user and rethrown, so
        /// callers get either the full list or an exception.
        /// </summary>
        private IEnumerable<FieldProperties> BuildFieldList()
        {
            List<FieldProperties> result = new List<FieldProperties>();
            try
            {
                ILFCollection fields = internalConnection.Repository.GetAllTemplateFields();
                // Repository collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= fields.Count; i++)
                {
                    ILFTemplateField field = (ILFTemplateField) fields[i];
                    FieldProperties fp = PopulateFieldPropertiesLite(field);
                    result.Add(fp);
                }
            }
            catch (Exception ex)
            {
                BaseProject.ShowErrorMessage(ex);
                throw;
            }
            return result;
        }

        #endregion

        #region LinkTypes

        public IEnumerable<LinkProperties> LinkTypes
        {
            get
            {
                return BuildLinkTypeList();
            }
        }

        /// <summary>
        /// Builds one LinkProperties per link type from its id and source and target names, tagged
        /// with the connection's user and database name. It raises no progress events. Errors are
        /// shown to the user and rethrown.
        /// </summary>
        private IEnumerable<LinkProperties> BuildLinkTypeList()
        {
            List<LinkProperties> result = new List<LinkProperties>();
            try
            {
                ILFCollection fields = internalConnection.Repository.GetAllLinkTypes();
                for (int i = 1; i <= fields.Count; i++)
                {
                    ILFLinkType field = (ILFLinkType)fields[i];
                    var fp = new LinkProperties(field.ID, field.SourceName, field.TargetName);
                    fp.User = internalConnection.UserName;
                    fp.Repository = internalConnection.DatabaseName;
                    result.Add(fp);
                }
            }
            catch (Exception ex)
            {
                BaseProject.ShowErrorMessage(ex);
                throw;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// A successful lookup always overwrites the caller's field with repository values and
        /// reports PropertyChanged, NameChanged and IdChanged together, whether or not anything
        /// differed. This differs from UpdateVolume, which compares values first.
        /// </summary>
        public UpdateResult<FieldProperties> UpdateField(FieldProperties field)
        {
            ILFDatabase lFDatabase = internalConnection.Repository;
            Exception storedException = null;
            UpdateResults updateResult = UpdateResults.NoChange;
            UpdateProperties retriveProperties = UpdateProperties.None;
            // A scratch progress counter passed as both counters to PopulateFieldProperties, which
            // may raise it for list fields. Its value is not used here.
            int both = 0;
            int errorCode;
            if (field.Id != -1)
            {
                try
                {
                    ILFTemplateField lfTemplate = lFDatabase.GetTemplateFieldByID(field.Id);
                    field.Name = lfTemplate.Name;
                    Obnevio.ComponentModel.FieldType fieldType = Field_TypeToFieldType(lfTemplate.Type);
                    // Fills the caller's object in place, including rights, default value and list
                    // values, rather than creating a new object through FieldFactory.
                    PopulateFieldProperties(lfTemplate, ref both, ref both, fieldType, field);
                    updateResult |= UpdateResults.PropertyChanged;
                    updateResult |= UpdateResults.NameChanged;
                    updateResult |= UpdateResults.IdChanged;
                    return new UpdateResult<FieldProperties>(field, updateResult, retriveProperties);
                }
                catch (Exception e)
                {
                    storedException = e;
                }
            }
            // ID did not match or the ID was -1.

            try
            {
                // Reached when Id is -1 or the id lookup threw. A COMException here is discarded,
                // leaving the id error, if any, to decide the result.
                ILFTemplateField lfTemplate = lFDatabase.GetTemplateFieldByName(field.Name);
                Obnevio.ComponentModel.FieldType fieldType = Field_TypeToFieldType(lfTemplate.Type);
                PopulateFieldProperties(lfTemplate, ref both, ref both, fieldType, field);
                updateResult |= UpdateResults.PropertyChanged;
                updateResult |= UpdateResults.NameChanged;
                updateResult |= UpdateResults.IdChanged;
                return new UpdateResult<FieldProperties>(field, updateResult, retriveProperties);
            }
            catch(COMException) { /* not found */ }
            
            if (storedException is COMException lfe && LFSOException.IsLFSOException(lfe))
            {
                errorCode = new LFSOException(lfe).ErrorCode;
                // Only the field-not-found code becomes a DoesNotExist result; any other stored
                // error comes back as a failure result.
                if (errorCode == FieldNotFoundErrorCode)
                {
                    updateResult |= UpdateResults.DoesNotExist;
                    return new UpdateResult<FieldProperties>(field, updateResult, retriveProperties);
                }
            }
            return new UpdateResult<FieldProperties>(field, storedException);

        }

        #region Tags

        public IEnumerable<TagProperties> Tags
        {
            get { return BuildTagList(); }
        }

        public UpdateResult<TagProperties> UpdateTag(TagProperties tag)
        {
            // Always throws, so callers cannot reconcile tags through this provider.
            throw ER.NewNotImplementedException();
        }
        #endregion

        #region BrowseFolder

        public string BrowseForFolder(IWin32Window parent)
        {
            // Opens the browser with an empty initial path.
            return BrowseForFolder(parent, "");
        }

        /// <summary>
        /// Shows the folder browser control bound to this connection's database, in the current UI
        /// culture, and returns the chosen path. For servers whose name starts with "r-", that path
        /// is trimmed to the part from the first backslash.
        /// </summary>
        public string BrowseForFolder(IWin32Window parent, string initialPath)
        {
            LFSOFolderBrowser.LFFolderBrowserCtrl folderBrowser = new LFSOFolderBrowser.LFFolderBrowserCtrl();
            folderBrowser.DatabaseObject = internalConnection.Repository;
            folderBrowser.Language = CultureInfo.CurrentUICulture.Name;
            // parent becomes the control's Parent only when it is a Control; any other
            // IWin32Window leaves Parent null.
            folderBrowser.Parent = parent as System.Windows.Forms.Control;
            folderBrowser.InitialPath = initialPath;

            string server = internalConnection.Repository.Server.Name;
            var repo = internalConnection.Repository.Name;

            string result = folderBrowser.DisplayFolderBrowser();

            // Applies only to "r-" servers with a non-empty result that does not start with a
            // backslash. Everything before the first backslash is removed, so "Repo\Inbox\Scans"
            // becomes "\Inbox\Scans". A result with no backslash at all, such as "Repo", becomes
            // "\".
            if (!string.IsNullOrEmpty(result) && server.StartsWith("r-") && !result.StartsWith(@"\"))
            {
                int pathStart = result.IndexOf('\\');
                if(pathStart > 0)
                {
                    result = result.Remove(0, pathStart);
                }
                else
                {
                    result = @"\";
                }
            }

            return result;
        }

        #endregion

        #region RepositoryName

        public string RepositoryName
        {
            // Taken from the connection's DatabaseName, the value stamped as Repository on tags,
            // link types and stamps. Field and template objects use Repository.Name instead.
            get { return internalConnection.DatabaseName; }
        }

        #endregion

        #region UpdateEntry

        /// <summary>
        /// Finds the entry by id or by path, with shortcuts resolved, and copies its id, name,
        /// parent path and entry type into entry. Each change is recorded in the result and
        /// properties flags. The flags argument then chooses whether the volume, template, field
        /// values and tags are also loaded.
        /// </summary>
        public UpdateResult<EntryProperties> UpdateEntry(EntryProperties entry, UpdateEntryFlags flags)
        {
            Exception storedException;
            UpdateResults result = UpdateResults.NoChange;
            UpdateProperties properties = UpdateProperties.None;
            ILFEntry lfEntry = GetEntry(entry, out storedException);

            int errorCode;
            if (lfEntry != null)
            {
                if (lfEntry.ID != entry.Id)
                {
                    entry.Id = lfEntry.ID;
                    result |= UpdateResults.IdChanged;
                }
                if (lfEntry.Name != entry.Name)
                {
                    entry.Name = lfEntry.Name;
                    result |= UpdateResults.NameChanged;
                }
                string fullPath = lfEntry.FullPath;
                // Keeps FullPath up to and including its last backslash, so the parent folder path
                // is stored. "\Invoices\Scans\a.tif" gives "\Invoices\Scans\", "\a.tif" gives "\",
                // and both the root "\" alone and a path with no backslash give an empty string.
                var lastSlash = fullPath.LastIndexOf('\\');
                if (lastSlash != 0 || lastSlash + 1 < fullPath.Length)
                    fullPath = fullPath.Remove(lastSlash + 1);
                else if (lastSlash == 0 && fullPath.Length == 1)
                    fullPath = string.Empty;
                if (fullPath != entry.Path)
                {
                    entry.Path = fullPath;
                    result |= UpdateResults.PropertyChanged;
                    properties |= UpdateProperties.Path;
                }

                // type
                EntryType type = EntryType.Document;
                // Shortcuts map to Folder, and any type not listed keeps the Document default.
                switch (lfEntry.EntryType)
                {
                    case LFSO110Lib.Entry_Type.FT_DOCUMENT:
                        type = EntryType.Document;
                        break;
                    case LFSO110Lib.Entry_Type.FT_FOLDER:
                        type = EntryType.Folder;
                        break;
                    case LFSO110Lib.Entry_Type.FT_SHORTCUT:
                        type = EntryType.Folder;
                        break;
                }
                if (entry.EntryType != type)
                {
                    entry.EntryType = type;
                    result |= UpdateResults.PropertyChanged;
                    properties |= UpdateProperties.EntryType;
                }

                // Volume
                if ((flags & UpdateEntryFlags.Volume) == UpdateEntryFlags.Volume)
                {
                    // A null result, which occurs when the entry type and the COM object's type
                    // disagree, adds no properties of its own, but Volume is still flagged.
                    var volumeResult = UpdateEntryVolume(entry, lfEntry, type);
                    properties |= volumeResult?.Properties ?? UpdateProperties.None;
                    properties |= UpdateProperties.Volume;
                }

                // Template
                if ((flags & UpdateEntryFlags.Template) == UpdateEntryFlags.Template)
                {
                    // UpdateEntryTemplate returns a failure result instead of throwing, so a
                    // template error does not stop the field and tag steps. Template is flagged
                    // either way.
                    UpdateResult<TemplateProperties> templateResult = UpdateEntryTemplate(entry, lfEntry);
                    properties |= UpdateProperties.Template;
                    properties |= templateResult.Properties;
                }

                //Field Info
                if ((flags & UpdateEntryFlags.Fields) == UpdateEntryFlags.Fields)
                {
                    // Only entries that carry a template have field data; other entries are
                    // skipped without error.
                    if (lfEntry is ILFHasTemplate lfEntryT)
                    {
                        ILFFieldData fieldCollection = lfEntryT.FieldData;

                        // Values are read from this name-keyed map rather than from
                        // fieldCollection directly. A field name missing from the map leaves any
                        // existing value in entry.FieldValues in place.
                        IDictionary<string, List<object>> expandedFieldValues = MVFieldGroupHelper.BuildExpandedFieldNameMap(fieldCollection);

                        for (int j = 1; j <= fieldCollection.FieldCount; j++)
                        {
                            string fieldName = fieldCollection.get_FieldName(j);
                            object fieldValue = expandedFieldValues.ContainsKey(fieldName) ? expandedFieldValues[fieldName] : null;
                            if (fieldValue != null)
                            {
                                List<object> strings = new List<object>();
                                // Every value is stored as a string array. A collection gives one
                                // string per element, with null elements stored as empty strings,
                                // and a single value gives a one-element array. For example, the
                                // collection {"A", null, 5} is stored as ["A", "", "5"].
                                if (fieldValue is System.Collections.ICollection fieldValueCollection)
                                {
                                    foreach (object str in fieldValueCollection)
                                    {
                                        if (str != null)
                                        {
                                            strings.Add(str.ToString());
                                        }
                                        else
                                        {
                                            strings.Add(string.Empty);
                                        }
                                    }

                                }
                                else
                                {
                                    strings.Add(fieldValue.ToString());
                                }

                                entry.FieldValues[fieldName] = strings.ToArray();
                            }
                        }
                    }
                }

                //tag info
                if ((flags & UpdateEntryFlags.Tags) == UpdateEntryFlags.Tags)
                {
                    // This loop only adds or overwrites TagValues entries; it never removes tags
                    // that are already there.
                    ILFTagData tags = lfEntry.TagData;
                    foreach (ILFTag tag in tags)
                    {
                        var item = new TagProperties();
                        item.Name = tag.Name;
                        item.Id = tag.ID;
                        item.TagType = tag.IsSecure ? TagType.Secure : TagType.Normal;
                        item.Repository = internalConnection.DatabaseName;
                        item.User = internalConnection.UserName;
                        // get_Notes takes the concrete LFTag, so the interface is cast with as,
                        // which yields null for any other implementation.
                        entry.TagValues[item] = tags.get_Notes(tag as LFTag);
                    }
                }
            }
            // The error from GetEntry is checked after any updates above. The entry-not-found code
            // gives DoesNotExist together with the flags gathered so far, any other error gives a
            // failure result, and no error returns the accumulated flags.
            if (storedException is COMException lfe && LFSOException.IsLFSOException(lfe))
            {
                errorCode = new LFSOException(lfe).ErrorCode;
                if (errorCode == EntryNotFoundErrorCode)
                {
                    result |= UpdateResults.DoesNotExist;
                    return new UpdateResult<EntryProperties>(entry, result, properties, lfe);
                }
            }
            if (storedException != null)
            {
                return new UpdateResult<EntryProperties>(entry, storedException);
            }
            return new UpdateResult<EntryProperties>(entry, result, properties);
        }

        /// <summary>
        /// Replaces entry.Template with a new object holding only the template id and name. An
        /// entry that has no template gets a failure result instead of an exception.
        /// </summary>
        private static UpdateResult<TemplateProperties> UpdateEntryTemplate(EntryProperties entry, ILFEntry lfEntry)
        {
            if (!(lfEntry is ILFHasTemplate lfHasTemplate))
            {
                return new UpdateResult<TemplateProperties>(null, new ArgumentNullException());
            }
            try
            {
                UpdateResult<TemplateProperties> result = InternalUpdateTemplate(lfHasTemplate.Template);
                entry.Template = result.Item;
                return result;
            }
            catch (Exception e)
            {
                return new UpdateResult<TemplateProperties>(null, e);
            }
        }

        /// <summary>
        /// Documents report their own volume, and every other type reports the folder's default
        /// volume. A type mismatch gives null, which adds no properties.
        /// </summary>
        private static UpdateResult<VolumeProperties> UpdateEntryVolume(EntryProperties entry, ILFEntry lfEntry, EntryType entryType)
        {
            UpdateResult<VolumeProperties> volumeResult = null;
            switch (entryType)
            {
                case EntryType.Document:
                    if (lfEntry is ILFDocument document)
                    {
                        volumeResult = InternalUpdateVolume(document.Volume);
                    }
                    break;
                default: // folder
                    if (lfEntry is ILFFolder folder)
                    {
                        volumeResult = InternalUpdateVolume(folder.DefaultVolume);
                    }
                    break;

            }

            // On success, every branch replaces entry.Volume with the new object, so other
            // references to the previous VolumeProperties keep the old values.
            if (volumeResult != null && volumeResult.Success)
            {
                if (entry.Volume == null)
                {
                    entry.Volume = volumeResult.Item;
                }
                else if (entry.Volume.Id != volumeResult.Item.Id || entry.Volume.Name != volumeResult.Item.Name)
                {
                    entry.Volume = volumeResult.Item;
                }
                else
                {
                    entry.Volume = volumeResult.Item;
                }
            }
            return volumeResult;
        }

        /// <summary>
        /// Builds a new VolumeProperties from the COM volume and always flags both name and id as
        /// changed, because nothing is compared.
        /// </summary>
        private static UpdateResult<VolumeProperties> InternalUpdateVolume(ILFVolume volume)
        {
            VolumeProperties retVal = new VolumeProperties
            {
                Id = volume.ID,
                Name = volume.Name,
            };

            return new UpdateResult<VolumeProperties>(retVal, UpdateResults.NameChanged | UpdateResults.IdChanged, UpdateProperties.None);
        }

        /// <summary>
        /// Like InternalUpdateVolume, it always reports NameChanged and IdChanged. A null template
        /// gives an object with default id and name.
        /// </summary>
        private static UpdateResult<TemplateProperties> InternalUpdateTemplate(ILFTemplate template)
        {
            TemplateProperties retVal = new TemplateProperties();
            if (template != null)
            {
                retVal.Id = template.ID;
                retVal.Name = template.Name;
            }            

            return new UpdateResult<TemplateProperties>(retVal, UpdateResults.NameChanged | UpdateResults.IdChanged, UpdateProperties.None);
        }

        private ILFEntry GetEntry(EntryProperties entry, out Exception error)
        {
            ILFEntry lfEntry = null;

            ILFDatabase lFDatabase = internalConnection.Repository;
            error = null;
            // The path lookup runs only if the id was -1 or the id lookup failed. Its error, if
            // any, replaces the id error; when it finds the entry, no error is reported.
            if (entry.Id != -1)
            {
                try
                {
                    lfEntry = (ILFEntry)lFDatabase.GetEntryByID(entry.Id);
                    // Only one level is resolved: if the referenced entry is itself a shortcut, it
                    // is returned as-is.
                    if (lfEntry.IsShortcut)
                    {
                        lfEntry = ResolveShortcut(lfEntry);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
            }
            // A null or empty Path skips this second lookup, leaving any id error in place.
            if (lfEntry == null && !string.IsNullOrEmpty(entry.Path))
            {
                try
                {
                    lfEntry = (ILFEntry)lFDatabase.GetEntryByPath(entry.Path);
                    error = null;
                    if (lfEntry.IsShortcut)
                    {
                        lfEntry = ResolveShortcut(lfEntry);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
            }
            return lfEntry;
        }

        private static ILFEntry ResolveShortcut(ILFEntry lfEntry)
        {
            // Non-shortcut entries are returned unchanged, so callers may pass any entry.
            if (lfEntry.IsShortcut)
            {
                return (ILFEntry)((ILFShortcut)lfEntry).EntryReferenced;
            }
            return lfEntry;
        }

        #endregion

        #region LockEntry
        public EntryLock LockEntry(EntryProperties entry)
        {
            Exception error;
            ILFEntry absEnt = GetEntry(entry, out error);
            // Wraps the lookup error in a new Exception with the same message. Without an error,
            // the lock is built from the entry GetEntry returned, which is null when Id is -1 and
            // Path is empty.
            if (error != null) throw new Exception(error.Message, error);

            return new Lfso90EntryLock(absEnt, entry);
        }
        #endregion
        public IEnumerable<StampProperties> Stamps
        {
            get { return BuildStampsList(); }
        }

        /// <summary>
        /// Loads one public stamp by name, including its image bytes. On any error the message is
        /// shown and null is returned.
        /// </summary>
        public StampProperties RetrieveFullStamp(string stampName)
        {
            try
            {
                var commonStamp = internalConnection.Repository.GetPublicStampByName(stampName);
                return InternalRetrieveFullStamp(commonStamp);
            }
            catch (Exception ex)
            {
                BaseProject.ShowErrorMessage(ex);
            }
            return null;
        }

        /// <summary>
        /// On any error the message is shown and an empty StampProperties is returned, whereas the
        /// by-name overload returns null.
        /// </summary>
        public StampProperties RetrieveFullStamp(int stampId)
        {
            try
            {
                LFCommonStamp commonStamp = internalConnection.Repository.GetPublicStampByID(stampId);

                return InternalRetrieveFullStamp(commonStamp);
            }
            catch (Exception ex)
            {
                BaseProject.ShowErrorMessage(ex);
            }
            return new StampProperties();
        }

        /// <summary>
        /// ImageBytes is the stamp's Data cast to a byte array. The cast throws if Data holds
        /// anything else, and both calling overloads catch and show that error.
        /// </summary>
        private StampProperties InternalRetrieveFullStamp(ILFCommonStamp commonStamp)
        {
            return new StampProperties
            {
                Id = commonStamp.ID,
                Name = commonStamp.Name,
                Repository = internalConnection.DatabaseName,
                User = internalConnection.UserName,
                ImageBytes = (byte[])commonStamp.Data,
            };
        }

        /// <summary>
        /// Keeps only stamps whose Data1 equals string.Empty and omits image bytes, which
        /// RetrieveFullStamp loads for a single stamp. On error the message is shown and an empty
        /// list is returned instead of an exception.
        /// </summary>
        private IEnumerable<StampProperties> BuildStampsList()
        {
            try
            {
                ILFCollection stamps = internalConnection.Repository.GetAllPublicStamps();
                List<StampProperties> returnValue = new List<StampProperties>();
                for (int i = 1; i <= stamps.Count; i++)
                {
                    LFCommonStamp stamp = (LFCommonStamp)stamps[i];
                    if (stamp.Data1 == string.Empty)
                    {
                        StampProperties properties = new StampProperties();
                        properties.Id = stamp.ID;
                        properties.Name = stamp.Name;
                        properties.Repository = internalConnection.DatabaseName;
                        properties.User = internalConnection.UserName;
                        returnValue.Add(properties);
                    }
                }
                return returnValue;
            }
            catch (Exception exception)
            {
                BaseProject.ShowErrorMessage(exception);
                return new List<StampProperties>();
            }
        }
        #endregion

        #region IConnectionProgress
        public event ProgressUpdateHandler Started;

        public event ProgressUpdateHandler Update;

        public event EventHandler Ended;
        protected virtual void OnStarted(int total, string message)
        {
            // Started always reports 0 as the current progress, together with the given total and
            // message.
            Started?.Invoke(0, total, message);
        }
        protected virtual void OnUpdate(int progress, int total, string message)
        {
            Update?.Invoke(progress, total, message);
        }

        protected virtual void OnEnded()
        {
            // Ended passes this provider as the sender.
            Ended?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Disposes the connection only once and then clears the field, so repeated calls do
            // nothing. Any later repository member then fails on the null connection.
            if (internalConnection != null)
            {
                internalConnection.Dispose();
                internalConnection = null;
            }
        }

        #endregion

        #region Private

        #region Tag Methods

        /// <summary>
        /// Lists the tags returned by the connection's GetAuthorizedTags, with security type and
        /// description. Unlike the volume and template builders it raises no Started event. Errors
        /// are shown, with the extra true argument, and rethrown.
        /// </summary>
        private IEnumerable<TagProperties> BuildTagList()
        {
            try
            {
                ILFCollection lfTagCollection = (ILFCollection)internalConnection.GetAuthorizedTags();
                List<TagProperties> result = new List<TagProperties>(lfTagCollection.Count);
                // Progress is offset by 100. With 5 tags the updates report 100/105, then 101/105
                // for the first tag, up to 105/105 after the last one.
                OnUpdate(100, lfTagCollection.Count + 100, Obnevio.BatchProcessor.Properties.Resources.TagStatusMessage);
                var user = internalConnection.UserName;
                var repo = internalConnection.DatabaseName;
                for (int i = 1; i <= lfTagCollection.Count; i++)
                {
                    ILFTag lfTag = (ILFTag)lfTagCollection[i];

                    TagProperties tp = new TagProperties();
                    tp.Id = lfTag.ID;
                    tp.Name = lfTag.Name;
                    tp.TagType = lfTag.IsSecure ? TagType.Secure : TagType.Normal;
                    tp.Description = lfTag.Description;
                    tp.Repository = repo;
                    tp.User = user;
                    result.Add(tp);
                    OnUpdate(100 + result.Count, lfTagCollection.Count + 100, Obnevio.BatchProcessor.Properties.Resources.TagStatusMessage);
                }
                OnEnded();
                return result;
            }
            catch (Exception ex)
            {
                BaseProject.ShowErrorMessage(ex, true);
                throw;
            }
        }


        #endregion

        #region Volume Methods

        /// <summary>
        /// Lists writable volumes on which the user holds owner-modify, write and delete rights.
        /// Errors are shown and rethrown.
        /// </summary>
        private IEnumerable<VolumeProperties> BuildVolumeList()
        {
            try
            {
                // Started announces a total of 100, which the first Update widens to 100 plus the
                // writable-volume count.
                OnStarted(100, Obnevio.BatchProcessor.Properties.Resources.VolumeStatusMessage);

                ILFDatabase lFDatabase = internalConnection.Repository;
                ILFCollection lfVolumeCollection = lFDatabase.GetWritableVolumes();
                OnUpdate(100, lfVolumeCollection.Count + 100, Obnevio.BatchProcessor.Properties.Resources.VolumeStatusMessage);
                List<VolumeProperties> result = new List<VolumeProperties>(lfVolumeCollection.Count);

                for (int i = 1; i <= lfVolumeCollection.Count; i++)
                {
                    ILFVolume lfVolume = (ILFVolume)lfVolumeCollection[i];
                    ILFEffectiveRights lfVolumeRights = lfVolume.EffectiveRights;
                    if (
                        lfVolumeRights.get_HasRight(LFSO110Lib.Access_Right.OWNER_MODIFY_RIGHT) &&
                        lfVolumeRights.get_HasRight(LFSO110Lib.Access_Right.WRITE_ACCESS_RIGHT) &&
                        lfVolumeRights.get_HasRight(LFSO110Lib.Access_Right.DELETE_ACCESS_RIGHT)
                        )
                    {
                        VolumeProperties volume = new VolumeProperties();
                        volume.Id = lfVolume.ID;
                        volume.Name = lfVolume.Name;
                        result.Add(volume);
                    }
                    // Progress counts kept volumes, not visited ones. With 4 writable volumes of
                    // which 3 are kept, the last update reports 103/104.
                    OnUpdate(100 + result.Count, lfVolumeCollection.Count + 100, Obnevio.BatchProcessor.Properties.Resources.VolumeStatusMessage);
                }
                OnEnded();
                return result;
            }
            catch (Exception ex)
            {
                BaseProject.ShowErrorMessage(ex);
                throw;
            }

        }

        #endregion

        #region Template Methods

        /// <summary>
        /// Lists every template with its id, name and the names of its required fields. Full field
        /// details are left to RetrieveFullTemplate. Progress follows the same 100-offset scheme as
        /// the volume list, one step per template.
        /// </summary>
        private IEnumerable<TemplateProperties> BuildTemplateList()
        {
            try
            {
                OnStarted(100, Obnevio.BatchProcessor.Properties.Resources.TemplateStatusMessage);

                ILFDatabase lFDatabase = internalConnection.Repository;
                ILFCollection lfTemplateCollection = lFDatabase.GetAllTemplates();
                List<TemplateProperties> result = new List<TemplateProperties>(lfTemplateCollection.Count);
                OnUpdate(100, lfTemplateCollection.Count + 100, Obnevio.BatchProcessor.Properties.Resources.TemplateStatusMessage);
                for (int i = 1; i <= lfTemplateCollection.Count; i++)
                {
                    ILFTemplate lfTemplate = (ILFTemplate)lfTemplateCollection[i];
                    // The template info object
                    TemplateProperties templateProps = new TemplateProperties();
                    templateProps.Id = lfTemplate.ID;
                    templateProps.Name = lfTemplate.Name;
                    result.Add(templateProps);

                    for (int j = 1; j <= lfTemplate.Count; j++)
                    {
                        ILFTemplateField lfField = (ILFTemplateField)lfTemplate.get_Item(j);

                        bool required = lfTemplate.GetFieldRequiredForTemplate(j);
                        if (required)
                        {
                            // Names are stored lowercased with the invariant culture, so any
                            // comparison against this set needs the same casing.
                            templateProps.TemplateRequiredFields.Add(lfField.Name.ToLowerInvariant());
                        }
                    }
                    OnUpdate(100 + result.Count, lfTemplateCollection.Count + 100, Obnevio.BatchProcessor.Properties.Resources.TemplateStatusMessage);
                }
                OnEnded();
                return result;
            }
            catch (Exception ex)
            {
                BaseProject.ShowErrorMessage(ex);
                throw;
            }
        }

        /// <summary>
        /// Replaces templateProps.Fields with one FieldProperties per template field, in template
        /// order, with Rank set to the 1-based position. It rebuilds TemplateRequiredFields from
        /// the template's required flags, then adds table-group ids and names.
        /// </summary>
        private void PopulateTemplateProperties(
            ILFTemplate lfTemplate, TemplateProperties templateProps, bool getEditableFields,
            bool getCreatableFields)
        {
            int total = lfTemplate.Count;
            // current and total are shared by reference with PopulateFieldProperties, which raises
            // total by each list field's value count. A template of 3 fields where one list field
            // has 4 values ends with a total of 7.
            int current = 0;

            OnStarted(lfTemplate.Count, Obnevio.BatchProcessor.Properties.Resources.RetrievingFieldsStatusMessage);

            // Cleared first, so the required-field names from a previous load do not carry over.
            templateProps.TemplateRequiredFields.Clear();

            List<FieldProperties> fields = new List<FieldProperties>();
            for (int j = 1; j <= lfTemplate.Count; j++)
            {
                ILFTemplateField lfField = (ILFTemplateField)lfTemplate.get_Item(j);
                FieldProperties field;
                field = PopulateFieldProperties(lfField, ref current, ref total);

                bool required = lfTemplate.GetFieldRequiredForTemplate(j);
                if (required)
                {
                    templateProps.TemplateRequiredFields.Add(field.InvariantName);
                }
                field.Rank = j;
                fields.Add(field);
                OnUpdate(current++, total, Obnevio.BatchProcessor.Properties.Resources.RetrievingFieldsStatusMessage);
            }
            templateProps.Fields = fields;
            templateProps.TemplateHadNoFields = fields == null || fields.Count == 0;

            // Runs after Fields is assigned, because it walks templateProps.Fields and looks up
            // each field's group by name on a freshly fetched template.
            ApplyTableGroupsToFields(templateProps.Fields, lfTemplate.ID);

            OnEnded();
        }

        /// <summary>
        /// Creates the field object through FieldFactory for its mapped type before filling it.
        /// Field_TypeToFieldType throws for blob fields, so a template that contains one fails
        /// here.
        /// </summary>
        private FieldProperties PopulateFieldProperties(ILFTemplateField templateField, ref int currentProgress, ref int totalProgress)
        {
            OnUpdate(
                currentProgress, totalProgress,
                string.Format(Obnevio.BatchProcessor.Properties.Resources.RetrievingFieldStatusMessage, templateField.Name));

            Obnevio.ComponentModel.FieldType fieldType = Field_TypeToFieldType(templateField.Type);
            FieldProperties field = FieldFactory.CreateTemplateField(fieldType);

            return PopulateFieldProperties(templateField, ref currentProgress, ref totalProgress, fieldType, field);
        }

        /// <summary>
        /// Fills field from the template field, including rights mapped to FieldSecurity and, for
        /// list fields, the list values. Both progress counters advance by one per list value.
        /// </summary>
        private FieldProperties PopulateFieldProperties(ILFTemplateField templateField, ref int currentProgress, ref int totalProgress, Obnevio.ComponentModel.FieldType type, FieldProperties field)
        {
            LFEffectiveRights fieldRights = templateField.EffectiveRights;

            field.Name = templateField.Name;
            field.Id = templateField.ID;
            field.Repository = internalConnection.Repository.Name;
            field.User = internalConnection.UserName;
            field.Size = templateField.Size;
            field.RegexError = templateField.RegexError;
            field.Regex = templateField.Regex;
            field.IsRequired = templateField.Required;
            field.IsMultiValued = templateField.MultiValued;
            field.DefaultValue = templateField.Default;

            // Read, write and owner-modify rights each add one flag; a field with none of them
            // gets None.
            Obnevio.ComponentModel.FieldSecurity fs = Obnevio.ComponentModel.FieldSecurity.None;
            if (fieldRights.get_HasRight(Access_Right.READ_ACCESS_RIGHT))
            {
                fs |= Obnevio.ComponentModel.FieldSecurity.Read;
            }
            if (fieldRights.get_HasRight(Access_Right.WRITE_ACCESS_RIGHT))
            {
                fs |= Obnevio.ComponentModel.FieldSecurity.Write;
            }
            if (fieldRights.get_HasRight(Access_Right.OWNER_MODIFY_RIGHT))
            {
                fs |= Obnevio.ComponentModel.FieldSecurity.Administer;
            }
            field.FieldSecurity = fs;

            if (field.DefaultValue != null)
            {
                // MV Fields may have arrays here.
                field.DefaultValue = field.DefaultValue.ToString();
                CheckDefaultValueForOldTokenFormat(field);
            }

            field.Type = type;
            // Only list fields with at least one value get ListValues; other fields keep whatever
            // the object already held.
            if (field.Type == Obnevio.ComponentModel.FieldType.List && templateField.Count > 0)
            {
                totalProgress += templateField.Count;
                List<string> vals = new List<string>();

                for (int k = 1; k <= templateField.Count; k++)
                {
                    OnUpdate(
                        currentProgress++, totalProgress,
                        String.Format(Obnevio.BatchProcessor.Properties.Resources.RetrievingFieldStatusMessage, field.Name));
                    // Template field values are indexed from 1, like the repository collections.
                    vals.Add(templateField[k]);
                }
                field.ListValues = vals;
            }
            return field;
        }

        /// <summary>
        /// A lighter variant used by BuildFieldList. It copies the same basic properties but reads
        /// no rights, does no token migration, loads no list values and raises no progress events.
        /// </summary>
        private FieldProperties PopulateFieldPropertiesLite(ILFTemplateField templateField)
        {
            Obnevio.ComponentModel.FieldType fieldType = Field_TypeToFieldType(templateField.Type);
            FieldProperties field = FieldFactory.CreateTemplateField(fieldType);
            return PopulateFieldPropertiesLite(templateField, fieldType, field);
        }

        private FieldProperties PopulateFieldPropertiesLite(ILFTemplateField templateField, Obnevio.ComponentModel.FieldType type, FieldProperties field)
        {
            field.Name = templateField.Name;
            field.Id = templateField.ID;
            field.Repository = internalConnection.Repository.Name;
            field.User = internalConnection.UserName;
            field.Size = templateField.Size;
            field.RegexError = templateField.RegexError;
            field.Regex = templateField.Regex;
            field.IsRequired = templateField.Required;
            field.IsMultiValued = templateField.MultiValued;
            field.DefaultValue = templateField.Default;
            field.Type = type;
            return field;
        }

        /// <summary>
        /// Asks the template which group holds each field, by field name. A group id of zero or
        /// less leaves GroupId and GroupName untouched. A COMException while reading the name keeps
        /// the new GroupId but leaves GroupName as it was.
        /// </summary>
        private void ApplyTableGroupsToFields(IList<FieldProperties> fields, int templateId)
        {
            //Get full template
            LFTemplate lfTemplate = internalConnection.Repository.GetTemplateByID(templateId);
            //foreach field in template fields
            foreach (FieldProperties field in fields)
            {
                //Check whether field is in a template table
                int tgId = lfTemplate.GetTemplateFieldGroupByFieldName(field.Name);

                //If it's not in a template table then that table's id will be <= 0
                if (tgId > 0)
                {
                    field.GroupId = tgId;
                    try
                    {
                        field.GroupName = lfTemplate.get_TemplateFieldGroupName(tgId) as string;
                    }
                    catch (COMException) { }
                }
            }
        }

        /// <summary>
        /// Rewrites the default value through TokenMigrator. A non-string default makes the cast
        /// throw InvalidCastException, which is ignored and leaves the value unchanged.
        /// </summary>
        private static void CheckDefaultValueForOldTokenFormat(FieldProperties field)
        {
            try
            {
                field.DefaultValue = TokenMigrator.MigrateString((string)field.DefaultValue);
            }
            catch (InvalidCastException) { }
        }

        /// <summary>
        /// Maps repository field types to the model's field types. Blob fields throw, and any type
        /// not listed falls back to Text.
        /// </summary>
        private static Obnevio.ComponentModel.FieldType Field_TypeToFieldType(Field_Type fieldType)
        {
            switch (fieldType)
            {
                case Field_Type.FT_VARCHAR:
                    return Obnevio.ComponentModel.FieldType.Text;
                case Field_Type.FT_LONG:
                    return Obnevio.ComponentModel.FieldType.Integer;
                case Field_Type.FT_DATE:
                    return Obnevio.ComponentModel.FieldType.Date;
                case Field_Type.FT_LIST:
                    return Obnevio.ComponentModel.FieldType.List;
                case Field_Type.FT_DOUBLE:
                    return Obnevio.ComponentModel.FieldType.Double;
                case Field_Type.FT_TIME:
                    return Obnevio.ComponentModel.FieldType.Time;
                case Field_Type.FT_SHORT:
                    return Obnevio.ComponentModel.FieldType.Short;
                case Field_Type.FT_CURRENCY:
                    return Obnevio.ComponentModel.FieldType.Money;
                case Field_Type.FT_DATETIME:
                    return Obnevio.ComponentModel.FieldType.DateTime;
                case Field_Type.FT_BLOB:
                    throw ER.NewNotSupportedException();
                default:
                    return Obnevio.ComponentModel.FieldType.Text;

            }
        }
        /// <summary>
        /// Lookup callback for GetObject: byName chooses between the repository's name and id
        /// lookups.
        /// </summary>
        private LFSO110Lib.ILFTemplate GetTemplate(ObnevioItemProperties item, bool byName)
        {
            if (byName)
            {
                return internalConnection.Repository.GetTemplateByName(item.Name);
            }
            else
            {
                return internalConnection.Repository.GetTemplateByID(item.Id);
            }
        }

        /// <summary>
        /// Each round tries the id lookup, then the name lookup. On the id lookup, a retryable code
        /// shows the error, waits 50 ms and starts a new round; a not-found code or any other COM
        /// error goes on to the name lookup. On the name lookup, not-found is rethrown, a retryable
        /// code shows the error and waits, and anything else ends the loop with default(T). Non-COM
        /// exceptions are not caught.
        /// </summary>
        private static T GetObject<T>(RetrieveObjectDelegate<T> callback, ObnevioItemProperties properties, CrErrorEnum notFoundError)
        {
            int retryCount = 0;
            // retryCount grows only on retryable errors. If every attempt times out, the method
            // gives up after 20 waits of 50 ms, about one second, and returns default(T).
            while (retryCount < 20)
            {
                try
                {
                    return callback(properties, false);
                }
                catch (COMException comException)
                {
                    LFSOException lfException = null;
                    if (LFSOException.IsLFSOException(comException))
                    {
                        lfException = new LFSOException(comException);
                    }

                    if (lfException != null && lfException.ErrorCode == (int)notFoundError)
                    {
                        // fall-back to using name
                    }
                    else if (lfException != null && ShouldRetry(lfException))
                    {
                        BaseProject.ShowErrorMessage(lfException);
                        retryCount++;
                        Thread.Sleep(50);
                        continue;
                    }
                }

                try
                {
                    return callback(properties, true);
                }
                catch (COMException comException)
                {
                    LFSOException lfException = null;
                    if (LFSOException.IsLFSOException(comException))
                    {
                        lfException = new LFSOException(comException);
                    }

                    if (lfException != null && lfException.ErrorCode == (int)notFoundError)
                    {
                        throw;
                    }
                    if (lfException != null && ShouldRetry(lfException))
                    {
                        BaseProject.ShowErrorMessage(comException);
                        retryCount++;
                        Thread.Sleep(50);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Only the repository-not-found, request-timeout and SQL-connect codes are retried; every
        /// other code is treated as final.
        /// </summary>
        private static bool ShouldRetry(LFSOException lFSOException)
        {
            CrErrorEnum errorCode = (CrErrorEnum)lFSOException.ErrorCode;
            switch (errorCode)
            {
                case CrErrorEnum.LFCR_E_REPOSITORY_NOT_FOUND:
                case CrErrorEnum.LFCR_E_REQUEST_TIMEOUT:
                case CrErrorEnum.LFCR_E_SQL_CONNECT:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The signature GetObject calls, first with byName false and then with true.
        /// </summary>
        private delegate T RetrieveObjectDelegate<T>(ObnevioItemProperties properties, bool byName);
        #endregion
        #endregion

    }
}
