using System;

namespace Obnevio.BatchProcessor.ComponentModel.LFCE
{
    /// <summary>
    /// Kinds of repository entries.
    /// </summary>
    [Flags]
    public enum EntryTypes
    {
        /// <summary>
        /// Bit flags; All is the union of the four kinds, 1|2|4|8 = 15.
        /// </summary>
        None = 0,
        Document = 1,
        DocumentShortcut = 2,
        EDoc = 4,
        EDocShortcut = 8,
        All = 15,
    }

    /// <summary>
    /// Entry kinds used internally.
    /// </summary>
    internal enum LFEntryType
    {
        /// <summary>
        /// Sequential values, not flags, so they cannot be combined the way EntryTypes can.
        /// </summary>
        Doc = 0,
        Edoc = 1,
        Shortcut = 2,
        DocShortcut = 3,
        EdocShortcut = 4,
    }
}
