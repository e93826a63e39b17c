    using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Interface for document store
    /// </summary>
    public interface IDocumentStore : IDisposable
    {
        /// <summary>
        /// Clear document store cache
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Create folder in document store
        /// </summary>
        /// <param name="folder">file path to create folder</param>
        /// <param name="options">options to create folder</param>
        DocumentStoreResult<FolderProperties> CreateFolder(FolderProperties folder, CreateFolderOptions options);

        /// <summary>
        /// Create document in document store
        /// </summary>
        /// <param name="document">document properties to create document</param>
        /// <param name="parentFolder">file path of document to save</param>
        /// <param name="options">options to create document</param>
        /// <param name="silent">whether to show the dialog prompt for existing document</param>
        /// <param name="storeEvents">document store events</param>
        DocumentStoreResult<DocumentProperties> CreateDocument(DocumentProperties document, FolderProperties parentFolder, CreateDocumentOptions options, bool silent, IDocumentStoreEvents storeEvents);

        /// <summary>
        /// Suggest unique name in document store.
        /// If document name with extension does not exist, the same name will be returned. Otherwise,
        /// it waill suggest a unique name from all items in the destination folder.
        /// </summary>
        /// <param name="folder">folder to save the document</param>
        /// <param name="documentName">desired document name</param>
        string SuggestName(FolderProperties folder, string documentName);
    }
}
