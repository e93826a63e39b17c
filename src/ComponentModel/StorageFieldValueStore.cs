/*
 * Reads stored field values from XML, decoding BinaryData from Base64 and passing other types to
 * the base reader, then converting their text to invariant form unless it already is or the type
 * is Blob, Long or String.
 */
using System;
using Obnevio.Serialization;
using System.Xml;
using Obnevio.ComponentModel;
using Obnevio.BatchProcessor.Properties;

namespace Obnevio.BatchProcessor.ComponentModel
{
    public class StorageFieldValueStore : FieldValueStore
    {
        public StorageFieldValueStore()
            : base()
        { }

        protected override object ReadFieldDataReadFromXml(XmlReader reader,
            string invariantFieldName, FieldType fieldType, bool dataIsInvariant)
        {
            switch (fieldType)
            {
                // make sure to properly decode binary data
                case FieldType.BinaryData:
                    // Consumes the whole element here, so the base reader never sees binary
                    // fields.
                    return Convert.FromBase64String(reader.ReadElementContentAsString());
                default:
                    break;
            }

            // Always passes false to the base and decides invariance here; the as cast yields null
            // if the base returns a non-string.
            string invariantData = base.ReadFieldDataReadFromXml(reader, invariantFieldName, fieldType, false) as string;
            if (dataIsInvariant || fieldType == FieldType.Blob || fieldType == FieldType.Long || fieldType == FieldType.String)
            {
                return invariantData;
            }
            else
            {
                return ConvertLocalFieldDataToInvariant(invariantData, fieldType);
            }
        }
    }
}
