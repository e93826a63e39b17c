namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Interface for field factory
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IFieldFactory
    {
        /// <summary>
        /// Create template field
        /// </summary>
        /// <param name="fieldType">type</param>
        [System.CLSCompliant(false)]
        FieldProperties CreateTemplateField(Obnevio.ComponentModel.FieldType fieldType);

        /// <summary>
        /// Validate masked field.
        /// </summary>
        /// <param name="field">The field used for validation.</param>
        /// <param name="value">The value to be validated.</param>
        /// <returns></returns>
        bool ValidateMaskedField(FieldProperties field, string value);
    }
}
