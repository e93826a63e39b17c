using Obnevio.ComponentModel;
using Obnevio.Project;
using Obnevio.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Collections;

namespace Obnevio.BatchProcessor.ComponentModel {
    /// <summary>
    /// This is the base class for individual repository cache classes
    /// </summary>
    public abstract partial class RepositoryInfo : ILfSerializable {
        /// <summary>
        /// Keys the per-instance short-term store held by BaseProject. Two instances share cached
        /// lookups only when they hold the same id, which Assign arranges.
        /// </summary>
        private string shortTermCacheId;
        private UnusedItemTracking tracking;
        private Dictionary<string, StampProperties> longTermStampCache;
        private List<TagProperties> tagCache;
        private List<TemplateProperties> templateCache;
        private List<FieldProperties> additionalFieldCache;
        private List<FieldProperties> deletedFields;
        private List<FieldProperties> newFields = new List<FieldProperties>();

        /// <summary>Creates a new RepositoryInfo with its own short term cache id.</summary>
        public RepositoryInfo() {
            // A new GUID per instance, so a fresh RepositoryInfo never reads another instance's
            // short-term entries.
            shortTermCacheId = Guid.NewGuid().ToString();
        }

        /// <summary>Gets whether or not the object supports public stamps.</summary>
        /// <returns>True if public stamps are supported, else false.</returns>
        public virtual bool SupportsPublicStamps => true;


        /// <summary>Gets whether or not the object supports tags.</summary>
        /// <returns>True if tags are supported, else false.</returns>
        public virtual bool SupportsTags => true;


        /// <summary>Gets whether or not the object supports links.</summary>
        /// <returns>True if links are supported, else false.</returns>
        public virtual bool SupportsLinks => true;


        /// <summary>Gets whether or not the object supports templates.</summary>
        /// <returns>True if templates are supported, else false.</returns>
        public virtual bool SupportsTemplates => true;


        /// <summary>Gets whether or not the object supports volumes.</summary>
        /// <returns>True if volumes are supported, else false.</returns>
        public virtual bool SupportsVolumes => true;


        /// <summary>Gets whether or not the object supports independent fields.</summary>
        /// <returns>True if independent fields are supported, else false.</returns>
        public virtual bool SupportsIndependentFields => true;

        /// <summary>
        /// Returns a copy of the values, so callers can enumerate while stamps are being added.
        /// When nothing was cached yet, the result is an empty list rather than null.
        /// </summary>
        public virtual IEnumerable<StampProperties> AllLongTermStamps {
            get { 
                if(longTermStampCache == null) {
                    return new List<StampProperties>();
                }
                return new List<StampProperties>(longTermStampCache.Values);
            }
        }

        #region Clone/Assign
        /// <summary>
        /// Copies the values from another RepositoryInfo object to this RepositoryInfo
        /// object. The collections are copied into new lists that hold the same item references.
        /// </summary>
        /// <param name="repositoryInfo">The RepositoryInfo object to assign from.</param>
        public void Assign(RepositoryInfo repositoryInfo) {
            // Copying the id makes both objects read and reset the same short-term store.
            // ClearShortTermCache on either one affects both.
            shortTermCacheId = repositoryInfo.shortTermCacheId;

            // A null collection in the source leaves this object's own collection untouched rather
            // than clearing it. The copies are new lists, but the items in them are the same
            // references.
            if(repositoryInfo.longTermStampCache != null) {
                longTermStampCache = new Dictionary<string, StampProperties>(repositoryInfo.longTermStampCache);
            }

            if(repositoryInfo.tagCache != null) {
                tagCache = new List<TagProperties>(repositoryInfo.tagCache);
            }

            if(repositoryInfo.templateCache != null) {
                templateCache = new List<TemplateProperties>(repositoryInfo.templateCache);
            }

            if(repositoryInfo.additionalFieldCache != null) {
                additionalFieldCache = new List<FieldProperties>(repositoryInfo.additionalFieldCache);
            }

            if(repositoryInfo.deletedFields != null) {
                deletedFields = new List<FieldProperties>(repositoryInfo.deletedFields);
            }

            if (repositoryInfo.newFields != null) {
                newFields = new List<FieldProperties>(repositoryInfo.newFields);
            }
        }
        #endregion

        #region Free Memory Functions
        /// <summary>Begins tracking unused items. This will save all the templates and fields.</summary>
        public virtual void TrackUnusedItems() {
            // The snapshot is taken only on the first call. Later calls neither refresh it nor
            // restart tracking, and nothing here resets it after RemoveUnusedItems.
            if (tracking == null) {
                tracking = new UnusedItemTracking(this);
            }
        }

