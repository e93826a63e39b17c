/*
 * Holds the settings for merging template metadata into existing documents: whether the template
 * is kept, whether fields outside it are added, a default overwrite rule for single-value and for
 * multi-value fields, and per-field-name exceptions to each rule. The object round-trips through
 * XML. ReadXml and WriteXml wrap OnReadXmlProperties and OnWriteXmlProperties in an element named
 * after the runtime type. The reader takes the five scalar elements by position, in the order the
 * writer emits them, so the two methods must change together.
 */
using Obnevio.Serialization;
using System;
using System.Collections.Generic;
using System.Xml;

// Options for updating documents groups of Template Metadata
namespace Obnevio.BatchProcessor.ComponentModel
{
    // MetadataUpdateOptions
    public class MetadataUpdateOptions : ILfSerializable
    {
        // Specify behavior when metadata already exist
        public enum FieldOverwriteOptions
        {
            /// <summary>
            /// Values are written to XML by name and read back with Enum.Parse, so renaming a
            /// member stops previously saved settings from loading.
            /// </summary>
            Overwrite = 0,      // Overwrite with the new value 
            OverwriteOnlyNewValueNotEmpty = 1,  // Overwrite with the new value if the new value is not empty
            KeepOldValue = 2,   // Keep the old values
            KeepOldValueIfNotEmpty = 3, // Keep the old values if old value is not empty
            Append = 4
        }

        private bool addIndependentFields = false;
        private bool preserveTemplate = true;

        private bool useDefault = true;
        private FieldOverwriteOptions fieldOverwriteOptions = FieldOverwriteOptions.KeepOldValue;
        private FieldOverwriteOptions mvFieldOverwriteOptions = FieldOverwriteOptions.KeepOldValue;
        /// <summary>
        /// Both exception dictionaries are created here with the default case-sensitive string
        /// comparer. The property setters copy into these instances rather than keeping the
        /// caller's dictionary, while OnReadXmlProperties replaces them with fresh instances.
        /// </summary>
        private Dictionary<string, FieldOverwriteOptions> fieldExceptions = new Dictionary<string, FieldOverwriteOptions>();
        private Dictionary<string, FieldOverwriteOptions> mvFieldExceptions = new Dictionary<string, FieldOverwriteOptions>();
        // Constructor
        public MetadataUpdateOptions()
        {
            preserveTemplate = true;
            addIndependentFields = false;
            fieldOverwriteOptions = FieldOverwriteOptions.KeepOldValue;
            mvFieldOverwriteOptions = FieldOverwriteOptions.KeepOldValue;
            useDefault = true;
        }

        /// <summary>
        /// Unlike the other settings, useDefault is always true here, and both exception maps start
        /// empty.
        /// </summary>
        public MetadataUpdateOptions(
            bool template,
            bool addIndependent,
            FieldOverwriteOptions fieldOptions,
            FieldOverwriteOptions mvFieldOptions
        )
        {
            preserveTemplate = template;
            addIndependentFields = addIndependent;
            fieldOverwriteOptions = fieldOptions;
            mvFieldOverwriteOptions = mvFieldOptions;
            useDefault = true;
        }

