namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Options for generating folder
    /// </summary>
    public struct CreateFolderOptions
    {
        /// <summary>
        /// Create folder option for auto renaming
        /// </summary>
        public bool AutoRename;
    }
}