        /// <summary>Removes the unused items.</summary>
        public virtual void RemoveUnusedItems() {
            if (tracking != null) {
                // Templates still in the snapshot are dropped, because nobody reported them
                // through NotifyItemIsInUse. Templates added after tracking started were never in
                // the snapshot, so they are always kept.
                if (templateCache != null) {
                    // for loop because we are removing items
                    for (int i = templateCache.Count - 1; i >= 0; i--) {
                        if (!tracking.IsTemplateUsed(templateCache[i])) {
                            templateCache.RemoveAt(i);
                        }
                    }
                }
                // Uses the same rule as templates. A field survives if it was reported in use or
                // was archived after tracking began.
                if (additionalFieldCache != null) {
                    // for loop because we are removing items
                    for (int i = additionalFieldCache.Count - 1; i >= 0; i--) {
                        if (!tracking.IsFieldUsed(additionalFieldCache[i])) {
                            additionalFieldCache.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>Notifies the Repository Info or that the items is in use, so it will not get cleared
        /// when unused tracking is on. Should only be called when tracking is on.</summary>
        /// <param name="value">The item that is being used. Supported types are Field and Template.</param>
        public virtual void NotifyItemIsInUse(object value) {
            // Does nothing before TrackUnusedItems. Values of any other type, including tags, are
            // ignored.
            if (tracking != null) {
                if (value is TemplateProperties) {
                    // Taking the item out of the snapshot is what marks it used. Matching relies
                    // on the item's equality, so a different instance with equal data counts only
                    // if its Equals says so.
                    tracking.RemoveTemplate(value as TemplateProperties);
                } else if (value is FieldProperties) {
                    tracking.RemoveField(value as FieldProperties);
                }
            }
        }
        #endregion

        #region GetAll Functions
        /// <summary>Gets an enumerable of all tags available in the repository. The list is cached the first time it is requested.</summary>
        public virtual IEnumerable<TagProperties> Tags {
            get { return GetTags(false); }
        }

        /// <summary>Gets an enumerable of all long term cached templates.</summary>
        public virtual IEnumerable<TemplateProperties> LongTermTemplates {
            // Created lazily, so this getter never returns null. It hands out the live list, so
            // the restore and archive methods see and change the same instance.
            get {
                if (templateCache == null) {
                    templateCache = new List<TemplateProperties>();
                }
                return templateCache;
            }
        }

        /// <summary>Gets an enumerable of all additional fields available in the repository.</summary>
        public virtual IEnumerable<FieldProperties> LongTermFields {
            // Same lazy rule as LongTermTemplates. It is never null and is the live list.
            get {
                if (additionalFieldCache == null) {
                    additionalFieldCache = new List<FieldProperties>();
                }
                return additionalFieldCache;
            }
        }
        #endregion

        #region Provider Functions
        /// <summary>
        /// Updates the field in the repository using a provider.
        /// </summary>
        /// <param name="field">The field to update.</param>
        public void UpdateField(FieldProperties field) {
            // A new provider is created per call and disposed afterwards. This method does not
            // touch the long-term or short-term caches.
            using(IRepositoryInfoProvider provider = CreateProvider()) {
                provider.UpdateField(field);
            }
        }
        #endregion

        #region RepositoryInfo getter functions        
        /// <summary>
        /// Gets the collection of link types available in a repository.
        /// </summary>
        /// <returns>The collection of link types in a repository.</returns>
        public IEnumerable<LinkProperties> GetLinkTypes() {
            return GetLinkTypes(false, false);
        }

        /// <summary>
        /// Gets the list of fields from the repository.
        /// </summary>
        /// <returns>The list of fields from the repository.</returns>
        public IEnumerable<FieldProperties> GetAllFields() {
            return GetAllFields(false);
        }

        /// <summary>
        /// Gets the list of fields from the repository, using the short term cache.
        /// </summary>
        /// <param name="refreshCache">True to refresh the logged in cache.</param>
        /// <returns>The fields found.</returns>
        public virtual IEnumerable<FieldProperties> GetAllFields(bool refreshCache) {
            // Reading ShortTermCache creates and registers the store if it does not exist yet.
            IDataStore cache = ShortTermCache;
            IEnumerable<FieldProperties> fields = null;
            if (SupportsIndependentFields) {
                // refreshCache forces a provider call and overwrites the "Fields" entry. Without
                // it, a cached entry is reused even if it is stale.
                if (refreshCache || !cache.TryGetData("Fields", out fields)) {
                    using (IRepositoryInfoProvider provider = CreateProvider()) {
                        fields = provider.Fields;
                        cache["Fields"] = fields;
                    }
                }
            } else if (fields == null) {
                fields = new List<FieldProperties>();
            }
            return fields;
        }

        /// <summary>
        /// Gets the collection of templates in a repository.
        /// </summary>
        /// <returns>The collection of templates in a repository.</returns>
        public IEnumerable<TemplateProperties> GetAllTemplates() {
            return GetAllTemplates(false);
        }

        /// <summary>
        /// Gets the collection of templates in a repository, using the short term cache.
        /// </summary>
        /// <param name="refreshCache">True to refresh the logged in cache.</param>
        /// <returns>The templates found.</returns>
        public virtual IEnumerable<TemplateProperties> GetAllTemplates(bool refreshCache) {
            IDataStore cache = ShortTermCache;
            IEnumerable<TemplateProperties> templates = null;
            if (SupportsTemplates) {
                // Works like GetAllFields, under the "Templates" key.
                if (refreshCache || !cache.TryGetData("Templates", out templates)) {
                    using (IRepositoryInfoProvider provider = CreateProvider()) {
                        templates = provider.Templates;
                        cache["Templates"] = templates;
                    }
                }
            } else if (templates == null) {
                templates = new List<TemplateProperties>();
            }
             return templates;
        }

        /// <summary>
        /// Gets the writeable volumes.
        /// </summary>
        /// <returns>The writeable volumes found.</returns>
        public virtual IEnumerable<VolumeProperties> GetWriteableVolumes() {
            return GetWriteableVolumes(false);
        }

        /// <summary>
        /// Gets the writeable volumes, using the short term cache.
        /// </summary>
        /// <param name="refreshCache">True to refresh the logged in cache.</param>
        /// <returns>All the writeable volumes found.</returns>
        public virtual IEnumerable<VolumeProperties> GetWriteableVolumes(bool refreshCache) {
            IDataStore cache = ShortTermCache;
            IEnumerable<VolumeProperties> volumes = null;
            if (SupportsVolumes) {
                // Works like GetAllFields, under the "Volumes" key.
                if (refreshCache || !cache.TryGetData("Volumes", out volumes)) {
                    using (IRepositoryInfoProvider provider = CreateProvider()) {
                        volumes = provider.Volumes;
                        cache["Volumes"] = volumes;
                    }
                }
            }else if (volumes == null) {
                volumes = new List<VolumeProperties>();
            }
            return volumes;
        }

        /// <summary>
        /// Gets a template with additional information like fields.
        /// </summary>
        /// <param name="template">The template to get additional information about.</param>
        /// <returns>The template containing additional information.</returns>
        public TemplateProperties GetTemplateWithFields(TemplateProperties template) {
            return GetTemplateWithFields(template, true, true, false);
        }

        /// <summary>
        /// Gets a template with additional information like fields.
        /// </summary>
        /// <param name="template">The template to get additional information about.</param>
        /// <param name="refreshCache">True to refresh the logged in cache.</param>
        /// <returns>The template containing additional information.</returns>
        public TemplateProperties GetTemplateWithFields(TemplateProperties template, bool refreshCache) {
            return GetTemplateWithFields(template, true, true, refreshCache);
        }

        /// <summary>
        /// Gets a template with all its fields.
        /// </summary>
        /// <param name="template">The template you wish to retrieve the fields for.</param>
        /// <param name="includeEditableFields">True to include fields that are editable, otherwise false.</param>
        /// <param name="includeCreatableFields">True to include fields that are creatable, otherwise false.</param>
        /// <param name="refreshCache">True to refresh the logged in cache.</param>
        /// <returns>TemplateProperties with full fields.</returns>
        public virtual TemplateProperties GetTemplateWithFields(TemplateProperties template, bool includeEditableFields, bool includeCreatableFields, bool refreshCache) {
            IDataStore cache = ShortTermCache;
            // The key holds only the name, for example "FullTemplate:Invoice". The include flags
            // are not part of it, so a result cached under other flags is returned until
            // refreshCache is true.
            var key = $"FullTemplate:{template.Name}";
            TemplateProperties templateProperties = null;
            // A null result from the provider is cached too. Whether TryGetData then reports it as
            // found depends on IDataStore.
            if (refreshCache || !cache.TryGetData(key, out templateProperties)) {
                using (IRepositoryInfoProvider provider = CreateProvider()) {
                    templateProperties = provider.RetrieveFullTemplate(template, includeEditableFields, includeCreatableFields);
                }
                cache[key] = templateProperties;
            }
            return templateProperties;
        }

        /// <summary>Gets the tags found in the repository.</summary>
        /// <returns>All of the tags found.</returns>
        public virtual IEnumerable<TagProperties> GetTags(bool refreshCache) {
            // Tags go to the long-term tagCache, not the short-term store, so they are written to
            // XML and survive ClearShortTermCache.
            if (SupportsTags) {
                if (tagCache == null || refreshCache) {
                    using (IRepositoryInfoProvider provider = CreateProvider()) {
                        tagCache = new List<TagProperties>(provider.Tags);
                        // Modified is raised on every provider load, because the persisted tag
                        // list changed.
                        OnModified();
                    }
                }
            } else if (tagCache == null) {
                tagCache = new List<TagProperties>();
            }
            return tagCache;
        }

        /// <summary>Gets the field by given field name.  Goes into any long term cached fields.</summary>
        /// <param name="fieldName">The field name to retrieve.</param>
        /// <returns>The field properties if found, else null.</returns>
        public FieldProperties GetField(string fieldName) {
            // Searches only the long-term archive, not the repository. The name match ignores case
            // using invariant culture, and the first match wins.
            foreach (FieldProperties field in LongTermFields) {
                if (string.Equals(field.Name, fieldName, StringComparison.InvariantCultureIgnoreCase)) {
                    return field;
                }
            }
            return null;
        }

        /// <summary>Gets the field by given field id.</summary>
        /// <param name="fieldId">The field id to retrieve.</param>
        /// <returns>The field properties if found, else null.</returns>
        public FieldProperties GetField(int fieldId) {
            // Searches only the long-term archive. The first field with the id wins.
            foreach (FieldProperties field in LongTermFields) {
                if (field.Id == fieldId) {
                    return field;
                }
            }
            return null;
        }

        /// <summary>Gets the template by given template name. Goes into the long term cache.</summary>
        /// <param name="templateName">The template name to retrieve.</param>
        /// <returns>The template properties if found, else null.</returns>
        public TemplateProperties GetTemplate(string templateName) {
            // Searches only the long-term archive. The name match ignores case using invariant
            // culture.
            foreach (TemplateProperties template in LongTermTemplates) {
                if (string.Equals(template.Name, templateName, StringComparison.InvariantCultureIgnoreCase)) {
                    return template;
                }
            }
            return null;
        }

        /// <summary>Gets the template by template id.</summary>
        /// <param name="templateId">The template id to retrieve.</param>
        /// <returns>The template properties if found, else null.</returns>
        public TemplateProperties GetTemplate(int templateId) {
            foreach (TemplateProperties template in LongTermTemplates) {
                if (template.Id == templateId) {
                    return template;
                }
            }
            return null;
        }

        /// <summary>Gets the tag by tag id.</summary>
        /// <param name="tagId">The tag id to retrieve.</param>
        /// <returns>The tag properties if found, else null.</returns>
        public virtual TagProperties GetTag(int tagId) {
            // Tags loads the tag list from the provider on first use, so this lookup can hit the
            // repository.
            foreach (var tag in Tags) {
                if (tag.Id == tagId) {
                    return tag;
                }
            }
            return null;
        }

        /// <summary>Gets the tag by tag name.</summary>
        /// <param name="tagName">The tag name to retrieve.</param>
        /// <returns>The tag properties if found, else null.</returns>
        public virtual TagProperties GetTag(string tagName) {
            foreach (var tag in Tags) {
                if (string.Equals(tag.Name, tagName, StringComparison.InvariantCultureIgnoreCase)) {
                    return tag;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the whole tag list with a copy and marks this object modified.
        /// </summary>
        public void SetTagCache(IEnumerable<TagProperties> tags) {
            tagCache = new List<TagProperties>(tags);
            OnModified();
        }

        public void DeleteTag(TagProperties tagProperties) {
            // Expects the tag list to be loaded already. Removal compares by Equals and removes
            // only the first match.
            tagCache.Remove(tagProperties);
            OnModified();
        }

        public void DeleteTemplate(TemplateProperties templateToUpdate) {
            // Expects templateCache to exist already, for example after LongTermTemplates was
            // read.
            templateCache.Remove(templateToUpdate);
            OnModified();
        }

        #endregion

        #region Link Functions
        /// <summary>
        /// Gets the collection of link types available in a repository.
        /// </summary>
        /// <param name="includeReverseTypes">A boolean indicating whether or not reverse link types should be included.</param>
        /// <param name="refreshCache">True to refresh the logged in cache.</param>
        /// <returns>The collection of link types in a repository.</returns>
        public virtual IEnumerable<LinkProperties> GetLinkTypes(bool includeReverseTypes, bool refreshCache) {
            IDataStore cache = ShortTermCache;
            IEnumerable<LinkProperties> links = null;
            if (SupportsLinks) {
                // The cached list is never the expanded one. The reverse types are added to a
                // separate copy below, so the cache keeps only the provider's types.
                if (refreshCache || !cache.TryGetData("LinkTypes", out links)) {
                    using (IRepositoryInfoProvider provider = CreateProvider()) {
                        links = provider.LinkTypes;
                        cache["LinkTypes"] = links;
                    }
                }
                if (includeReverseTypes) {
                    // The originals come first, then one reverse link per original. Three link
                    // types give six entries.
                    List<LinkProperties> links2 = new List<LinkProperties>(links);
                    foreach (LinkProperties link in links) {
                        LinkProperties newLink = link.CreateReverseLink();
                        links2.Add(newLink);
                    }
                    links = links2;
                }
            } else if (links == null) {
                links = new List<LinkProperties>();
            }
            return links;
        }
        #endregion

        #region Stamp functions
        public IEnumerable<StampProperties> GetPublicStampList() {
            return GetPublicStampList(false);
        }

        public virtual IEnumerable<StampProperties> GetPublicStampList(bool refreshCache) {
            IDataStore cache = ShortTermCache;
            IEnumerable<StampProperties> publicStamps = null;
            if (SupportsPublicStamps) {
                if (refreshCache || !cache.TryGetData("PublicStamps", out publicStamps)) {
                    using (IRepositoryInfoProvider provider = CreateProvider()) {
                        publicStamps = provider.Stamps;
                        cache["PublicStamps"] = publicStamps;
                    }
                }
            } else if (publicStamps == null) {
                publicStamps = new List<StampProperties>();
            }
            return publicStamps;
        }

        /// <summary>
        /// Always goes to the provider, with no caching. It returns null when public stamps are
        /// unsupported.
        /// </summary>
        public virtual StampProperties GetPublicStamp(int stampId) {
            if (SupportsPublicStamps) {
                using (IRepositoryInfoProvider provider = CreateProvider()) {
                    return provider.RetrieveFullStamp(stampId);
                }
            }return null;        
        }

        public virtual StampProperties RequestLongTermStamp(int stampId) {
            if (longTermStampCache == null) {
                return null;
            }
            // Long-term keys have the form "id_name", for example "12_Approved". The trailing
            // underscore keeps id 12 from matching "123_Other".
            var key = stampId.ToString(CultureInfo.InvariantCulture) + "_";
            // When several names share the id, the first key in dictionary enumeration order is
            // returned.
            foreach (var supportedKey in longTermStampCache.Keys) {
                if (supportedKey.StartsWith(key)) {  
                    return longTermStampCache[supportedKey];
                }
            }
            return null;
        }

        public virtual StampProperties RequestLongTermStamp(StampProperties stamp) {
            return RequestLongTermStamp(stamp, false);
        }

        public virtual StampProperties RequestLongTermStamp(StampProperties stamp, bool loadFromProviderIfNotFound) {
            // Returns null when stamps are unsupported, or when nothing is cached and a provider
            // load was not asked for.
            if ((longTermStampCache == null & !loadFromProviderIfNotFound) || !SupportsPublicStamps) {
                return null;
            }
            if (longTermStampCache != null) {
                // An exact id-and-name match is tried first. Otherwise any key with the same id,
                // or with the same name, is accepted, so a stamp still matches after being renamed
                // or renumbered.
                string key = FormatKey(stamp);
                StampProperties requestedStamp = null;
                if (!longTermStampCache.TryGetValue(key, out requestedStamp)) {
                    string supportedKeyStart = stamp.Id.ToString(CultureInfo.InvariantCulture) + "_";
                    string supportedKeyEnd = "_" + stamp.Name;
                    // The name check uses EndsWith. "5_Old_Approved" therefore also matches a
                    // stamp named "Approved".
                    foreach (string supportedKey in longTermStampCache.Keys) {
                        if (supportedKey.StartsWith(supportedKeyStart) || supportedKey.EndsWith(supportedKeyEnd)) {
                            return longTermStampCache[supportedKey];
                        }
                    }
                }
                // A stamp the cache lacks is loaded from the provider when that was asked for.
                if (requestedStamp != null || !loadFromProviderIfNotFound) {
                    return requestedStamp;
                }
            }
            if (loadFromProviderIfNotFound) {
                using(IRepositoryInfoProvider provider = CreateProvider()) {
                    StampProperties loadedStamp = provider.RetrieveFullStamp(stamp.Id);
                    // Falls back to a lookup by name when the id is no longer found.
                    if(loadedStamp == null) {
                        loadedStamp = provider.RetrieveFullStamp(stamp.Name);
                    }
                    if(loadedStamp != null) {
                        // Storing the stamp adds it to the cache, creating the cache if needed, and
                        // raises Modified, so later requests find it there.
                        AddLongTermStamp(loadedStamp);
                    }
                    return loadedStamp;
                }
            }
            return null;
        }

        public virtual void AddLongTermStamp(StampProperties stamp) {
            // The same id and name overwrite the old entry. A renamed stamp with the same id gets
            // a second key instead.
            string key = FormatKey(stamp);
            if (longTermStampCache == null) {
                longTermStampCache = new Dictionary<string, StampProperties>();
            }
            longTermStampCache[key] = stamp;
            OnModified();
        }
        #endregion

        #region Save and Load from Archive
        /// <summary>
        /// Archives the given template and puts it in the long term caching folder.
        /// </summary>
        /// <param name="template">The template to archive.</param>
        public virtual void ArchiveTemplate(TemplateProperties template) {
            // Iterating LongTermTemplates also creates templateCache, so the Add below always
            // runs.
            foreach (var archivedTemplate in LongTermTemplates) {
                if (archivedTemplate.Id == template.Id) {
                    // A template with the same id is never archived twice. Only its default field
                    // name is refreshed, even if the name or fields differ; an archived template
                    // that has no fields yet takes the given one's.
                    archivedTemplate.DefaultFieldName = template.DefaultFieldName;
                    if (!archivedTemplate.IsInitialized && template.IsInitialized) {
                        archivedTemplate.AssignFields(template);
                    }
                    return;
                }
            }
            // An archived template must carry its fields. An uninitialized, non-empty template is
            // completed from the repository first, which can throw.
            if (!template.IsInitialized && !template.IsEmptyTemplate) {
                // need templates with fields for caching
                TemplateProperties templateWithFields = GetTemplateWithFields(template);
                template.Fields = new List<FieldProperties>(templateWithFields.Fields);
                RestoreCommonProperties(templateWithFields, template);
                // Cleared after RestoreCommonProperties copied it from the fetched template, so
                // the archived copy starts with no original item.
                template.OriginalItem = null;
            }
            if (templateCache != null) {
                templateCache.Add(template);
            }
            OnModified();
            return;
        }

        /// <summary>
        /// Restores a given single template from the archive.  If template id or name is different, a new template is created with the same information from the earlier archived template.
        /// The orphaned list has information that is different between the archive and restored template and these variables are removed from the restored template.
        /// </summary>
        /// <param name="template">The template to restore from the archive.</param>
        /// <param name="orphanedFields">The fields that need to be reassigned.</param>
        /// <returns>True if the restored template has a different name and id from the archive. Otherwise false.</returns>
        public virtual bool RestoreFromArchive(TemplateProperties template, out IList<FieldProperties> orphanedFields) {
            TemplateProperties archivedTemplate = FindTemplate(template);

            if (archivedTemplate != null) {
                orphanedFields = RestoreTemplate(archivedTemplate, template);
                // Returns true only when both the id and the name differ. A rename with the same
                // id, or a new id with the same name, returns false.
                return (archivedTemplate.Id != template.Id && !string.Equals(archivedTemplate.Name, template.Name));
            } else {
                // With no archived match, the template is restored against a blank
                // TemplateProperties. The result is always true.
                orphanedFields = RestoreTemplate(new TemplateProperties(), template);
                return true;
            }
        }

        /// <summary>
        /// Restores a given list of tags from the archive.  Tags that don't exist in the archive are removed from the tagsToRestore list.
        /// </summary>
        /// <param name="tagsToRestore">The tags to restore from the archive. If no tags are found an empty list is returned.</param>
        /// <param name="orphanedTags">The tags that were given to restore.</param>
        /// <returns>Always true.</returns>
        public virtual bool RestoreFromArchive(IList<TagProperties> tagsToRestore, out IEnumerable<TagProperties> orphanedTags) {
            // Works on a copy because the caller's list is emptied and refilled with the tags
            // found in the archive.
            var tagsClone = new List<TagProperties>(tagsToRestore);
            tagsToRestore.Clear();

            foreach (var tag in tagsClone) {
                TagProperties tagInArchive = FindTagInArchive(tag);

                if (tagInArchive != null) {
                    // The caller's own tag object is kept and updated in place from the archived
                    // tag.
                    tagsToRestore.Add(tag);
                    RestoreTag(tagInArchive, tag);
                }
            }

            // Receives every tag that was passed in, whether or not it was found.
            orphanedTags = tagsClone;
            return true;
        }

        /// <summary>
        /// Restores a given list of fields from the archive.  The orphaned list has any fields that don't exist in the archive and have been removed from the additionalFields list.
        /// </summary>
        /// <param name="additionalFields">The list of fields to restore from the archive.  If no fields are found an empty list is returned.</param>
        /// <param name="orphanedFields">The fields that need to be reassigned.</param>
        /// <returns>True if any field has a different name or id from the archive. Otherwise false.</returns>
        public virtual bool RestoreFromArchive(IList<FieldProperties> additionalFields, out IList<FieldProperties> orphanedFields) {
            // The caller's list is emptied and refilled with the fields found in the archive.
            // Fields not found go to the orphan list.
            var additionalFieldsClone = new List<FieldProperties>(additionalFields);
            var orphansClone = new List<FieldProperties>();

            additionalFields.Clear();

            bool somethingChanged = false;
            foreach (var additionalField in additionalFieldsClone) {
                FieldProperties additionalFieldInArchive = FindFieldInArchive(additionalField);

                //Finds the same field in the archive
                if (additionalFieldInArchive != null) {
                    additionalFields.Add(additionalField);
                    // A reference comparison. When the archive is empty, FindFieldInArchive
                    // returns the field itself, so no change is reported.
                    somethingChanged |= (additionalFieldInArchive != additionalField);
                    RestoreField(additionalFieldInArchive, additionalField);
                } else {
                    orphansClone.Add(additionalField);
                    // Any orphan makes the result true.
                    somethingChanged = true;
                }
            }

            orphanedFields = orphansClone;
            return somethingChanged;
        }

        /// <summary>
        /// Archives the given list of fields to the long term caching folder.
        /// </summary>
        /// <param name="fields">The list of fields to archive.</param>
        public virtual void ArchiveAdditionalFields(IEnumerable<FieldProperties> fields) {
            var archivingAdditionalFields = new List<FieldProperties>(fields);

            // Drops incoming fields whose id is already archived. Only the first incoming match is
            // removed per archived field, so two incoming fields with the same id and one archived
            // copy leave one behind.
            foreach (var archivedAdditionalField in LongTermFields) {
                var restoredAdditionalFieldsCount = archivingAdditionalFields.Count;
                for (int i = 0; i < restoredAdditionalFieldsCount; i++) {
                    if (archivedAdditionalField.Id == archivingAdditionalFields[i].Id) {
                        archivingAdditionalFields.RemoveAt(i);
                        break;
                    }
                }
            }

            //To prevent additionalFieldCache from being initialized with empty stuff in it
            if (archivingAdditionalFields.Count != 0) {
                if (additionalFieldCache == null) {
                    additionalFieldCache = new List<FieldProperties>();
                }
                additionalFieldCache.AddRange(archivingAdditionalFields);
                OnModified();
            }
            return;
        }

        /// <summary>
        /// Replaces the archived tags with the updated tags.
        /// </summary>
        public virtual void UpdateArchivedTags(List<TagProperties> updatedTags, List<TagProperties> newTags, List<TagProperties> removedTags) {
            // We are only expecting to override the tags and not update one at a time.
            tagCache = new List<TagProperties>(updatedTags);
            OnModified();
        }

        public virtual void UpdateArchivedLongTermFields(List<FieldProperties> updatedFields, List<FieldProperties> deletedFields) {
            // The archive is replaced, but deleted fields accumulate across calls and are never
            // cleared here.
            this.additionalFieldCache = new List<FieldProperties>(updatedFields);
            if (this.deletedFields == null) {
                this.deletedFields = new List<FieldProperties>();
            }
            this.deletedFields.AddRange(deletedFields);
            // An update with two empty lists still empties the archive but raises no event.
            if (updatedFields.Count > 0 || deletedFields.Count>0) {
                OnModified();
            }
        }
        #endregion

        #region DeletedFields Methods

        /// <summary>
        /// Returns the live list, so callers can change it directly.
        /// </summary>
        public List<FieldProperties> RetrieveDeletedFields() {
            if (deletedFields == null) {
                deletedFields = new List<FieldProperties>();
            }
            return deletedFields;
        }

        #endregion

        #region GET XML (Computer file)
        public void ClearShortTermCache() {
            // Drops every short-term entry for this id. The next getters go back to the provider.
            // The long-term caches are untouched.
            BaseProject.ResetDataStore(ShortTermCacheId);
        }

        public virtual void ReadXml(XmlReader reader, Version version, IServiceProvider provider) {
            // Any other element name is left unread, and the reader does not move.
            if (reader.Name == "RepositoryInfo") {
                reader.Read();
                OnReadXmlProperties(reader, version, provider);
                reader.ReadEndElement();
            }
        }

        public virtual void WriteXml(XmlWriter writer, IServiceProvider provider) {
            writer.WriteStartElement("RepositoryInfo");
            OnWriteXmlProperties(writer, provider);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes Stamps, Tags, Templates and Fields in that order. OnReadXmlProperties expects the
        /// same order, since it checks each name only once and in sequence.
        /// </summary>
        protected virtual void OnWriteXmlProperties(XmlWriter writer, IServiceProvider provider) {
            writer.WriteStartElement("Stamps");
            if (longTermStampCache != null) {
                foreach (StampProperties stamp in longTermStampCache.Values) {
                    stamp.WriteXml(writer, provider);
                }
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Tags");
            if (tagCache != null) {
                // Marks a tag list that was loaded but empty. On reading, it restores an empty
                // list instead of null, so GetTags does not query the provider again.
                if (tagCache.Count == 0) {
                    XmlUtility.WriteAttributeString(writer, "HasNoTags", true);
                }
                foreach (TagProperties tagProperties in tagCache) {
                    tagProperties.WriteXml(writer, provider);
                }
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Templates");
            // LongTermTemplates is never null. Reading it here creates an empty list if none
            // existed.
            if (LongTermTemplates != null) {
                foreach (TemplateProperties template in LongTermTemplates) {
                    template.WriteXml(writer, provider);
                }
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Fields");
            if (LongTermFields != null) {
                foreach (FieldProperties field in LongTermFields) {
                    field.WriteXml(writer, provider);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each section is optional. A section that is missing or out of order is skipped, and the
        /// sections after it are still tried by name.
        /// </summary>
        protected virtual void OnReadXmlProperties(XmlReader reader, Version version, IServiceProvider provider) {
            if (reader.Name == "Stamps") {
                if (reader.IsEmptyElement) {
                    // skip this
                    reader.Read();
                } else {
                    // skip read of start element
                    reader.Read();
                    // Each item's ReadXml must leave the reader on the next item or on the closing
                    // element, otherwise the loop stops in the wrong place.
                    do {
                        StampProperties stamp = new StampProperties();
                        stamp.ReadXml(reader, version, provider);
                        // Goes through AddLongTermStamp, so Modified fires once per stamp read.
                        AddLongTermStamp(stamp);
                    } while (reader.Name != "Stamps" && reader.NodeType != XmlNodeType.None);
                    // Read end element of Stamps
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Stamps") {
                        reader.ReadEndElement();
                    }
                }
            }
            if (reader.Name == "Tags") {
                if (reader.IsEmptyElement) {
                    // Without the attribute, an empty Tags element leaves tagCache null, meaning
                    // tags were never loaded.
                    if (XmlUtility.GetAttributeAsBoolean(reader, "HasNoTags", false)) {
                        tagCache = new List<TagProperties>();
                    }
                    reader.Read();
                    // skip this
                } else {
                    // skip read of start element
                    reader.Read();
                    tagCache = new List<TagProperties>();
                    do {
                        TagProperties tagProperties = new TagProperties();
                        tagProperties.ReadXml(reader, version, provider);
                        tagCache.Add(tagProperties);
                    } while (reader.Name != "Tags" && reader.NodeType != XmlNodeType.None);
                    // Unlike Stamps, this always expects a closing element. A stream that ends
                    // inside Tags makes ReadEndElement throw.
                    reader.ReadEndElement();
                }
            }
            if (reader.Name == "Templates") {
                if (reader.IsEmptyElement) {
                    // skip this
                    reader.Read();
                } else {
                    // skip read of start element
                    reader.Read();
                    templateCache = new List<TemplateProperties>();
                    do {
                        TemplateProperties template = new TemplateProperties();
                        template.ReadXml(reader, version, provider);
                        templateCache.Add(template);
                    } while (reader.Name != "Templates" && reader.NodeType != XmlNodeType.None);
                    reader.ReadEndElement();
                }
            }
            if (reader.Name == "Fields") {
                if (reader.IsEmptyElement) {
                    // skip this
                    reader.Read();
                } else {
                    // skip read of start element
                    reader.Read();
                    additionalFieldCache = new List<FieldProperties>();
                    do {
                        FieldProperties field = new FieldProperties();
                        field.ReadXml(reader, version, provider);
                        additionalFieldCache.Add(field);
                    } while (reader.Name != "Fields" && reader.NodeType != XmlNodeType.None);
                    reader.ReadEndElement();
                }
            }
        }
        #endregion

        #region OnModified/Events
        /// <summary>
        /// Fires when the object is modified.
        /// </summary>
        public event EventHandler Modified;

        /// <summary>
        /// The key is the id and name joined by an underscore. Id 12 with name "Approved" gives
        /// "12_Approved".
        /// </summary>
        protected virtual string FormatKey(ObnevioItemProperties item) {
            return $"{item.Id}_{item.Name}";
        }

        /// <summary>
        /// Returns the restored template's fields that have no counterpart in the archive. The
        /// restored template then takes the archived field set, so these orphans are no longer part
        /// of it.
        /// </summary>
        protected virtual List<FieldProperties> RestoreTemplate(TemplateProperties archivedTemplate, TemplateProperties restoredTemplate) {
            //tests for reference equality. If they are the same object, then the timeStamps can't be different
            if (archivedTemplate != restoredTemplate) {
                RestoreCommonProperties(archivedTemplate, restoredTemplate);

                var orphanedFields = new List<FieldProperties>(restoredTemplate.Fields);

                foreach (var archivedField in new List<FieldProperties>(archivedTemplate.Fields)) {
                    for (int i = orphanedFields.Count - 1; i >= 0; i--) {
                        // A migrated template is matched by field name, because ids can change in
                        // a migration. The restored field is kept as a copy in the archived
                        // field's OriginalItem.
                        if (restoredTemplate.IsMigrated) {
                            if (string.Equals(archivedField.Name, orphanedFields[i].Name, StringComparison.InvariantCultureIgnoreCase)) {
                                var restoredField = orphanedFields[i];
                                archivedField.OriginalItem = new FieldProperties(restoredField);
                                orphanedFields.RemoveAt(i);
                            }
                        } else if (archivedField.Id == orphanedFields[i].Id) {
                            orphanedFields.RemoveAt(i);
                        }
                    }
                }

                restoredTemplate.AssignFields(archivedTemplate);
                restoredTemplate.DefaultFieldName = archivedTemplate.DefaultFieldName;
                // The required fields are replaced, not merged.
                restoredTemplate.TemplateRequiredFields.Clear();
                restoredTemplate.TemplateRequiredFields.AddRange(archivedTemplate.TemplateRequiredFields);
                return orphanedFields;
            } else {
                return new List<FieldProperties>();
            }
        }

        protected virtual void RestoreField(FieldProperties archivedField, FieldProperties restoredField) {
            RestoreCommonProperties(archivedField, restoredField);
            restoredField.DefaultValue = archivedField.DefaultValue;
            restoredField.FieldSecurity = archivedField.FieldSecurity;
            restoredField.IsMultiValued = archivedField.IsMultiValued;
            restoredField.IsRequired = archivedField.IsRequired;
            restoredField.ListValues = archivedField.ListValues;
            restoredField.Rank = archivedField.Rank;
            restoredField.Regex = archivedField.Regex;
            restoredField.RegexError = archivedField.RegexError;
            restoredField.Size = archivedField.Size;
            restoredField.Type = archivedField.Type;
        }

        protected virtual void RestoreTag(TagProperties archivedTag, TagProperties restoredTag) {
            RestoreCommonProperties(archivedTag, restoredTag);
            restoredTag.Description = archivedTag.Description;
            restoredTag.TagType= archivedTag.TagType;
        }

        protected virtual void RestoreCommonProperties(ObnevioItemProperties archivedItem, ObnevioItemProperties restoredItem) {
            // The original item comes from the archive too, so migration history is kept on the
            // restored item.
            restoredItem.OriginalItem = archivedItem.OriginalItem;
            restoredItem.Id = archivedItem.Id;
            restoredItem.Name = archivedItem.Name;
            restoredItem.Repository = archivedItem.Repository;
            restoredItem.User = archivedItem.User;
            restoredItem.TimeStamp = archivedItem.TimeStamp;
        }

        /// <summary>
        /// Searches for a restored field in the archive.  An archived field is considered to be restored if its id matches the input field's id.  If
        /// the migration flag is active, the original item of the archived field is checked for the input field's name.
        /// </summary>
        /// <param name="fieldToFind">The field to find in the archive.</param>
        /// <returns>The restored field if it is found, otherwise null.</returns>
        protected virtual FieldProperties FindFieldInArchive(FieldProperties fieldToFind) {
            // An empty archive treats every field as found and returns it unchanged, so nothing
            // becomes an orphan.
            if (!LongTermFields.Any()) {
                return fieldToFind;
            }

            //find a matching archived field
            foreach (var archivedField in LongTermFields) {
                // For a migrated archived field, only the name before the migration counts. A
                // current id match is not checked in this pass.
                if (HasMigrationOccurred(archivedField)) {                   
                    if (archivedField.OriginalItem != null && string.Equals(fieldToFind.Name, archivedField.OriginalItem.Name, StringComparison.InvariantCultureIgnoreCase)) {
                        return archivedField;
                    }
                } else if (fieldToFind.Id == archivedField.Id) {
                    return archivedField;
                }
            }

            // Id no longer exists
            foreach (var archivedField in LongTermFields) {
                if (fieldToFind.Id == archivedField.Id) {
                    return archivedField;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the given tag in the archive.  An archived tag is considered to be the given tag if its id matches the tag's id.  If
        /// the migration flag is active, the original item of the archived tag is checked for the given tag's name or id.
        /// </summary>
        /// <param name="tagToFind">The tag to find in the archive.</param>
        /// <returns>The archived tag if found, otherwise null.</returns>
        protected virtual TagProperties FindTagInArchive(TagProperties tagToFind) {
            // Tags loads from the provider if needed. An empty tag list returns the input tag
            // itself.
            if (!Tags.Any()) {
                return tagToFind;
            }

            //find a matching archived tag
            foreach (var archivedTag in Tags) {
                if (HasMigrationOccurred(archivedTag)) {
                    if (archivedTag.OriginalItem != null) {
                        if (string.Equals(tagToFind.Name, archivedTag.OriginalItem.Name, StringComparison.InvariantCultureIgnoreCase)) {
                            return archivedTag;
                        } else if (tagToFind.Id == archivedTag.OriginalItem.Id) {
                            return archivedTag;
                        }
                    }
                } else if (tagToFind.Id == archivedTag.Id) {
                    return archivedTag;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a given template in the archive.  An archived template is considered to be restored if its id or name matches the input template's id or name. 
        /// If the migration flag is active, the original item of the archived template is checked for the input template's name or id.
        /// </summary>
        /// <param name="templateToFind">The template to find in the archive.</param>
        /// <returns>The input or restored template if it is found, otherwise null.</returns>
        protected virtual TemplateProperties FindTemplate(TemplateProperties templateToFind) {
            // Empty templates and an empty archive return the input itself, so RestoreTemplate
            // sees the same object and reports no orphans.
            if (templateToFind.IsEmptyTemplate || !LongTermTemplates.Any()) {
                return templateToFind;
            }
  
            bool migrationOccurredAlready = false;
            //find a matching archived template
            foreach (var archivedTemplate in LongTermTemplates) {
                // A migrated archived template matches on its original name, on its original id,
                // or on a prior restore that already carries the same original name and current
                // id.
                if (HasMigrationOccurred(archivedTemplate)) {
                    migrationOccurredAlready = true; //will need to do one last search because templates are migrated more recently
                    // Without an original item only the last search can match it.
                    if (archivedTemplate.OriginalItem == null) {
                        continue;
                    }
                    if (string.Equals(templateToFind.Name, archivedTemplate.OriginalItem.Name, StringComparison.InvariantCultureIgnoreCase)) {
                        return archivedTemplate;
                    }else if (templateToFind.OriginalItem != null && string.Equals(templateToFind.OriginalItem.Name, archivedTemplate.OriginalItem.Name, StringComparison.InvariantCultureIgnoreCase) && templateToFind.Id == archivedTemplate.Id) {//this means we've already searched the archive for a restored template and found it
                        return archivedTemplate;
                    } else if (templateToFind.Id == archivedTemplate.OriginalItem.Id) {
                        return archivedTemplate;
                    }
                } else {
                    TemplateProperties result = null;
                    if (templateToFind.Id == archivedTemplate.Id) {
                        result = archivedTemplate;
                    } else if (string.Equals(templateToFind.Name, archivedTemplate.Name, StringComparison.InvariantCultureIgnoreCase)) {
                        result = archivedTemplate;
                    }

                    if (result != null) {
                        // An incomplete match is completed from the repository. ArchiveTemplate
                        // finds the same id already archived and gives it the fields and the
                        // default field name.
                        if (!result.IsInitialized && !result.IsEmptyTemplate) {
                            try {//update the archived template so it's complete
                                ArchiveTemplate(GetTemplateWithFields(result, true));
                            } catch (Exception ex) {
                                // Errors are shown rather than thrown, and the match is still
                                // returned.
                                BaseProject.ShowErrorMessage(ex, true);
                            }
                        }
                        return result;
                    }
                }
            }
   
            // A final pass by current id or name, run only when migrated templates were seen, so
            // templates archived after the migration can still match.
            if (migrationOccurredAlready) {
                foreach (var template in LongTermTemplates) {
                    TemplateProperties result = null;
                    if (templateToFind.Id == template.Id) {
                        result = template;
                    } else if (string.Equals(templateToFind.Name, template.Name, StringComparison.InvariantCultureIgnoreCase)) {
                        result = template;
                    }

                    if (result != null) {
                        if (!result.IsInitialized && !result.IsEmptyTemplate) {
                            try {//update the archived template so it's complete
                                ArchiveTemplate(GetTemplateWithFields(result, true));
                            } catch (Exception ex) {
                                BaseProject.ShowErrorMessage(ex, true);
                            }
                        }
                        return result;
                    }
                }
            }

            return null;
        }

        // note that the item will always be an element of the restore archive, not the template being restored
        protected virtual bool HasMigrationOccurred(ObnevioItemProperties searchItem) {
            // Relies only on the item's own flag. LastMigrationTime is not consulted here.
            return searchItem.IsMigrated;
        }

        /// <summary>
        /// Use the OnModified method in this class to fire the modified event.
        /// </summary>
        protected virtual void OnModified() {
            // With no subscribers, changes are silently not reported.
            if (Modified != null) {
                Modified(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Provider Functions
        /// <summary>
        /// This must be implemented in the child class.  This method is called internally to 
        /// create a workable provider for the given child class implementation. 
        /// </summary>
        /// <returns>Returns an implementation of IRepositoryInfoProvider.</returns>
        protected abstract IRepositoryInfoProvider CreateProvider();

        /// <summary>
        /// This must be implemented in the child class.  Gets the date the last migration occurred.
        /// </summary>
        /// <returns>Returns the last migration time.</returns>
        protected abstract DateTime LastMigrationTime { get; }

        /// <summary>
        /// Used internally to track id for short term caching.
        /// </summary>
        /// <returns>Returns the short term caching id.</returns>
        protected virtual string ShortTermCacheId => shortTermCacheId;

        /// <summary>
        /// Used internally to access the short term cache dictionary.
        /// </summary>
        /// <returns>Returns the short term cache.</returns>
        [CLSCompliant(false)]
        protected virtual IDataStore ShortTermCache {
            get {
                IDataStore shortTermCache = null;
                // Get-or-create. The store is registered in BaseProject under this id, so it lives
                // beyond this getter and is shared by instances with the same id.
                if (!BaseProject.TryGetDataStore(ShortTermCacheId, out shortTermCache)) {
                    shortTermCache = new GenericDataStore(ShortTermCacheId);
                    BaseProject.SetDataStore(shortTermCache);
                }
                return shortTermCache;
            }
        }
        #endregion
    }
}
