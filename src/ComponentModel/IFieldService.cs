namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Provides information about fields.
    /// </summary>
    public interface IFieldService
    {
        /// <summary>
        /// Gets the security of a field.
        /// </summary>
        /// <param name="fieldName">The field name.</param>
        /// <returns>The field security.</returns>
        Obnevio.ComponentModel.FieldSecurity GetFieldSecurity(string fieldName);

        /// <summary>
        /// Gets the type of a field.
        /// </summary>
        /// <param name="fieldName">The field name.</param>
        /// <returns>The field type.</returns>
        Obnevio.ComponentModel.FieldType GetFieldType(string fieldName);
    }
}
