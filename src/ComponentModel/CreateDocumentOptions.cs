namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Options for document creation
    /// </summary>
    public struct CreateDocumentOptions
    {
        /// <summary>
        /// Create Document option for auto renaming
        /// </summary>
        public bool AutoRename;

        /// <summary>
        /// Index Document option
        /// </summary>
        public bool IndexDocument;
    }
}
