using System.Collections.Generic;
using Obnevio.ComponentModel;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    /// <summary>
    /// Interface for field validator
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IFieldValidator
    {
        /// <summary>
        /// Validate field.
        /// </summary>
        /// <param name="field">The field used for validation.</param>
        /// <param name="value">The value to be validated.</param>
        /// <param name="errors">The errors in validation of the field</param>
        /// <param name="listValues">The list containing the list values.</param>
        /// <returns></returns>
        [System.CLSCompliant(false)]
        bool ValidateField(FieldProperties field, object[] value, List<FieldValidationError> errors, Dictionary<int, IReadOnlyList<string>> listValues = null);
    }
}
