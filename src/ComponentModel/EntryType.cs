namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Entry type
    /// </summary> 
    public enum EntryType
    {
        /// <summary>
        /// Document entry
        /// </summary>
        Document = 0,
        /// <summary>
        /// Folder entry
        /// </summary>
        Folder = 1,
    }
}
