using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Result of entry update.
    /// </summary>
    [Flags]
    public enum UpdateResults
    {
        /// <summary>
        /// Nothing was updated.
        /// </summary>
        NoChange = 0x00,

        /// <summary>
        /// No such entry.
        /// </summary>
        DoesNotExist = 0x01,

        /// <summary>
        /// New Path is different.
        /// </summary>
        NameChanged = 0x02,

        /// <summary>
        /// New ID is different.
        /// </summary>
        IdChanged = 0x04,

        /// <summary>
        /// Volume/Template/Tags/Fields/PageCount has been changed.
        /// </summary>
        PropertyChanged = 0x08,

        /// <summary>
        /// Items has been changed.
        /// </summary>
        ItemsChanged = 0x10
    }
}
