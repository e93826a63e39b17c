/*
 * Supplies template field settings and checks a value against a field's mask. It copies the
 * field's type, size and pattern onto a temporary COM template field and lets that field run the
 * match.
 */
namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    using LFSO110Lib;
    using Obnevio.TemplateManager.WebService;
    using System;
    using System.Drawing;

    internal class Lfso90FieldFactory : IFieldFactory
    {
        /// <summary>
        /// The requested field type is ignored, and each call returns a new default
        /// FieldProperties.
        /// </summary>
        public FieldProperties CreateTemplateField(Obnevio.ComponentModel.FieldType fieldType)
        {
            return new FieldProperties();
        }

        public bool ValidateMaskedField(FieldProperties field, string value)
        {
            // A new template field is built on each call, so no settings carry over from one check
            // to the next.
            LFTemplateField testField = new LFTemplateFieldClass();

            // Fields other than aliased or masked text have no pattern to check, so they pass as
            // valid.
            bool valid = true;
            if (field.Type == Obnevio.ComponentModel.FieldType.AliasedText || field.Type == Obnevio.ComponentModel.FieldType.MaskedText)
            {
                if (field.Type == Obnevio.ComponentModel.FieldType.AliasedText)
                {
                    testField.Type = Field_Type.AliasedText;
                }
                else if (field.Type == Obnevio.ComponentModel.FieldType.MaskedText)
                {
                    testField.Type = Field_Type.MaskedText;
                }

                testField.Size = field.Size;
                testField.Regex = field.Regex;
                valid = testField.ValidateRegex(value);
            }

            return valid;
        }
    }
}
