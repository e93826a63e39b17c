using System.Collections.Generic;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Interface for obnevio document
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IObnevioDocumentClass
    {
        /// <summary>
        /// Get connection factory
        /// </summary>
        [System.CLSCompliant(false)]
        IConnectionFactory ConnectionFactory
        {
            // Getter only; callers reach factory-made providers and stores through this document.
            get;
        }

        /// <summary>
        /// Get connection information
        /// </summary>
        ConnectionInfo ConnectionInfo
        {
            // The same ConnectionInfo is what the factory's create methods take.
            get;
        }

        /// <summary>
        /// Get document or folder fields list
        /// </summary>
        IList<FieldProperties> Fields
        {
            // One list covers both document and folder fields.
            get;
        }

        /// <summary>
        /// Change volume
        /// </summary>
        void ChangeVolume();

        /// <summary>
        /// Browse for folder
        /// </summary>
        void BrowseForFolder();

        /// <summary>
        /// Change template
        /// </summary>
        void ChangeTemplate();
    }
}
