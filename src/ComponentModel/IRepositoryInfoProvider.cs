using System.Collections.Generic;
using System.Windows.Forms;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Reads a repository's metadata (volumes, templates, fields, tags, link types, stamps) and
    /// entries. A provider holds its own connection, so callers dispose it after use.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IRepositoryInfoProvider : System.IDisposable
    {
        string RepositoryName { get; }

        IFieldFactory FieldFactory { get; set; }

        IEnumerable<VolumeProperties> Volumes { get; }

        UpdateResult<VolumeProperties> UpdateVolume(VolumeProperties volume);

        IEnumerable<TemplateProperties> Templates { get; }

        UpdateResult<TemplateProperties> UpdateTemplate(TemplateProperties template);

        /// <summary>
        /// Gets the template with its fields; fieldValues, when given, drive dependent pick-lists.
        /// </summary>
        TemplateProperties RetrieveFullTemplate(TemplateProperties templateInfo, bool getEditableFields, bool getCreatableFields, FieldValueStore fieldValues = null);

        /// <summary>
        /// Fills the pick-lists that depend on a changed field and returns the ids of the fields whose lists changed.
        /// </summary>
        IList<int> UpdateFormFields(TemplateProperties template, FieldValueStore fieldStore, FieldProperties updatedField, object[] fieldValue, int index, bool updateParent);

        IEnumerable<FieldProperties> Fields { get; }

        UpdateResult<FieldProperties> UpdateField(FieldProperties field);

        IEnumerable<TagProperties> Tags { get; }

        UpdateResult<TagProperties> UpdateTag(TagProperties tag);

        IEnumerable<LinkProperties> LinkTypes { get; }

        IEnumerable<StampProperties> Stamps { get; }

        StampProperties RetrieveFullStamp(int stampId);

        StampProperties RetrieveFullStamp(string stampName);

        UpdateResult<EntryProperties> UpdateEntry(EntryProperties entry, UpdateEntryFlags flags);

        EntryLock LockEntry(EntryProperties entry);

        /// <summary>
        /// Shows the repository's folder tree and returns the chosen path, or an empty string.
        /// </summary>
        string BrowseForFolder(IWin32Window parent);
    }
}
