using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Update properties of DocumentProperties
    /// </summary> 
    [Flags]
    public enum UpdateProperties
    {
        /// <summary>
        /// Do not update nothing
        /// </summary>
        None      = 0,

        /// <summary>
        /// Update name and file path to entry
        /// </summary>
        Path      = 0x0001,

        /// <summary>
        /// Update Volume information
        /// </summary>
        Volume    = 0x0002,

        /// <summary>
        /// Update Folder template information
        /// </summary>
        Template  = 0x0004,

        /// <summary>
        /// Update Tags
        /// </summary>
        Tags      = 0x0008,

        /// <summary>
        /// Update Fields of document
        /// </summary>
        Fields    = 0x0010,

        /// <summary>
        /// Update document info
        /// </summary>
        EntryType = 0x0020
    }
}
