using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Represents the result of saving a tag, template, or volume.
    /// </summary>
    /// <typeparam name="T">The type of class being saved.</typeparam>
    public class UpdateResult<T> where T : ObnevioItemProperties
    {
        private bool success;
        private Exception error;
        private UpdateResults results;
        private UpdateProperties properties;
        private T item;

        /// <summary>
        /// Creates a new instance of an <see cref="UpdateResult{T}"/>
        /// </summary>
        /// <param name="item">The item potentially updated.</param>
        /// <param name="results">The results from the push.</param>
        /// <param name="properties">The modified properties from the push.</param>
        public UpdateResult(T item, UpdateResults results, UpdateProperties properties)
        {
            this.item = item;
            this.results = results;
            this.properties = properties;
            // This constructor always reports success and carries no error.
            this.success = true;
            this.error = null;
        }

        /// <summary>
        /// Creates a new instance of an <see cref="UpdateResult{T}"/>
        /// </summary>
        /// <param name="item">The item potentially updated.</param>
        /// <param name="results">The results from the push.</param>
        /// <param name="properties">The modified properties from the push.</param>
        /// <param name="error">The error that was encountered while updating.  A null value indicates no error occured.</param>
        public UpdateResult(T item, UpdateResults results, UpdateProperties properties, Exception error)
        {
            this.item = item;
            this.results = results;
            this.properties = properties;
            // Success depends only on whether error is null. Results and properties are kept even
            // when the update failed.
            this.success = error == null;
            this.error = error;
        }

        /// <summary>
        /// Creates a new instance of an <see cref="UpdateResult{T}"/> which represents an update failure.
        /// </summary>
        /// <param name="item">The item potentially updated.</param>
        /// <param name="error">The error that occurred while updating.</param>
        public UpdateResult(T item, Exception error)
        {
            this.item = item;
            // A failure with no push outcome reports NoChange and None.
            this.results = UpdateResults.NoChange;
            this.properties = UpdateProperties.None;
            this.success = false;
            this.error = error;
        }

        /// <summary>
        /// Gets if the item was updated succesfully.
        /// </summary>
        public bool Success { get { return success; } }

        /// <summary>
        /// Gets the item that might've been updated.
        /// </summary>
        public T Item { get { return item; } }

        /// <summary>
        /// Gets the error that occurred while updating the item.  A null value means an error did not occur.
        /// </summary>
        public Exception Error { get { return error; } }

        /// <summary>
        /// Gets the results of the update attempt.
        /// </summary>
        public UpdateResults Results { get { return results; } }

        /// <summary>
        /// Gets which properties have been modified or created.
        /// </summary>
        public UpdateProperties Properties { get { return properties; } }

        /// <summary>
        /// Returns a string representation of the <see cref="UpdateResult{T}"/> object.
        /// </summary>
        /// <returns>A string representation of the <see cref="UpdateResult{T}"/> object.</returns>
        public override string ToString()
        {
            // Both branches read item.Name, and the failure branch also reads error.Message. Item
            // must be non-null, and so must error when success is false.
            if (success)
            {
                return String.Format("Success: {0}; {1}; {2} ({3})", results, properties, item.Name, item.GetType().Name);
            }
            else
            {
                return String.Format("Failed: {0}; {1} ({2})", error.Message, item.Name, item.GetType().Name);
            }
        }
    }
}