        // Preserver template
        public bool PreserveTemplate
        {
            get
            {
                return preserveTemplate;
            }
            set
            {
                preserveTemplate = value;
            }
        }
        // Add fields independent of template of document
        public bool AddIndependentFields
        {
            get
            {
                return addIndependentFields;
            }
            set
            {
                addIndependentFields = value;
            }
        }
        // Use default
        public bool UseDefault
        {
            get
            {
                return useDefault;
            }
            set
            {
                useDefault = value;
            }
        }
        // Field overwrite options        
        public FieldOverwriteOptions FieldOptions
        {
            get
            {
                return fieldOverwriteOptions;
            }
            set
            {
                fieldOverwriteOptions = value;
            }
        }
        // MV Field overwrite options
        public FieldOverwriteOptions MVFieldOptions
        {
            get
            {
                return mvFieldOverwriteOptions;
            }
            set
            {
                mvFieldOverwriteOptions = value;
            }
        }
        // Field options exceptions
        public IDictionary<string, FieldOverwriteOptions> FieldExceptions
        {
            get
            {
                return fieldExceptions;
            }
            set
            {
                // The setter clears the map, then copies entries one by one. Assigning null leaves
                // the map empty instead of storing null, so the getter never returns null.
                fieldExceptions.Clear();
                if (value != null)
                {
                    foreach(string fieldName in value.Keys)
                    {
                        fieldExceptions[fieldName] = value[fieldName];
                    }
                }
            }
        }
        // MV Field options exceptions
        public IDictionary<string, FieldOverwriteOptions> MultiValueFieldExceptions
        {
            get
            {
                return mvFieldExceptions;
            }
            set
            {
                // Same copy-in behaviour as FieldExceptions, applied to the multi-value map.
                mvFieldExceptions.Clear();
                if (value != null)
                {
                    foreach (string fieldName in value.Keys)
                    {
                        mvFieldExceptions[fieldName] = value[fieldName];
                    }
                }
            }
        }

        // ILfSerializable
        public virtual void ReadXml(System.Xml.XmlReader reader, System.Version version, System.IServiceProvider provider)
        {
            // The wrapper element is named after the runtime type, so a subclass reads and writes
            // under its own name. If the reader is not on that element, no property is read and
            // the current values stay.
            String name = this.GetType().Name;
            if (reader.Name == name)
            {
                // Read moves past the wrapper's start tag onto its first child, where
                // OnReadXmlProperties expects to begin.
                reader.Read();
                OnReadXmlProperties(reader, version, provider);
            }
            // Consumes the wrapper's closing tag, leaving the reader on whatever follows it.
            if (reader.NodeType == XmlNodeType.EndElement)
                reader.ReadEndElement();
        }
        // ILfSerializable
        public virtual void WriteXml(System.Xml.XmlWriter writer, System.IServiceProvider provider)
        {
            String name = this.GetType().Name;
            writer.WriteStartElement(name);
            OnWriteXmlProperties(writer, provider);
            writer.WriteEndElement();
        }


