using System.Collections.Generic;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// A validation related to a connection trustee provider
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ConnectionValidationResult<T> where T : ObnevioItemProperties
    {
        /// <summary>
        /// This flag starts false, so a result counts as invalid until IsValid is set.
        /// </summary>
        private bool valid;
        private List<string> validationErrors = new List<string>();
        private T item;

        /// <summary>
        /// Create a new instance of a connection validation result.
        /// </summary>
        /// <param name="item"></param>
        public ConnectionValidationResult(T item)
        {
            this.item = item;
        }

        /// <summary>
        /// Gets or sets if the validation result is valid.
        /// </summary>
        public bool IsValid
        {
            get { return valid; }
            set { valid = value; }
        }

        /// <summary>
        /// Gets the error messages associated with the validation result.
        /// </summary>
        public IList<string> ErrorMessages
        {
            // Returns the live list, and callers add messages to it directly. Nothing links
            // IsValid to how many messages there are.
            get { return validationErrors; }
        }
    }
}
