/*
 * Supplies base field-factory behavior: every requested template field is a new blank
 * FieldProperties whatever the type, and every masked value is accepted.
 */
using System;
using Obnevio.ComponentModel;
using Obnevio.BatchProcessor.Detail;

namespace Obnevio.BatchProcessor.ComponentModel
{
    public class DefaultFieldFactory : IFieldFactory
    {
        /// <summary>
        /// Creates a template field.
        /// </summary>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        [CLSCompliant(false)]
        public virtual FieldProperties CreateTemplateField(FieldType fieldType)
        {
            return new FieldProperties();
        }

        /// <summary>
        /// Returns true for any field and value, null included.
        /// </summary>
        public virtual bool ValidateMaskedField(FieldProperties field, string value)
        {
            return true;
        }
    }
}