        protected virtual void OnWriteXmlProperties(System.Xml.XmlWriter writer, System.IServiceProvider provider)
        {
            // bool.ToString yields "True"/"False", but ReadElementContentAsBoolean accepts only
            // the XML Schema forms such as "true" and "false". Lowercasing keeps the output
            // readable by OnReadXmlProperties.
            writer.WriteElementString("PreserveTemplate", this.preserveTemplate.ToString().ToLowerInvariant());
            writer.WriteElementString("AddIndependentFields", this.addIndependentFields.ToString().ToLowerInvariant());
            writer.WriteElementString("UseDefault", UseDefault.ToString().ToLowerInvariant());
            // Enum values are written by member name, for example "KeepOldValue", matching the
            // Enum.Parse calls in the reader.
            writer.WriteElementString("FieldOverwriteOptions", this.fieldOverwriteOptions.ToString());
            writer.WriteElementString("MVFieldOverwriteOptions", this.mvFieldOverwriteOptions.ToString());

            // The container element is written even with no entries, producing an empty element
            // that the reader handles through its IsEmptyElement branch.
            writer.WriteStartElement("FieldOverwriteExceptions");
            if (this.fieldExceptions != null) {
                foreach (KeyValuePair<string, FieldOverwriteOptions> fieldOptions in this.fieldExceptions)
                {
                    writer.WriteStartElement("Field");
                    writer.WriteElementString("Name", fieldOptions.Key);
                    writer.WriteElementString("FieldOverwriteOptions", fieldOptions.Value.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            writer.WriteStartElement("MVFieldOverwriteExceptions");
            if (this.mvFieldExceptions != null) {
                foreach (KeyValuePair<string, FieldOverwriteOptions> fieldOptions in this.mvFieldExceptions)
                {
                    writer.WriteStartElement("Field");
                    writer.WriteElementString("Name", fieldOptions.Key);
                    // In the multi-value list, each Field's value element is named
                    // MVFieldOverwriteOptions rather than FieldOverwriteOptions. The reader asks
                    // for exactly these names, so they must stay paired.
                    writer.WriteElementString("MVFieldOverwriteOptions", fieldOptions.Value.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        protected virtual void OnReadXmlProperties(System.Xml.XmlReader reader, System.Version version, System.IServiceProvider provider)
        {
            // When the current element is empty, the method steps over it and returns without
            // assigning anything, so every setting keeps its prior value.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            // Each ReadElementContentAs call reads the current element's text and moves to the
            // next sibling. Only position decides which field is set; element names are not
            // checked. An undefined enum name makes Enum.Parse throw.
            this.preserveTemplate = reader.ReadElementContentAsBoolean();
            this.addIndependentFields = reader.ReadElementContentAsBoolean();
            this.UseDefault = reader.ReadElementContentAsBoolean();
            this.fieldOverwriteOptions = (FieldOverwriteOptions)Enum.Parse(typeof(FieldOverwriteOptions), reader.ReadElementContentAsString());
            this.mvFieldOverwriteOptions = (FieldOverwriteOptions)Enum.Parse(typeof(FieldOverwriteOptions), reader.ReadElementContentAsString());

            // The map is replaced before the presence check. If the FieldOverwriteExceptions
            // element is absent, the object ends up with no exceptions rather than keeping earlier
            // ones.
            this.fieldExceptions = new Dictionary<string, FieldOverwriteOptions>();
            if (reader.IsStartElement("FieldOverwriteExceptions"))
            {
                if (reader.IsEmptyElement)
                    reader.Read();
                else
                {
                    reader.ReadStartElement("FieldOverwriteExceptions");
                    while (reader.IsStartElement("Field"))
                    {
                        reader.ReadStartElement("Field");
                        // ReadElementString with a name throws XmlException if the current element
                        // has a different name, so Name must come before the value element inside
                        // each Field.
                        string fieldName = reader.ReadElementString("Name");
                        FieldOverwriteOptions fieldOptions = (FieldOverwriteOptions)Enum.Parse(typeof(FieldOverwriteOptions), reader.ReadElementString("FieldOverwriteOptions"));
                        // Closes the Field element so the loop's IsStartElement check sees the
                        // next Field or the container's end tag.
                        reader.ReadEndElement();
                        // Add throws on a repeated field name, unlike the property setter, which
                        // lets a later entry win.
                        this.fieldExceptions.Add(fieldName, fieldOptions);
                    }
                    // Closes FieldOverwriteExceptions, leaving the reader on the multi-value
                    // container if one is present.
                    reader.ReadEndElement();
                }
            }
            // As with the single-value map, a missing MVFieldOverwriteExceptions element yields an
            // empty map.
            this.mvFieldExceptions = new Dictionary<string, FieldOverwriteOptions>();
            if (reader.IsStartElement("MVFieldOverwriteExceptions"))
            {
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    // Returning here skips the loop and the final ReadEndElement, which an empty
                    // element does not have.
                    return;
                }
                reader.ReadStartElement("MVFieldOverwriteExceptions");
                while (reader.IsStartElement("Field"))
                {
                    reader.ReadStartElement("Field");
                    string fieldName = reader.ReadElementString("Name");
                    // The value element here must be named MVFieldOverwriteOptions, the name
                    // OnWriteXmlProperties uses for multi-value entries.
                    FieldOverwriteOptions fieldOptions = (FieldOverwriteOptions)Enum.Parse(typeof(FieldOverwriteOptions), reader.ReadElementString("MVFieldOverwriteOptions"));
                    reader.ReadEndElement();
                    this.mvFieldExceptions.Add(fieldName, fieldOptions);
                }
                reader.ReadEndElement();
            }
        }
    }
}
