/*
 * Reads a document repository through an Lfso92Connection and turns its volumes, templates,
 * fields, tags, link types, stamps and entries into the project's property objects. It reports
 * progress on long reads through the Started, Update and Ended events. The volume, template and
 * tag lists are built once per instance and cached, while full templates are cached project-wide
 * in a shared data store keyed by repository, user and template Id. Most Update methods follow one
 * pattern: look the item up by Id, fall back to its name or path, correct the stored values, and
 * turn a not-found repository error into a DoesNotExist flag instead of a failure. Form logic
 * rules supply list values for template fields, both when a template is first built and when a
 * field changes on a form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Obnevio.Base;
using Obnevio.Capture.Login;
using Obnevio.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.Design;
using Obnevio.Project;
using Obnevio.BatchProcessor.Properties;
using BPIClient;
using System.Windows.Forms;
using LFSOFolderBrowser;
using Obnevio.LoginWinFormsUserControl;
using Obnevio.BatchProcessor.Utils;
using Obnevio.BatchProcessor.ComponentModel;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Retrieves repository volumes, templates, and fields.
    /// </summary>
    internal class DocumentClassInfoProvider : IRepositoryInfoProvider, IDisposable, IConnectionProgress
    {
        /// <summary>
        /// The repository session that every instance lookup goes through. It is null when the
        /// parameterless constructor was used or after Dispose, which also disposes it.
        /// </summary>
        private Lfso92Connection internalConnection;

        /// <summary>
        /// Per-instance volume list, filled on the first read of Volumes. Null means it was not
        /// built yet or was reset after a failed build, so the next read queries the repository
        /// again.
        /// </summary>
        private List<VolumeProperties> volumeCache;
        /// <summary>
        /// Per-instance template summary list with the same null rules as volumeCache; it holds no
        /// field data.
        /// </summary>
        private List<TemplateProperties> templateCache;
        /// <summary>
        /// Backing field for FieldFactory. It stays null until the getter first runs or a factory
        /// is assigned.
        /// </summary>
        private IFieldFactory fieldFactory;
        /// <summary>
        /// Per-instance list of authorized tags with the same null rules as volumeCache.
        /// </summary>
        private List<TagProperties> tagsCache;
        /// <summary>
        /// Repository error code that UpdateField maps to DoesNotExist instead of a failed result.
        /// </summary>
        private const int FieldNotFoundErrorCode = 9016;

        /// <summary>
        /// Stores the connection that all repository lookups use and sets up the calendar.
        /// </summary>
        public DocumentClassInfoProvider(Lfso92Connection internalConnection)
        {
            this.internalConnection = internalConnection;
            // Calendar reads and writes the static LfCalendar.CurrentLfCalendar. A calendar is
            // therefore created only when none exists yet, and later providers keep the first one
            // even when they use another connection.
            if (this.Calendar == null)
            {
                this.Calendar = new Lfso90Calendar(internalConnection.Database as LFSO110Lib.LFDatabase);
            }
        }

        /// <summary>
        /// Leaves internalConnection null, so only members that never read the connection, such as
        /// FieldFactory or Calendar, work on such an instance.
        /// </summary>
        public DocumentClassInfoProvider()
        {
        }

        #region Volumes

        /// <summary>
        /// Gets a collection of VolumeProperties for a Repository Connection.
        /// </summary>
        public IEnumerable<VolumeProperties> Volumes
        {
            // Each read calls BuildVolumeList, which returns the cached list after the first
            // successful build instead of querying again.
            get { return this.BuildVolumeList(); }
        }

        #endregion Volumes

        #region Templates

        /// <summary>
        /// Updates VolumeProperties based on the Repository
        /// and the data in VolumeProperties.
        /// </summary>
        public UpdateResult<VolumeProperties> UpdateVolume(VolumeProperties volume)
        {
            // Returns the same VolumeProperties object it was given, with Name or Id corrected in
            // place and each change recorded in the result flags.
            LFSO110Lib.ILFDatabase db = this.internalConnection.Repository;
            Exception error = null;
            UpdateResults results = UpdateResults.NoChange;
            UpdateProperties properties = UpdateProperties.None;

            // An Id of -1 skips the Id lookup. A match by Id trusts the Id and refreshes the name.
            // For example, a stored Id 3 named Scans, where volume 3 is now called Archive, comes
            // back as Archive with NameChanged.
            if (volume.Id != -1)
            {
                try
                {
                    LFSO110Lib.ILFVolume volumeObject = db.GetVolumeByID(volume.Id);
                    if (volumeObject.Name != volume.Name)
                    {
                        volume.Name = volumeObject.Name;
                        results |= UpdateResults.NameChanged;
                    }

                    return new UpdateResult<VolumeProperties>(volume, results, properties);
                }
                catch (Exception ex)
                {
                    // Any failure of the Id lookup falls through to the name lookup. The error is
                    // kept so that the not-found decision below is based on it.
                    error = ex;
                }
            }

            try
            {
                // The name lookup trusts the name and refreshes the Id. Only a COMException is
                // caught here, so any other exception from this lookup leaves the method.
                LFSO110Lib.ILFVolume volObj = db.GetVolumeByName(volume.Name);
                if (volObj.ID != volume.Id)
                {
                    volume.Id = volObj.ID;
                    results |= UpdateResults.IdChanged;
                }

                return new UpdateResult<VolumeProperties>(volume, results, properties);
            }
            catch (COMException ex)
            {
                // Kept when there was no Id lookup, so its failure is not lost.
                error = error ?? ex;
            }

            // This line is reached only after the name lookup threw, so error is never null here.
            // The cast gives null when the kept error is not a COMException, and such errors go to
            // the failed result.
            COMException exception = (object)error as COMException;

            // Error 9006 from the Id lookup, or from the name lookup when no Id lookup was made,
            // means the volume no longer exists. This is reported as a result flag rather than a
            // failure.
            if ((((exception != null) && LFSOException.IsLFSOException(exception)) && (new LFSOException(exception).ErrorCode == 9006)))
            {
                results |= UpdateResults.DoesNotExist;
                return new UpdateResult<VolumeProperties>(volume, results, properties);
            }

            return new UpdateResult<VolumeProperties>(volume, error);
        }

        /// <summary>
        /// Gets a collection of TemplateProperties for a Repository Connection.
        /// </summary>
        public IEnumerable<TemplateProperties> Templates
        {
            // Each read calls BuildTemplateList, which caches only Id, name and display name for
            // each template.
            get { return this.BuildTemplateList(); }
        }

        /// <summary>
        /// Updates TemplateProperties based on the Repository
        /// and the data in templateInfo.
        /// </summary>
        public UpdateResult<TemplateProperties> UpdateTemplate(TemplateProperties template)
        {
            // Works like UpdateVolume, but after any successful lookup it also rebuilds the full
            // template through the private RetrieveFullTemplate overload, whether or not anything
            // changed. That overload's return value is ignored here: its effect is to overwrite
            // the shared data store entry, so the public overload then returns fresh data. The
            // passed template itself only has its Name or Id corrected.
            LFSO110Lib.ILFDatabase db = this.internalConnection.Repository;
            Exception error = null;
            UpdateResults results = UpdateResults.NoChange;
            UpdateProperties properties = UpdateProperties.None;

            if (template.Id != -1)
            {
                try
                {
                    LFSO110Lib.ILFTemplate templateObj = db.GetTemplateByID(template.Id);
                    if (templateObj.Name != template.Name)
                    {
                        template.Name = templateObj.Name;
                        // The rebuild is keyed by the repository template's Id, so the cache entry
                        // it writes is the one the public overload reads for that Id.
                        this.RetrieveFullTemplate(template, templateObj, true, true);
                        results |= UpdateResults.NameChanged;
                    }
                    else
                    {
                        this.RetrieveFullTemplate(template, templateObj, true, true);
                    }

                    return new UpdateResult<TemplateProperties>(template, results, properties);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }

            try
            {
                // Reached when the Id is -1 or when anything in the Id block threw, including a
                // failure inside the rebuild. In that second case the rebuild runs again after the
                // name lookup.
                LFSO110Lib.ILFTemplate templateObj = db.GetTemplateByName(template.Name);
                if (templateObj.ID != template.Id)
                {
                    template.Id = templateObj.ID;
                    this.RetrieveFullTemplate(template, templateObj, true, true);
                    results |= UpdateResults.IdChanged;
                }
                else
                {
                    this.RetrieveFullTemplate(template, templateObj, true, true);
                }

                return new UpdateResult<TemplateProperties>(template, results, properties);
            }
            catch (COMException ex)
            {
                // Kept when there was no Id lookup, so its failure is not lost.
                error = error ?? ex;
            }

            // Only a repository COMException with code 9015 becomes DoesNotExist. Any other kept
            // error, including a non-COM failure from the Id block, gives a failed result.
            COMException exception = (object)error as COMException;

            // Error 9015 from the Id lookup, or from the name lookup when no Id lookup was made,
            // is the template-not-found case and is reported as DoesNotExist rather than as a
            // failure.
            if ((((exception != null) && LFSOException.IsLFSOException(exception)) && (new LFSOException(exception).ErrorCode == 9015)))
            {
                results |= UpdateResults.DoesNotExist;
                return new UpdateResult<TemplateProperties>(template, results, properties);
            }

            return new UpdateResult<TemplateProperties>(template, error);
        }

        /// <summary>
        /// Results are cached project-wide per repository, user and template Id. The fieldValues
        /// argument only affects the first build; later calls return the cached copy unchanged.
        /// </summary>
        public TemplateProperties RetrieveFullTemplate(TemplateProperties templateInfo, bool getEditableFields, bool getCreatableFields, FieldValueStore fieldValues = null)
        {
            // An empty template is returned as given, with no repository call and no caching.
            if (templateInfo.IsEmptyTemplate)
            {
                // Already have all necessary info
                return templateInfo;
            }

            IDataStore dataStore = this.GetDataStore();
            // For example, repository Main, user Scanner and template Id 12 give the key
            // Template:Main:Scanner:12. The key does not include the editable or creatable flags,
            // so a cached copy is returned whatever flags this call passes.
            string dataStoreKey = string.Format("Template:{0}:{1}:{2}", this.RepositoryName, this.internalConnection.UserName, templateInfo.Id);

            if (dataStore.ContainsData(dataStoreKey))
            {
                // The cached object is returned instead of templateInfo. This method never updates
                // the caller's object.
                return dataStore.GetData<TemplateProperties>(dataStoreKey);
            }

            // GetObject tries the Id first, then the name, and retries on connection errors. A
            // not-found error from the name lookup leaves this method as a COMException, while
            // other failures give null.
            var templateObj = GetObject<LFSO110Lib.ILFTemplate>(this.GetTemplate, templateInfo, CrErrorEnum.LFCR_E_PSET_NOT_FOUND);
            if (templateObj != null)
            {
                // A new object is built and cached, so later callers with the same key share it.
                // templateInfo supplies only the Id and name used for the lookup.
                TemplateProperties templateProps = new TemplateProperties();
                this.PopulateTemplateProperties(templateObj, templateProps, getEditableFields, getCreatableFields, fieldValues);
                templateProps.Name = templateObj.Name;
                templateProps.Id = templateObj.ID;
                templateProps.Repository = this.internalConnection.Repository.Name;
                templateProps.User = this.internalConnection.UserName;
                templateProps.IsInitialized = true;
                // The result is stored only on success. Because a null result is never cached, a
                // later call tries the repository again.
                dataStore.SetData(dataStoreKey, templateProps);
                return templateProps;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the public overload, this one never reads the cache. It always rebuilds from the
        /// given repository template and replaces the cached entry for that template's Id.
        /// </summary>
        private TemplateProperties RetrieveFullTemplate(TemplateProperties templateInfo, LFSO110Lib.ILFTemplate lfTemplate, bool getEditableFields, bool getCreatableFields)
        {
            if (templateInfo.IsEmptyTemplate)
            {
                // Already have all necessary info
                return templateInfo;
            }

            // This stuff takes a long time to retrieve.
            // Once we have the item retrieve the fields too.
            if (lfTemplate != null)
            {
                IDataStore dataStore = this.GetDataStore();
                string dataStoreKey = string.Format("Template:{0}:{1}:{2}", this.RepositoryName, this.internalConnection.UserName, lfTemplate.ID);

                TemplateProperties templateProps = new TemplateProperties();
                this.PopulateTemplateProperties(lfTemplate, templateProps, getEditableFields, getCreatableFields, null);
                templateProps.Name = lfTemplate.Name;
                templateProps.Id = lfTemplate.ID;
                templateProps.Repository = this.internalConnection.Repository.Name;
                templateProps.User = this.internalConnection.UserName;
                templateProps.IsInitialized = true;
                dataStore.SetData(dataStoreKey, templateProps);

                return templateProps;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The store is project-wide and named Lfso80, and it is created on first use. It is shared
        /// by every provider instance, so cached templates outlive this instance and its Dispose.
        /// </summary>
        private IDataStore GetDataStore()
        {
            // Create a DataStore
            if (!BaseProject.HasDataStore("Lfso80"))
            {
                BaseProject.SetDataStore(new GenericDataStore("Lfso80"));
            }
            return BaseProject.GetDataStore("Lfso80");
        }

        #endregion Templates

        #region Fields

        /// <summary>
        /// Gets/sets the current field factory.
        /// An LFSO90/92 IFieldFactory knows how to create fields for a Template.
        /// </summary>
        public IFieldFactory FieldFactory
        {
            // Creates an Lfso90FieldFactory on first read unless a factory was assigned. Assigning
            // null makes the next read create a new default factory.
            get
            {
                if (this.fieldFactory == null)
                {
                    this.fieldFactory = new Lfso90FieldFactory();
                }

                return this.fieldFactory;
            }
            set { this.fieldFactory = value; }
        }

        /// <summary>
        /// Gets a collection of FieldProperties for a Repository Connection.
        /// </summary>
        public IEnumerable<FieldProperties> Fields
        {
            get { return BuildFieldList(); }
        }

        /// <summary>
        /// Lists all template fields the repository returns, not only those of one template. It
        /// uses the lighter population that skips rights, display names, list values and progress
        /// events. The collection is 1-based, so the loop runs from 1 to Count. Unlike the cached
        /// list builders, it shows an error and then rethrows it.
        /// </summary>
        private IEnumerable<FieldProperties> BuildFieldList()
        {
            List<FieldProperties> result = new List<FieldProperties>();
            try
            {
                LFSO110Lib.ILFCollection fields = internalConnection.Repository.GetAllTemplateFields();
                for (int i = 1; i <= fields.Count; i++)
                {
                    LFSO110Lib.ILFTemplateField field = (LFSO110Lib.ILFTemplateField) fields[i];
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

        /// <summary>
        /// Copies the basic settings of a repository field into a new object created by
        /// FieldFactory for the mapped type. A struct-typed field throws from Field_TypeToFieldType
        /// before any object is created.
        /// </summary>
        private FieldProperties PopulateFieldPropertiesLite(LFSO110Lib.ILFTemplateField templateField)
        {
            FieldType type = Field_TypeToFieldType(templateField.Type);
            FieldProperties field = FieldFactory.CreateTemplateField(type);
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
        /// Unlike the other Update methods, any successful lookup reports PropertyChanged,
        /// NameChanged and IdChanged together, whether or not anything differed. It also
        /// repopulates the given field object in place from the repository.
        /// </summary>
        public UpdateResult<FieldProperties> UpdateField(FieldProperties field)
        {
            LFSO110Lib.ILFDatabase lFDatabase = internalConnection.Repository;
            Exception storedException = null;
            UpdateResults updateResult = UpdateResults.NoChange;
            UpdateProperties retriveProperties = UpdateProperties.None;
            // Counter passed to the ref parameters of PopulateFieldProperties. Its value is not
            // read afterwards in this method.
            int both = 0;
            int errorCode;
            if (field.Id != -1)
            {
                try
                {
                    LFSO110Lib.ILFTemplateField lfTemplate = lFDatabase.GetTemplateFieldByID(field.Id);
                    field.Name = lfTemplate.Name;
                    FieldType fieldType = Field_TypeToFieldType(lfTemplate.Type);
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
                // Reached when the Id is -1 or the Id lookup threw. The population step also
                // overwrites the field's Id with the repository's Id.
                LFSO110Lib.ILFTemplateField lfTemplate = lFDatabase.GetTemplateFieldByName(field.Name);
                FieldType fieldType = Field_TypeToFieldType(lfTemplate.Type);
                PopulateFieldProperties(lfTemplate, ref both, ref both, fieldType, field);
                updateResult |= UpdateResults.PropertyChanged;
                updateResult |= UpdateResults.NameChanged;
                updateResult |= UpdateResults.IdChanged;
                return new UpdateResult<FieldProperties>(field, updateResult, retriveProperties);
            }
            catch(COMException) { /* not found */ }

            // Only the Id lookup's error decides the outcome, and the name lookup's COMException
            // is discarded. A stored repository error equal to FieldNotFoundErrorCode gives
            // DoesNotExist. Any other stored error gives a failed result.
            if (storedException is COMException lfe && LFSOException.IsLFSOException(lfe))
            {
                errorCode = new LFSOException(lfe).ErrorCode;
                if (errorCode == FieldNotFoundErrorCode)
                {
                    updateResult |= UpdateResults.DoesNotExist;
                    return new UpdateResult<FieldProperties>(field, updateResult, retriveProperties);
                }
            }
            return new UpdateResult<FieldProperties>(field, storedException);

        }

        private void LogStuff(string message)
        {
        }

        /// <summary>
        /// Takes a fieldValueStore, field properties, and template and determines the
        /// parent and destination fields. It then retrieves the list of possible values
        /// and sets the values on the destination field.
        /// </summary>
        /// <param name="template">The template being processed</param>
        /// <param name="fieldStore">The fields that contains the new values to be provided</param>
        /// <param name="updatedField">The specific field that has recently been changed</param>
        /// <param name="fieldValue">The new value the updatedField was set to.</param>
        /// <param name="index">The index in the current row. used for multi-valued fields</param>
        /// <param name="updateParent">
        /// A flag that determines whether to update the propting parent, or the selected field.
        /// </param>
        public IList<int> UpdateFormFields(TemplateProperties template, FieldValueStore fieldStore, FieldProperties updatedField, object[] fieldValue, int index, bool updateParent)
        {
            // Collects the Ids of fields whose form logic rules list updatedField as a parent, so
            // the caller can refresh those dependent fields. A child field is added only if it
            // appears in template.Fields.
            var fieldIds = new List<int>();

            var sw = Stopwatch.StartNew();

            // When no form field data is collected, the method returns an empty list without
            // reaching the repository.
            var formFieldData = FieldValueUtility.CollectFormFieldData(fieldStore, template, updatedField, fieldValue, index);
            this.LogStuff(String.Format("{0} UpdateFormFields 1: {1}, {2}", DateTime.Now.ToLongTimeString(), updatedField.Name, sw.ElapsedMilliseconds));
            if (formFieldData.Count == 0)
            {
                return fieldIds;
            }

            // A template that cannot be retrieved gives an empty list. A not-found error from the
            // name lookup propagates, as in RetrieveFullTemplate.
            var templateObj = GetObject<LFSO110Lib.ILFTemplate>(this.GetTemplate, template, CrErrorEnum.LFCR_E_PSET_NOT_FOUND);
            if (templateObj != null)
            {
                this.LogStuff(String.Format("{0} UpdateFormFields 2: {1}, {2}", DateTime.Now.ToLongTimeString(), updatedField.Name, sw.ElapsedMilliseconds));
                LFSO110Lib.ILFFormLogicRuleCollection rulesCollection = templateObj.GetAllFieldFormLogicRules();
                LFSO110Lib.LFFieldDataClass fieldData = new LFSO110Lib.LFFieldDataClass();
                this.LogStuff(String.Format("{0} UpdateFormFields 3: {1}, {2}", DateTime.Now.ToLongTimeString(), updatedField.Name, sw.ElapsedMilliseconds));
                // Rule queries read current values from this field data, so every collected value
                // is set on it before any rule is evaluated.
                fieldData.Template = (LFSO110Lib.LFTemplate)templateObj;
                foreach (KeyValuePair<string, object> data in formFieldData)
                {
                    fieldData.set_Field(data.Key, data.Value);
                }
                this.LogStuff(String.Format("{0} UpdateFormFields 3.5: {1}, {2}", DateTime.Now.ToLongTimeString(), updatedField.Name, sw.ElapsedMilliseconds));

                // Rule collections are 1-based. For example, when field 5 changes and rule A
                // targets field 7 with parents 5 and 6, Id 7 is added to the result. A rule B that
                // targets field 5 itself refreshes field 5's ListValues when updateParent is set.
                for (int i = 1; i <= rulesCollection.Count; ++i)
                {
                    LFSO110Lib.ILFFormLogicRule rule = rulesCollection.GetRule(i);

                    if (rule.TemplateFieldID == updatedField.Id)
                    {
                        if (updateParent)
                        {
                            IList<string> formFieldList = this.GetFormFieldList(rule, fieldData);

                            this.LogStuff(String.Format("{0} UpdateFormFields 4: {1}, {2}", DateTime.Now.ToLongTimeString(), updatedField.Name, sw.ElapsedMilliseconds));

                            updatedField.ListValues = formFieldList;
                        }

                        // A field that is not a parent of any other field has no dependents to
                        // find, so the scan ends once its own rule is handled. A parent field
                        // keeps scanning for child rules.
                        if (!updatedField.IsParentFormField)
                        {
                            break;
                        }
                    }
                    else
                    {
                        this.LogStuff(String.Format("{0} UpdateFormFields 5: {1}, {2}", DateTime.Now.ToLongTimeString(), updatedField.Name, sw.ElapsedMilliseconds));
                        foreach (int parentFieldId in rule.ParentFieldIDs)
                        {
                            if (parentFieldId == updatedField.Id)
                            {
                                var childFieldId = rule.TemplateFieldID;
                                // The inner break stops at the first field with the child's Id.
                                // The outer break after it ensures that each rule adds its child
                                // at most once.
                                foreach (var field in template.Fields)
                                {
                                    if (field.Id == childFieldId)
                                    {
                                        fieldIds.Add(childFieldId);
                                        break;
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }

            return fieldIds;
        }

        #endregion Fields

        #region Tags

        /// <summary>
        /// Gets a collection of TagProperties for a Repository Connection.
        /// </summary>
        public IEnumerable<TagProperties> Tags
        {
            // Each read calls BuildTagList, which returns the cached list after the first
            // successful build.
            get { return this.BuildTagList(); }
        }


        /// <summary>
        /// Looks the tag up among those the user may see, by Id and then by name as UpdateVolume
        /// does, and corrects the stored name or Id.
        /// </summary>
        public UpdateResult<TagProperties> UpdateTag(TagProperties tag)
        {
            UpdateResults results = UpdateResults.NoChange;
            UpdateProperties properties = UpdateProperties.None;
            List<LFSO110Lib.ILFTag> tags;
            try
            {
                // Reads all tags the user is authorized to see, once. A COMException here returns
                // a failed result before any matching.
                tags = ((LFSO110Lib.ILFCollection)this.internalConnection.GetAuthorizedTags()).Cast<LFSO110Lib.ILFTag>().ToList();
            }
            catch (COMException ex)
            {
                return new UpdateResult<TagProperties>(tag, ex);
            }

            // An Id of -1 marks a tag that has never been resolved, so only the name lookup is attempted.
            LFSO110Lib.ILFTag tagObject = tag.Id != -1 ? tags.FirstOrDefault(t => t.ID == tag.Id) : null;
            if (tagObject != null)
            {
                if (tagObject.Name != tag.Name)
                {
                    tag.Name = tagObject.Name;
                    results |= UpdateResults.NameChanged;
                }

                return new UpdateResult<TagProperties>(tag, results, properties);
            }

            // The name match ignores case using ordinal comparison, while the name check on an Id
            // match compares exactly. A case-only rename found by Id is therefore reported as
            // NameChanged.
            tagObject = tags.FirstOrDefault(t => string.Equals(t.Name, tag.Name, StringComparison.OrdinalIgnoreCase));
            if (tagObject != null)
            {
                if (tagObject.ID != tag.Id)
                {
                    tag.Id = tagObject.ID;
                    results |= UpdateResults.IdChanged;
                }

                return new UpdateResult<TagProperties>(tag, results, properties);
            }

            // A tag that neither its Id nor its name can find is reported as DoesNotExist, not as
            // a failure.
            results |= UpdateResults.DoesNotExist;
            return new UpdateResult<TagProperties>(tag, results, properties);
        }

        #endregion Tags

        #region LinkTypes

        public IEnumerable<LinkProperties> LinkTypes
        {
            get
            {
                return BuildLinkTypeList();
            }
        }

        /// <summary>
        /// Queries the repository on every read, since link types have no cache. Each link type
        /// gives its Id and its source and target names. Errors are shown to the user and rethrown.
        /// </summary>
        private IEnumerable<LinkProperties> BuildLinkTypeList()
        {
            List<LinkProperties> result = new List<LinkProperties>();
            try
            {
                LFSO110Lib.ILFCollection fields = internalConnection.Repository.GetAllLinkTypes();
                for (int i = 1; i <= fields.Count; i++)
                {
                    LFSO110Lib.ILFLinkType field = (LFSO110Lib.ILFLinkType)fields[i];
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

        #region Stamps
        /// <summary>
        /// Queries the repository again on every read, through BuildStampsList.
        /// </summary>
        public IEnumerable<StampProperties> Stamps
        {
            get { return BuildStampsList(); }
        }

        /// <summary>
        /// Looks the stamp up among the public stamps by name. A failure is shown to the user and
        /// gives null, while the Id overload below gives an empty StampProperties, so callers must
        /// handle both results.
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
        /// Looks the stamp up by Id among the public stamps. On failure it shows the error and
        /// returns a new, empty StampProperties.
        /// </summary>
        public StampProperties RetrieveFullStamp(int stampId)
        {
            try
            {
                LFSO110Lib.LFCommonStamp commonStamp = internalConnection.Repository.GetPublicStampByID(stampId);

                return InternalRetrieveFullStamp(commonStamp);
            }
            catch (Exception ex)
            {
                BaseProject.ShowErrorMessage(ex);
            }
            return new StampProperties();
        }

        /// <summary>
        /// Only this full retrieval copies the stamp image bytes; the list from BuildStampsList
        /// leaves them unset. The cast to a byte array throws when Data holds another type, and the
        /// calling overloads catch that exception.
        /// </summary>
        private StampProperties InternalRetrieveFullStamp(LFSO110Lib.ILFCommonStamp commonStamp)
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
        /// Lists public stamps with Id, name, repository and user, without image data. Only stamps
        /// whose Data1 equals string.Empty are included. On any error the message is shown and an
        /// empty list is returned, so a failure looks the same as having no stamps.
        /// </summary>
        private IEnumerable<StampProperties> BuildStampsList()
        {
            try
            {
                LFSO110Lib.ILFCollection stamps = internalConnection.Repository.GetAllPublicStamps();
                List<StampProperties> returnValue = new List<StampProperties>();
                for (int i = 1; i <= stamps.Count; i++)
                {
                    LFSO110Lib.LFCommonStamp stamp = (LFSO110Lib.LFCommonStamp)stamps[i];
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

        /// <summary>
        /// Browse the Repository tree in a dialog to select a path.
        /// </summary>
        public string BrowseForFolder(IWin32Window parent)
        {
            // Reconnects first when the connection is terminated or its state cannot be read. The
            // login dialog opens with the current connection info. A cancelled dialog, or one that
            // gives no new info, returns an empty string without showing the browser.
            try
            {
                using (LFFolderBrowserCtrl folderBrowser = new LFFolderBrowserCtrl())
                {
                    if (!this.IsValidConnection(this.internalConnection))
                    {
                        ConnectionInfo newConnectionInfo = null;
                        if (!LoginHelper.ShowLoginDialog(this.internalConnection.ConnectionInfo, out newConnectionInfo))
                        {
                            return string.Empty;
                        }

                        if (newConnectionInfo != null)
                        {
                            // A fresh instance Id and a fixed application name are set on the new
                            // connection info. The existing connection object is then reopened
                            // with it.
                            Guid gui = Guid.NewGuid();
                            newConnectionInfo.SetInstanceId(gui);
                            newConnectionInfo.AppName = "Obnevio Scanning 10.3";
                            this.internalConnection.Open(newConnectionInfo);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }

                    // The browser receives the UI culture, the repository and the parent window. A
                    // parent that is not a Control is passed as null because of the as cast.
                    folderBrowser.Language = CultureInfo.CurrentUICulture.Name;
                    folderBrowser.DatabaseObject = this.internalConnection.Repository;
                    folderBrowser.Parent = parent as Control;

                    return folderBrowser.DisplayFolderBrowser();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while logging in again, is shown to the user and ends
                // in an empty string, the same value a cancelled login returns.
                BaseProject.ShowErrorMessage(ex);
            }

            return string.Empty;
        }

        public string RepositoryName
        {
            // Used in the template cache key, so full templates are cached per database name of
            // this connection.
            get { return this.internalConnection.DatabaseName; }
        }

        public UpdateResult<EntryProperties> UpdateEntry(EntryProperties entry, UpdateEntryFlags flags)
        {
            // Refreshes the given entry in place from the repository. Depending on flags, it also
            // refreshes the entry's volume, template, field values and tag notes. Only Id, Name,
            // Path and EntryType changes set result flags; the volume and template refreshes only
            // add to the properties mask.
            Exception error = null;
            UpdateResults results = UpdateResults.NoChange;
            UpdateProperties properties = UpdateProperties.None;
            LFSO110Lib.ILFEntry lfEntry = this.GetEntry(entry, out error);

            if (lfEntry != null)
            {
                // Update Entry properties
                LFSO110Lib.ILFEffectiveRights effectiveRights = lfEntry.EffectiveRights;
                // Metadata is marked read-only whenever the effective rights lack the execute
                // right. This is recomputed on every call and is not reported as a change.
                entry.IsMetadataReadOnly = !effectiveRights.get_HasRight(LFSO110Lib.Access_Right.ALR_EXECUTE);

                if (lfEntry.ID != entry.Id)
                {
                    entry.Id = lfEntry.ID;
                    results |= UpdateResults.IdChanged;
                }

                if (lfEntry.Name != entry.Name)
                {
                    entry.Name = lfEntry.Name;
                    results |= UpdateResults.NameChanged;
                }

                // Path keeps everything up to and including the last backslash. For example,
                // \Docs\Invoice gives \Docs\, \Docs gives \, and the root \ alone gives an empty
                // string. A path with no backslash also gives an empty string, because Remove(0)
                // drops all of it.
                string parentPath = lfEntry.FullPath;
                int lastindex = parentPath.LastIndexOf('\\');
                if ((lastindex != 0) || (lastindex + 1 < parentPath.Length))
                {
                    // Remove last element of path
                    parentPath = parentPath.Remove(lastindex + 1);
                }
                else if (lastindex == 0 && parentPath.Length == 1)
                {
                    parentPath = string.Empty;
                }

                if (parentPath != entry.Path)
                {
                    entry.Path = parentPath;
                    results |= UpdateResults.PropertyChanged;
                    properties |= UpdateProperties.Path;
                }

                // Entry types other than document, folder and generic entry leave the type as
                // Document.
                EntryType updatedEntryType = EntryType.Document;
                switch (lfEntry.EntryType)
                {
                    case LFSO110Lib.Entry_Type.ET_DOCUMENT:
                        updatedEntryType = EntryType.Document;
                        break;
                    case LFSO110Lib.Entry_Type.ET_FOLDER:
                    case LFSO110Lib.Entry_Type.ET_ENTRY:
                        updatedEntryType = EntryType.Folder;
                        break;
                }

                if (entry.EntryType != updatedEntryType)
                {
                    entry.EntryType = updatedEntryType;
                    results |= UpdateResults.PropertyChanged;
                    properties |= UpdateProperties.EntryType;
                }

                if ((flags & UpdateEntryFlags.Volume) == UpdateEntryFlags.Volume)
                {
                    // The volume result's own properties are merged when there is one (an entry
                    // that is neither a document nor a folder has none), and Volume is flagged even
                    // when nothing changed, so callers always see that the volume was refreshed
                    // when requested.
                    var volumeResult = UpdateEntryVolume(entry, lfEntry, updatedEntryType);
                    if (volumeResult != null)
                    {
                        properties |= volumeResult.Properties;
                    }
                    properties |= UpdateProperties.Volume;
                }

                // Template is flagged whenever it is requested. This includes the case where the
                // entry cannot carry a template, UpdateEntryTemplate returns a failed result, and
                // entry.Template stays unchanged.
                if ((flags & UpdateEntryFlags.Template) == UpdateEntryFlags.Template)
                {
                    var templateResult = UpdateEntryTemplate(entry, lfEntry);
                    properties |= UpdateProperties.Template;
                    properties |= templateResult.Properties;
                }

                // Update Entry Data

                if ((flags & UpdateEntryFlags.Fields) == UpdateEntryFlags.Fields)
                {
                    // Entries without template support keep their field values. The expanded map
                    // from MVFieldGroupHelper supplies values by field name, and fieldData
                    // supplies the names and types in 1-based order.
                    LFSO110Lib.ILFHasTemplate lfEntryHasTemplate = lfEntry as LFSO110Lib.ILFHasTemplate;
                    if (lfEntryHasTemplate != null)
                    {
                        LFSO110Lib.ILFFieldData fieldData = lfEntryHasTemplate.FieldData;
                        var fieldNameToValueMap = MVFieldGroupHelper.BuildExpandedFieldNameMap(fieldData);

                        for (int i = 1; i <= fieldData.FieldCount; ++i)
                        {
                            string fieldName = fieldData.get_FieldName(i);
                            // A field that is missing from the map, or whose value is null, is
                            // skipped, so entry.FieldValues keeps any earlier value for it.
                            object tempValue = fieldNameToValueMap.ContainsKey(fieldName) ? fieldNameToValueMap[fieldName] : null;

                            if (tempValue != null)
                            {
                                LFSO110Lib.Field_Type fieldType = fieldData.get_FieldTypeByIndex(i);

                                var fieldValues = new List<object>();
                                // Multi-valued data becomes one string per item, and null items
                                // become empty strings so that positions stay aligned. For
                                // example, A, null, C gives A, an empty string, C.
                                if (tempValue is System.Collections.ICollection)
                                {
                                    var collection = tempValue as System.Collections.ICollection;
                                    foreach (var item in collection)
                                    {
                                        if (item != null)
                                        {
                                            // Date, date-time and time values are formatted
                                            // through DateTimeUtility. Every other type uses
                                            // ToString.
                                            if (this.IsDateOrTimeField(fieldType))
                                            {
                                                fieldValues.Add(this.GetDateOrTimeString(fieldType, item));
                                            }
                                            else
                                            {
                                                fieldValues.Add(item.ToString());
                                            }
                                        }
                                        else
                                        {
                                            fieldValues.Add(string.Empty);
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.IsDateOrTimeField(fieldType))
                                    {
                                        fieldValues.Add(this.GetDateOrTimeString(fieldType, tempValue));
                                    }
                                    else
                                    {
                                        fieldValues.Add(tempValue.ToString());
                                    }
                                }

                                // Each field's values are stored as a string array under its name,
                                // replacing any earlier array for that name.
                                entry.FieldValues[fieldName] = fieldValues.ToArray();
                            }
                        }
                    }
                }

                if ((flags & UpdateEntryFlags.Tags) == UpdateEntryFlags.Tags)
                {
                    // Each tag on the entry is stored by name with its notes, overwriting any
                    // earlier value. TagValues is not cleared first, so names already in it stay
                    // there.
                    LFSO110Lib.ILFTagData tagData = lfEntry.TagData;
                    foreach (LFSO110Lib.ILFTag tagObco in tagData)
                    {
                        entry.TagValues[tagObco.Name] = tagData.get_Notes(tagObco as LFSO110Lib.LFTag);
                    }
                }
            }
            // The error from GetEntry decides the outcome. Code 9001 gives DoesNotExist with the
            // error still attached, and any other error gives a failed result.
            var ce = error as COMException;
            if (ce != null && LFSOException.IsLFSOException(ce) && new LFSOException(ce).ErrorCode == 9001)
            {
                results |= UpdateResults.DoesNotExist;
                return new UpdateResult<EntryProperties>(entry, results, properties, error);
            }

            if (error != null)
            {
                return new UpdateResult<EntryProperties>(entry, error);
            }

            return new UpdateResult<EntryProperties>(entry, results, properties);
        }

        /// <summary>
        /// A value that is not a boxed DateTime, or a field type other than the three date and time
        /// types, gives an empty string instead of an exception.
        /// </summary>
        private string GetDateOrTimeString(LFSO110Lib.Field_Type fieldType, object tempValue)
        {
            try
            {
                var dateTimeValue = (DateTime)tempValue;
                if (fieldType == LFSO110Lib.Field_Type.FTYPE_TIME)
                {
                    return DateTimeUtility.TimeToAscii(dateTimeValue);
                }
                else if (fieldType == LFSO110Lib.Field_Type.FTYPE_DATETIME)
                {
                    return DateTimeUtility.DateTimeToAscii(dateTimeValue);
                }
                else if (fieldType == LFSO110Lib.Field_Type.FTYPE_DATE)
                {
                    return DateTimeUtility.DateToAscii(dateTimeValue);
                }
            }
            catch (InvalidCastException)
            {
                return string.Empty;
            }

            return string.Empty;
        }

        private bool IsDateOrTimeField(LFSO110Lib.Field_Type fieldType)
        {
            return fieldType == LFSO110Lib.Field_Type.FTYPE_DATE || fieldType == LFSO110Lib.Field_Type.FTYPE_DATETIME || fieldType == LFSO110Lib.Field_Type.FTYPE_TIME;
        }

        /// <summary>
        /// Entries that cannot carry a template give a failed result holding an
        /// ArgumentNullException. Otherwise entry.Template becomes a new TemplateProperties with
        /// only Id, name and localized display name, not the field list. A null template gives an
        /// empty TemplateProperties, and both success paths report NameChanged and IdChanged.
        /// </summary>
        private static UpdateResult<TemplateProperties> UpdateEntryTemplate(EntryProperties entry, LFSO110Lib.ILFEntry lfEntry)
        {
            LFSO110Lib.ILFHasTemplate lfEntryHasTemplate = lfEntry as LFSO110Lib.ILFHasTemplate;
            if (lfEntryHasTemplate == null)
            {
                return new UpdateResult<TemplateProperties>(null, new ArgumentNullException());
            }

            try
            {
                LFSO110Lib.ILFTemplate template = lfEntryHasTemplate.Template;
                var templateResults = InternalUpdateTemplate(template);
                entry.Template = templateResults.Item;
                return templateResults;
            }
            catch (Exception ex)
            {
                return new UpdateResult<TemplateProperties>(null, ex);
            }
        }

        /// <summary>
        /// Documents use their own volume and folders use their default volume, and a folder with
        /// none gets an empty VolumeProperties. Any other entry, or a failed cast, returns null,
        /// which UpdateEntry handles. On success, entry.Volume is replaced by the new object in
        /// every branch.
        /// </summary>
        private static UpdateResult<VolumeProperties> UpdateEntryVolume(EntryProperties entry, LFSO110Lib.ILFEntry lfEntry, EntryType entryType)
        {
            LFSO110Lib.ILFVolume volume = null;
            UpdateResult<VolumeProperties> volumeResults = null;
            if (entryType == EntryType.Document)
            {
                LFSO110Lib.ILFDocument lfDocument = lfEntry as LFSO110Lib.ILFDocument;
                if (lfDocument != null)
                {
                    volume = lfDocument.Volume;
                    volumeResults = InternalUpdateVolume(volume);
                }
            }
            else
            {
                LFSO110Lib.ILFFolder lfFolder = lfEntry as LFSO110Lib.ILFFolder;
                if (lfFolder != null)
                {
                    volume = lfFolder.DefaultVolume;
                    if (volume != null)
                    {
                        volumeResults = InternalUpdateVolume(volume);
                    }
                    else
                    {
                        volumeResults = new UpdateResult<VolumeProperties>(new VolumeProperties(), UpdateResults.NoChange, UpdateProperties.None);
                    }
                }
            }

            if (volumeResults != null && volumeResults.Success)
            {
                if (entry.Volume == null)
                {
                    entry.Volume = volumeResults.Item;
                }
                else if ((entry.Volume.Id != volumeResults.Item.Id) || (entry.Volume.Name != volumeResults.Item.Name))
                {
                    entry.Volume = volumeResults.Item;
                }
                else
                {
                    entry.Volume = volumeResults.Item;
                }
            }

            return volumeResults;
        }

        private static UpdateResult<VolumeProperties> InternalUpdateVolume(LFSO110Lib.ILFVolume volume)
        {
            // Builds a new object with nothing to compare against, so it always reports both
            // NameChanged and IdChanged.
            VolumeProperties currentVolume = new VolumeProperties()
            {
                Id = volume.ID,
                Name = volume.Name
            };

            var item = currentVolume;
            return new UpdateResult<VolumeProperties>(item, UpdateResults.NameChanged | UpdateResults.IdChanged, UpdateProperties.None);
        }

        private static UpdateResult<TemplateProperties> InternalUpdateTemplate(LFSO110Lib.ILFTemplate template)
        {
            TemplateProperties currentTemplate = new TemplateProperties();

            if (template != null)
            {
                currentTemplate.Id = template.ID;
                currentTemplate.Name = template.Name;
                currentTemplate.DisplayName = GetDisplayName(template.Database, template.ID, "template", template.Name);
            }

            var item = currentTemplate;
            return new UpdateResult<TemplateProperties>(item, UpdateResults.NameChanged | UpdateResults.IdChanged, UpdateProperties.None);
        }

        /// <summary>
        /// Looks up by Id first and falls back to Path when the Id is -1 or the Id lookup fails. If
        /// both fail, the error from the Path attempt is the one reported; when the Path lookup
        /// finds the entry, no error is reported.
        /// </summary>
        private LFSO110Lib.ILFEntry GetEntry(EntryProperties entry, out Exception error)
        {
            LFSO110Lib.ILFEntry lfEntry = null;
            LFSO110Lib.ILFDatabase db = this.internalConnection.Repository;
            error = null;

            // A shortcut found by the Id lookup is replaced by the entry it references, so callers
            // work with the target.
            if (entry.Id != -1)
            {
                try
                {
                    lfEntry = (LFSO110Lib.ILFEntry)db.GetEntryByID(entry.Id);
                    if (lfEntry.IsShortcut)
                    {
                        lfEntry = ResolveShortcut(lfEntry);
                    }
                }
                catch (Exception ex)
                {
                    // Item may have wrong EntryType
                    error = ex;
                }
            }

            // The Path lookup runs only when the Id lookup gave nothing and a path is known. With
            // Id -1 and an empty path, no lookup runs and both the result and the error stay null.
            if (lfEntry == null && !string.IsNullOrEmpty(entry.Path))
            {
                try
                {
                    lfEntry = (LFSO110Lib.ILFEntry)db.GetEntryByPath(entry.Path);
                    // Clearing the error here discards the Id lookup's failure once the path finds
                    // the entry.
                    error = null;
                    if (lfEntry.IsShortcut)
                    {
                        lfEntry = ResolveShortcut(lfEntry);
                    }
                }
                catch (Exception ex)
                {
                    // Item may have wrong EntryType
                    error = ex;
                }
            }

            return lfEntry;
        }

        /// <summary>
        /// Follows one level only. The referenced entry is returned as it is, even if it is itself
        /// a shortcut.
        /// </summary>
        private static LFSO110Lib.ILFEntry ResolveShortcut(LFSO110Lib.ILFEntry lfEntry)
        {
            if (lfEntry.IsShortcut)
            {
                LFSO110Lib.ILFShortcut shortcut = lfEntry as LFSO110Lib.ILFShortcut;
                lfEntry = (LFSO110Lib.ILFEntry)shortcut.EntryReferenced;
            }

            return lfEntry;
        }

        /// <summary>
        /// Throws when a lookup failed and no later one found the entry.
        /// </summary>
        public EntryLock LockEntry(EntryProperties entry)
        {
            // The thrown exception reuses the lookup error's message and wraps that error as its
            // inner exception.
            Exception error = null;
            LFSO110Lib.ILFEntry lfEntry = this.GetEntry(entry, out error);

            if (error != null)
            {
                throw new Exception(error.Message, error);
            }

            return new Lfso90EntryLock(lfEntry, entry);
        }

        /// <summary>
        /// Started and Update fire during the list builds and the template field retrieval. Ended
        /// fires only when a build succeeds, so a failed build leaves listeners without an Ended
        /// call.
        /// </summary>
        public event ProgressUpdateHandler Started;

        public event ProgressUpdateHandler Update;

        public event EventHandler Ended;

        /// <summary>
        /// Started handlers always receive 0 as the progress value.
        /// </summary>
        protected virtual void OnStarted(int total, string message)
        {
            if (this.Started != null)
            {
                Started(0, total, message);
            }
        }

        protected virtual void OnUpdate(int progress, int total, string message)
        {
            if (this.Update != null)
            {
                Update(progress, total, message);
            }
        }

        protected virtual void OnEnded()
        {
            if (this.Ended != null)
            {
                Ended(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            // A second call does nothing because the field is cleared here. After that, members
            // that read the connection throw a NullReferenceException. The shared data store and
            // the static calendar are left as they are.
            if (this.internalConnection != null)
            {
                this.internalConnection.Dispose();
                this.internalConnection = null;
            }
        }

        /// <summary>
        /// Builds (or loads from data store a list of tags from the repository)
        /// </summary>
        /// <returns>A list of TagProperties based on a repository</returns>
        private IEnumerable<TagProperties> BuildTagList()
        {
            try
            {
                // A cache hit returns the same list object each time, so callers share it, and no
                // progress events fire.
                if (this.tagsCache != null)
                {
                    return this.tagsCache;
                }

                // Progress starts with a fixed 100 steps before the real items. For 5 tags the
                // total is 105, the first update reports 100, and after the third tag it reports
                // 103.
                OnStarted(100, Resources.TagStatusMessage);

                LFSO110Lib.ILFCollection tagCol = this.internalConnection.GetAuthorizedTags() as LFSO110Lib.ILFCollection;
                this.tagsCache = new List<TagProperties>(tagCol.Count);

                OnUpdate(100, tagCol.Count + 100, Resources.TagStatusMessage);
                foreach (LFSO110Lib.ILFTag tagObCo in tagCol)
                {
                    TagProperties tag = new TagProperties();
                    tag.Id = tagObCo.ID;
                    tag.Name = tagObCo.Name;
                    tag.TagType = tagObCo.IsSecure ? TagType.Secured : TagType.Regular;
                    tag.Description = tagObCo.Description;
                    // Display names are looked up per tag in the current UI culture. Outside
                    // English cultures, this costs one repository call per tag.
                    tag.DisplayName = GetDisplayName(this.internalConnection.Database as LFSO110Lib.LFDatabase, tagObCo.ID, "tag", tagObCo.Name);
                    this.tagsCache.Add(tag);

                    OnUpdate(100 + this.tagsCache.Count, tagCol.Count + 100, Resources.TagStatusMessage);
                }

                OnEnded();

                return this.tagsCache;
            }
            catch (Exception ex)
            {
                // Clearing the cache drops a partly filled list and lets the next read try again.
                // The caller gets an empty list after the error is shown.
                this.tagsCache = null;
                BaseProject.ShowErrorMessage(ex);
                return new List<TagProperties>().AsEnumerable();
            }
        }

        /// <summary>
        /// Builds (or loads from data store) a list of volumes from the repository
        /// </summary>
        /// <returns>A list of VolumeProperties based on a repository</returns>
        private IEnumerable<VolumeProperties> BuildVolumeList()
        {
            try
            {
                if (this.volumeCache != null)
                {
                    return this.volumeCache;
                }

                OnStarted(100, Resources.VolumeStatusMessage);

                // Only fixed and WORM volumes are listed, and of those only the ones where the
                // user holds the link right are kept.
                LFSO110Lib.ILFCollection volumeCol = this.internalConnection.Repository.GetAllVolumesEx(LFSO110Lib.Volume_Listing_Type.VolumeType_Fixed | LFSO110Lib.Volume_Listing_Type.VolumeType_WORM);
                this.volumeCache = new List<VolumeProperties>(volumeCol.Count);

                OnUpdate(100, volumeCol.Count + 100, Resources.VolumeStatusMessage);
                foreach (LFSO110Lib.ILFVolume volumeObco in volumeCol)
                {
                    if (volumeObco.EffectiveRights.get_HasRight(LFSO110Lib.Access_Right.ALR_LINK))
                    {
                        VolumeProperties volume = new VolumeProperties();
                        volume.Id = volumeObco.ID;
                        volume.Name = volumeObco.Name;
                        this.volumeCache.Add(volume);
                    }

                    // Progress counts kept volumes only. A skipped volume repeats the previous
                    // value, so the count can end below the total.
                    OnUpdate(100 + this.volumeCache.Count, volumeCol.Count + 100, Resources.VolumeStatusMessage);
                }

                OnEnded();

                return this.volumeCache;
            }
            catch (Exception ex)
            {
                this.volumeCache = null;
                BaseProject.ShowErrorMessage(ex);
                return new List<VolumeProperties>().AsEnumerable();
            }
        }

        /// <summary>
        /// Builds (or loads from data store) a list of templates from the repository
        /// </summary>
        /// <returns>A list of TemplateProperties based on a repository</returns>
        private IEnumerable<TemplateProperties> BuildTemplateList()
        {
            try
            {
                if (this.templateCache != null)
                {
                    return this.templateCache;
                }

                OnStarted(100, Resources.TemplateStatusMessage);

                LFSO110Lib.ILFCollection templateCol = this.internalConnection.Repository.GetAllTemplates();
                this.templateCache = new List<TemplateProperties>(templateCol.Count);

                OnUpdate(100, templateCol.Count + 100, Resources.TemplateStatusMessage);
                // Only Id, name and display name are filled here. Fields are loaded later by
                // RetrieveFullTemplate.
                foreach (LFSO110Lib.ILFTemplate templateObco in templateCol)
                {
                    TemplateProperties template = new TemplateProperties();
                    template.Id = templateObco.ID;
                    template.Name = templateObco.Name;
                    template.DisplayName = GetDisplayName(templateObco.Database, templateObco.ID, "template", templateObco.Name);
                    this.templateCache.Add(template);

                    OnUpdate(100 + this.templateCache.Count, templateCol.Count + 100, Resources.TemplateStatusMessage);
                }

                OnEnded();

                return this.templateCache;
            }
            catch (Exception ex)
            {
                this.templateCache = null;
                BaseProject.ShowErrorMessage(ex);
                return new List<TemplateProperties>().AsEnumerable();
            }
        }

        private void PopulateTemplateProperties(LFSO110Lib.ILFTemplate lfTemplate, TemplateProperties templateProps, bool getEditableFields, bool getCreatableFields, FieldValueStore currentFieldValues)
        {
            // The progress total starts at the field count. It grows inside
            // PopulateFieldProperties, through the ref arguments, by the item count of each list
            // field.
            int totalProgess = lfTemplate.Count;
            int currentProgress = 0;
            OnStarted(lfTemplate.Count, Resources.RetrievingFieldsStatusMessage);

            List<FieldProperties> fields = new List<FieldProperties>();

            var formLogicRules = lfTemplate.GetAllFieldFormLogicRules();
            // Maps a child field Id to its rule. Dictionary.Add throws if two rules name the same
            // field, which ends the build with an exception.
            var usedFormLogicRules = new Dictionary<int, LFSO110Lib.ILFFormLogicRule>();
            // Holds each field named as a parent by some rule, once. Those fields are marked as
            // parent form fields below.
            var parentFormFieldIds = new List<int>();

            for (int i = 1; i <= formLogicRules.Count; ++i)
            {
                LFSO110Lib.ILFFormLogicRule formLogicRule = formLogicRules.GetRule(i);
                usedFormLogicRules.Add(formLogicRule.TemplateFieldID, formLogicRule);

                foreach (int parentFieldId in formLogicRule.ParentFieldIDs)
                {
                    if (!parentFormFieldIds.Contains(parentFieldId))
                    {
                        parentFormFieldIds.Add(parentFieldId);
                    }
                }
            }
            for (int i = 1; i <= lfTemplate.Count; ++i)
            {
                LFSO110Lib.ILFTemplateField lfTemplateField = (LFSO110Lib.ILFTemplateField)lfTemplate[i];
                FieldProperties fieldInfo = this.PopulateFieldProperties(lfTemplateField, ref currentProgress, ref totalProgess);
                // A field is required if either the field itself or this template marks it
                // required.
                fieldInfo.IsRequired = fieldInfo.IsRequired || lfTemplate.GetFieldRequiredForTemplateByFieldName(fieldInfo.Name);
                if (parentFormFieldIds.Contains(lfTemplateField.ID))
                {
                    fieldInfo.IsParentFormField = true;
                }
                fields.Add(fieldInfo);
                OnUpdate(currentProgress++, totalProgess, Resources.RetrievingFieldsStatusMessage);
            }

            // Form logic runs only after every field exists, because its queries read all field
            // values at once. Table groups then add group Ids, group names and the template's
            // required flag.
            templateProps.Fields = fields;
            templateProps.DisplayName = GetDisplayName(lfTemplate.Database, lfTemplate.ID, "template", lfTemplate.Name);
            this.ApplyFormLogicToFields(templateProps.Fields, usedFormLogicRules, lfTemplate.ID, currentFieldValues);
            this.ApplyTableGroupsToFields(templateProps.Fields, lfTemplate.ID);
            OnEnded();
        }

        private static string GetDisplayName(LFSO110Lib.LFDatabase database, int objectId, string objectType, string defaultName)
        {
            // English UI cultures return defaultName without a repository call. For other cultures
            // the name is lowercased and split into a language part; for example, de-AT becomes
            // de-at with language part de.
            string culture = CultureInfo.CurrentUICulture.Name.ToLowerInvariant();
            if (culture.StartsWith("en"))
            {
                return defaultName;
            }

            try
            {
                string lcid = string.Empty;
                var cultureParts = culture.Split('-', '=');
                if (cultureParts.Length > 0)
                {
                    lcid = cultureParts[0];
                }

                // retrieve LF:Name property
                var customObjectCollection = database.GetCustomObjectProperties(objectType, objectId, new object[] { "LF:Name" });
                // The LF:Name property value holds one line per culture in the form key=value.
                // Lines with no equals sign after the first character are ignored.
                if (customObjectCollection != null)
                {
                    foreach (object customObjectProperties in customObjectCollection)
                    {
                        var propertyValueCollection = customObjectProperties as LFSO110Lib.ILFPropertyValueCollection;
                        if (propertyValueCollection != null)
                        {
                            foreach (LFSO110Lib.ILFPropertyValue propertyValue in propertyValueCollection)
                            {
                                if (propertyValue != null)
                                {
                                    // Parse property double value
                                    Dictionary<string, string> propertyValues = new Dictionary<string, string>();

                                    if (propertyValue.value != null)
                                    {
                                        using (System.IO.StringReader stringReader = new System.IO.StringReader(propertyValue.value))
                                        {
                                            string line = null;
                                            while ((line = stringReader.ReadLine()) != null)
                                            {
                                                int equalsPos = line.IndexOf('=');
                                                if (equalsPos > 0)
                                                {
                                                    string lcidKey = line.Substring(0, equalsPos);
                                                    string namedValue = line.Substring(equalsPos + 1);
                                                    // A repeated key makes Add throw, and the catch
                                                    // below turns that into defaultName.
                                                    propertyValues.Add(lcidKey.ToLowerInvariant(), namedValue);
                                                }
                                            }
                                        }
                                    }

                                    if (propertyValues.Count > 0)
                                    {
                                        // An exact culture match wins. Otherwise the first key
                                        // that starts with the language part is used, in
                                        // dictionary order. For example, with culture de-at and
                                        // lines de-de=Rechnung and fr-fr=Facture, de-de matches
                                        // and Rechnung is returned.
                                        if (propertyValues.ContainsKey(culture))
                                        {
                                            return propertyValues[culture];
                                        }
                                        else if (!string.IsNullOrEmpty(lcid))
                                        {
                                            // Try just lcid match
                                            foreach (string key in propertyValues.Keys)
                                            {
                                                if (key.StartsWith(lcid))
                                                {
                                                    return propertyValues[key];
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception during the lookup, and any culture without a match, gives defaultName.
            return defaultName;
        }

        /// <summary>
        /// Creates a new field object of the mapped type through FieldFactory and fills it. The
        /// overload below fills an existing object instead, which is how UpdateField uses it.
        /// </summary>
        private FieldProperties PopulateFieldProperties(LFSO110Lib.ILFTemplateField templateField, ref int currentProgress, ref int totalProgress)
        {
            FieldType fieldType = Field_TypeToFieldType(templateField.Type);
            return PopulateFieldProperties(templateField, ref currentProgress, ref totalProgress, fieldType, this.FieldFactory.CreateTemplateField(fieldType));
        }

        private FieldProperties PopulateFieldProperties(LFSO110Lib.ILFTemplateField templateField, ref int currentProgress, ref int totalProgress, FieldType fieldType, FieldProperties fieldProps)
        {
            // Progress is reported before each field and, for list fields, before each list item,
            // using the caller's counters.
            OnUpdate(currentProgress, totalProgress, string.Format(Resources.RetrievingFieldStatusMessage, templateField.Name));
            var effectiveRights = templateField.EffectiveRights;
            fieldProps.Name = templateField.Name;
            fieldProps.Id = templateField.ID;
            fieldProps.Repository = this.internalConnection.Repository.Name;
            fieldProps.User = this.internalConnection.UserName;
            fieldProps.Size = templateField.Size;
            fieldProps.RegexError = templateField.RegexError;
            fieldProps.Regex = templateField.Regex;
            fieldProps.IsRequired = templateField.Required;
            fieldProps.IsMultiValued = templateField.MultiValued;
            fieldProps.DefaultValue = templateField.Default;
            fieldProps.DisplayName = GetDisplayName(templateField.Database, templateField.ID, "field", templateField.Name);

            // Security flags come from three rights: add gives Creatable, link gives Visible and
            // change gives Editable. A field with none of them gets zero.
            Obnevio.ComponentModel.FieldSecurity fieldSecurity = 0;
            if (effectiveRights.get_HasRight(LFSO110Lib.Access_Right.ALR_ADD))
            {
                fieldSecurity |= FieldSecurity.Creatable;
            }

            if (effectiveRights.get_HasRight(LFSO110Lib.Access_Right.ALR_LINK))
            {
                fieldSecurity |= FieldSecurity.Visible;
            }
            if (effectiveRights.get_HasRight(LFSO110Lib.Access_Right.ALR_CHANGE))
            {
                fieldSecurity |= FieldSecurity.Editable;
            }

            fieldProps.FieldSecurity = fieldSecurity;

            // Need to check default field values for old format token strings
            if (fieldProps.DefaultValue != null)
            {
                // The default is turned into a string before token migration, so after this step
                // every non-null default is a string.
                fieldProps.DefaultValue = fieldProps.DefaultValue.ToString();
                CheckDefaultValueForOldTokenFormat(fieldProps);
            }

            fieldProps.Type = fieldType;
            if (fieldProps.Type == Obnevio.ComponentModel.FieldType.List)
            {
                if (templateField.Count > 0)
                {
                    // The total grows by the item count, and because it is passed by ref the
                    // caller's total grows too. For example, a template with 3 fields, one of them
                    // a list with 4 items, ends with a total of 7.
                    totalProgress += templateField.Count;
                    List<string> values = new List<string>();
                    for (int i = 1; i <= templateField.Count; ++i)
                    {
                        OnUpdate(currentProgress++, totalProgress, string.Format(Resources.RetrievingFieldStatusMessage, fieldProps.Name));
                        // List items come from the 1-based field collection and are converted with
                        // ToString. A list field with no items keeps whatever ListValues the
                        // object already had.
                        values.Add(templateField[i].ToString());
                    }
                    fieldProps.ListValues = values;
                }
            }

            return fieldProps;
        }

        private void ApplyFormLogicToFields(IList<FieldProperties> fields, IDictionary<int, LFSO110Lib.ILFFormLogicRule> rules, int templateId, FieldValueStore currentFieldValues)
        {
            // When there are no rules, nothing is changed and the repository is not queried.
            if (rules.Count > 0)
            {
                LFSO110Lib.LFFieldData data = new LFSO110Lib.LFFieldDataClass();
                data.Template = this.internalConnection.Repository.GetTemplateByID(templateId);
                foreach (FieldProperties field in fields)
                {
                    object defaultValue;
                    // A value in currentFieldValues takes priority over the field's default. That
                    // store is consulted only when it holds at least one field.
                    if (currentFieldValues != null && currentFieldValues.FieldCount > 0 && currentFieldValues.ContainsField(field.Name))
                    {
                        defaultValue = currentFieldValues[field.Name];
                    }
                    else
                    {
                        defaultValue = field.DefaultValue;
                    }
                    data.set_Field(field.Name, defaultValue);
                    // A field that has a rule becomes a list form field. IsRestricted follows the
                    // rule's ValueRequired, and the rule's parent Ids are appended to
                    // ParentFormFieldIds.
                    if (rules.ContainsKey(field.Id))
                    {
                        field.IsRestricted = rules[field.Id].ValueRequired;
                        field.Type = FieldType.List;
                        field.IsFormField = true;

                        if (rules[field.Id].ParentFieldIDs != null && rules[field.Id].ParentFieldIDs.Length > 0)
                        {
                            foreach (int parentFieldId in rules[field.Id].ParentFieldIDs)
                            {
                                field.ParentFormFieldIds.Add(parentFieldId);
                            }
                        }
                    }
                }
                // This loop runs only after the field data holds every field's value, so each
                // rule's query sees the full set. A COMException with code 9372 skips that rule
                // and leaves its field without query values. Any other COMException that reaches
                // here ends the build.
                foreach (KeyValuePair<int, LFSO110Lib.ILFFormLogicRule> kvp in rules)
                {
                    try
                    {
                        IList<string> values = GetFormFieldList(kvp.Value, data);
                        foreach (FieldProperties field in fields)
                        {
                            if (field.Id == kvp.Key)
                            {
                                field.ListValues = values;
                                break;
                            }
                        }
                    }
                    catch (COMException err)
                    {
                        if (new LFSOException(err).ErrorCode != 9372)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        private void ApplyTableGroupsToFields(IList<FieldProperties> fields, int templateId)
        {
            // Fetches the template again by Id. Fields with a group Id above zero get that Id, and
            // a failure reading the group name leaves GroupName unset.
            LFSO110Lib.LFTemplate template = this.internalConnection.Repository.GetTemplateByID(templateId);
            foreach (FieldProperties field in fields)
            {
                int fieldGroupID = template.GetTemplateFieldGroupByFieldName(field.Name);
                field.IsRequired = field.IsRequired || template.GetFieldRequiredForTemplateByFieldName(field.Name);
                if (fieldGroupID > 0)
                {
                    field.GroupId = fieldGroupID;
                    try
                    {
                        field.GroupName = template.get_TemplateFieldGroupName(fieldGroupID) as string;
                    }
                    catch (COMException)
                    {
                    }
                }
            }
        }

        private IList<string> GetFormFieldList(LFSO110Lib.ILFFormLogicRule rule, LFSO110Lib.LFFieldData fieldData)
        {
            // Runs the rule's query against the current field data and collects the first column
            // of each row as text, skipping nulls. On a COMException, the values read so far are
            // returned. One specific error code is ignored silently and any other is shown to the
            // user. The query is disposed in every case.
            List<string> values = new List<string>();
            LFSO110Lib.ILFQuery query = null;

            var sw = Stopwatch.StartNew();
            this.LogStuff(String.Format("{0} GetFormFieldList 1: {1}", DateTime.Now.ToLongTimeString(), sw.ElapsedMilliseconds));
            try
            {
                query = rule.GetQuery(fieldData);

                LFSO110Lib.LFQueryResult result = query.GetResult() as LFSO110Lib.LFQueryResult;
                // A result with no columns gives an empty list.
                if (result.ColumnCount >= 1)
                {
                    while (result.Next())
                    {
                        LFSO110Lib.ILFQueryColumn col = result.GetColumnByIndex(1) as LFSO110Lib.ILFQueryColumn;
                        if (col != null && !col.IsNull)
                        {
                            values.Add(col.String);
                        }
                    }
                }
            }
            catch (COMException ce)
            {
                if (ce.ErrorCode != -1073470308)
                {
                    BaseProject.ShowErrorMessage(ce);
                }
            }
            finally
            {
                if (query != null)
                {
                    query.Dispose();
                }
            }
            this.LogStuff(String.Format("{0} GetFormFieldList 2: {1}, {2}", DateTime.Now.ToLongTimeString(), values.Count, sw.ElapsedMilliseconds));
            return values;
        }

        /// <summary>
        /// Rewrites the default value through TokenMigrator. A value that cannot be cast to string
        /// keeps its current default.
        /// </summary>
        private static void CheckDefaultValueForOldTokenFormat(FieldProperties field)
        {
            try
            {
                field.DefaultValue = TokenMigrator.MigrateString((string)field.DefaultValue);
            }
            catch (InvalidCastException)
            {
                //eat null exception since we know this will happen if the default value is autogenerated
            }
        }

        /// <summary>
        /// Converts a Repositorytemplate field type to a FieldType
        /// </summary>
        /// <param name="fieldType">The template type to convert</param>
        /// <returns>The matching FieldType</returns>
        private static FieldType Field_TypeToFieldType(LFSO110Lib.Field_Type fieldType)
        {
            // Float maps to Double and char maps to String. Struct types throw a not-supported
            // exception, and any other unlisted type maps to String.
            switch (fieldType)
            {
                case LFSO110Lib.Field_Type.FTYPE_BLOB:
                    return Obnevio.ComponentModel.FieldType.Blob;

                case LFSO110Lib.Field_Type.FTYPE_DATE:
                    return Obnevio.ComponentModel.FieldType.Date;

                case LFSO110Lib.Field_Type.FTYPE_DATETIME:
                    return Obnevio.ComponentModel.FieldType.DateTime;

                case LFSO110Lib.Field_Type.FTYPE_LIST:
                    return Obnevio.ComponentModel.FieldType.List;

                case LFSO110Lib.Field_Type.FTYPE_LONG:
                    return Obnevio.ComponentModel.FieldType.Long;

                case LFSO110Lib.Field_Type.FTYPE_INTEGER:
                    return Obnevio.ComponentModel.FieldType.Integer;

                case LFSO110Lib.Field_Type.FTYPE_FLOAT:
                    return Obnevio.ComponentModel.FieldType.Double;

                case LFSO110Lib.Field_Type.FTYPE_CHAR:
                    return Obnevio.ComponentModel.FieldType.String;

                case LFSO110Lib.Field_Type.FTYPE_TIME:
                    return Obnevio.ComponentModel.FieldType.Time;

                case LFSO110Lib.Field_Type.FTYPE_STRUCT:
                    // This is not help by the application. It is reserved.
                    throw ER.NewNotSupportedException();

                default:
                    return Obnevio.ComponentModel.FieldType.String;
            }
        }

        /// <summary>
        /// Retrieval callback used by GetObject. When byName is true, the lookup uses the item's
        /// Name instead of its Id.
        /// </summary>
        delegate T RetrieveObjectDelegate<T>(ObnevioItemProperties properties, bool byName);

        /// <summary>
        /// Fetches a template by name or by Id from the repository, as GetObject requests.
        /// </summary>
        private LFSO110Lib.ILFTemplate GetTemplate(ObnevioItemProperties item, bool byName)
        {
            if (byName)
            {
                return internalConnection.Repository.GetTemplateByName(item.Name);
            }
            return internalConnection.Repository.GetTemplateByID(item.Id);
        }

        /// <summary>
        /// An exception while reading IsTerminated counts as an invalid connection, which makes
        /// BrowseForFolder ask for a login.
        /// </summary>
        private bool IsValidConnection(Lfso92Connection connection)
        {
            bool result = false;
            try
            {
                result = !connection.IsTerminated;
            }
            catch (Exception)
            {
                // If there is something wrong with terminated, it's invalid.
            }
            return result;
        }

        /// <summary>
        /// Tries the Id lookup first and the name lookup second. For example, when the Id lookup
        /// fails with notFoundError and the name lookup succeeds, the name lookup's object is
        /// returned. A retryable error in either lookup shows a message, waits 50 ms and restarts
        /// with the Id lookup, up to 20 times, so retries add at most about one second of waiting.
        /// Only COMException is caught; other exceptions propagate.
        /// </summary>
        private static T GetObject<T>(RetrieveObjectDelegate<T> callback, ObnevioItemProperties properties, CrErrorEnum notFoundError)
        {
            int times = 0;
            const int MAX_TIMES = 20;
            while (times < MAX_TIMES)
            {
                try
                {
                    return callback(properties, false);
                }
                catch (COMException ex)
                {
                    LFSOException ce = null;
                    if (LFSOException.IsLFSOException(ex))
                    {
                        ce = new LFSOException(ex);
                    }
                    // A not-found error, a non-repository error or a non-retryable repository
                    // error from the Id lookup falls through to the name lookup. Only a retryable
                    // error restarts the loop.
                    if (ce == null || ce.ErrorCode != (int)notFoundError)
                    {
                        if (ce != null && ShouldRetry(ce))
                        {
                            BaseProject.ShowErrorMessage(ce);
                            times++;
                            Thread.Sleep(50);
                            continue;
                        }
                    }
                }

                try
                {
                    return callback(properties, true);
                }
                catch (COMException ex)
                {
                    LFSOException ce = null;
                    if (LFSOException.IsLFSOException(ex))
                    {
                        ce = new LFSOException(ex);
                    }

                    // A not-found error from the name lookup is rethrown to the caller. A
                    // non-retryable or non-repository error leaves the loop, and default(T) is
                    // returned, which is null for the interface types used here.
                    if (ce != null && ce.ErrorCode == (int)notFoundError)
                    {
                        throw;
                    }
                    else if (ce != null && ShouldRetry(ce))
                    {
                        BaseProject.ShowErrorMessage(ex);
                        times++;
                        Thread.Sleep(50);
                        continue;
                    }

                    break;
                }
            }

            // If we've gotten here, we've failed.
            return default(T);
        }

        /// <summary>
        /// Determines whether or not an operation involving a Repository should be retried when shown a certain error.
        /// </summary>
        private static bool ShouldRetry(LFSOException exception)
        {
            // Repository not found, request timeout and SQL connect errors are treated as
            // temporary. Every other code is not retried.
            var enumVal = (CrErrorEnum)exception.ErrorCode;
            switch (enumVal)
            {
                case CrErrorEnum.LFCR_E_REPOSITORY_NOT_FOUND:
                case CrErrorEnum.LFCR_E_REQUEST_TIMEOUT:
                case CrErrorEnum.LFCR_E_SQL_CONNECT:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Backed by the static LfCalendar.CurrentLfCalendar, so its value is shared through that
        /// static instead of being held per provider. Only the constructor sets it.
        /// </summary>
        public LfCalendar Calendar
        {
            get { return LfCalendar.CurrentLfCalendar; }
            private set
            {
                LfCalendar.CurrentLfCalendar = value;
            }
        }
    }
}
