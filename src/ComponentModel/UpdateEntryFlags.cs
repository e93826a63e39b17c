namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Flags for update entry.
    /// </summary>
    [System.Flags]
    public enum UpdateEntryFlags
    {
        /// <summary>
        /// Do not update volume, template, tags and fields.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Update Volume.
        /// </summary>
        Volume = 0x0001,

        /// <summary>
        /// Update Template.
        /// </summary>
        Template = 0x0002,

        /// <summary>
        /// Update Tags.
        /// </summary>
        Tags = 0x0004,

        /// <summary>
        /// Update pageCount, no-op for folders.
        /// </summary>
        PageCount = 0x0008,

        /// <summary>
        /// Update Fields.
        /// </summary>
        Fields = Template | Tags | 0x0010,

        /// <summary>
        /// Update All.
        /// </summary>
        All = 0x0FFFFFFF
    }
}
