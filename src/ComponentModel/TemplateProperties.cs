using System;
using System.Collections.Generic;
using System.Xml;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Defines the template properties
    /// </summary>
    public class TemplateProperties : ObnevioItemProperties
    {
        private bool isInitialized;
        private bool isReadOnly;
        /// <summary>
        /// The default name comes from resources and is shared by every instance.
        /// </summary>
        private static string noTemplateName = Obnevio.BatchProcessor.Properties.Resources.NoTemplateName;
        private List<FieldProperties> fields = new List<FieldProperties>();

        /// <summary>
        /// Create a new instance of a template
        /// </summary>
        public TemplateProperties()
            : base()
        {
            // Every new template starts as the empty template, because IsEmptyTemplate tests for
            // Id -1.
            Name = noTemplateName;
            Id = -1;
        }

        /// <summary>
        /// Gets a value representing if the current template is the empty template.
        /// </summary>
        public bool IsEmptyTemplate
        {
            // Only the Id is tested. Any template with Id -1 is the empty template, whatever its
            // Name.
            get { return Id == -1; }
        }

        /// <summary>
        /// Gets or sets the display name for the template.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name of the template's default field.
        /// </summary>
        public string DefaultFieldName { get; set; }

        /// <summary>
        /// The names of the fields that the template itself requires.
        /// </summary>
        public List<string> TemplateRequiredFields { get; } = new List<string>();

        /// <summary>
        /// Takes the fields of the given template, and whether it was initialized.
        /// </summary>
        public void AssignFields(TemplateProperties template)
        {
            Fields = template.Fields;
            isInitialized = template.isInitialized;
        }

        /// <summary>
        /// Gets or sets if the template is read only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }

        /// <summary>
        /// Gets if the template is initialized.
        /// </summary>
        public bool IsInitialized
        {
            // Having any fields counts as initialized, even for the empty template or with the
            // flag false. The flag alone counts only when Id is not -1. For example, Id -1 with
            // the flag true and no fields gives false. The setter only stores the flag.
            get { return (!IsEmptyTemplate && isInitialized) || fields.Count > 0; }
            set { isInitialized = value; }
        }

        /// <summary>
        /// The list of fields associated with the document if any.
        /// </summary>
        public IList<FieldProperties> Fields
        {
            get { return fields; }
            // The setter copies the given sequence into a new list, so later changes to the
            // argument are not seen. The getter returns the live list.
            set { fields = new List<FieldProperties>(value); }
        }

        /// <summary>
        /// Accesses the indicated FieldProperties object
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public FieldProperties this[int index]
        {
            get { return fields[index]; }
            set { fields[index] = value; }
        }

        /// <summary>
        /// Gets the number of fields in the template.
        /// </summary>
        public int Count
        {
            get { return fields.Count; }
        }

        /// <summary>
        /// Gets the field with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public FieldProperties GetFieldByName(string name)
        {
            // Returns the first field whose name matches exactly and case-sensitively, or null
            // when none does.
            foreach (FieldProperties field in fields)
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the fields of the template into the TemplateProperties from the reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        /// <param name="provider"></param>
        protected override void ReadXmlProperties(XmlReader reader, System.Version version, System.IServiceProvider provider)
        {
            if (fields == null)
                fields = new List<FieldProperties>();

            // The Fields element is optional. When the reader is elsewhere, only the base
            // properties are read.
            if (reader.Name == "Fields")
            {
                reader.Read();
                while (reader.Name == "Field")
                {
                    // Each Field element carries the assembly-qualified type name that
                    // WriteXmlProperties wrote. That name is used to recreate the concrete
                    // FieldProperties subclass.
                    Type fieldType = TypeGetter.GetType(reader.GetAttribute("Type"));
                    if (fieldType != null)
                    {
                        reader.Read();
                        // A type that does not derive from FieldProperties gives null here, and no
                        // field is added.
                        FieldProperties field = Activator.CreateInstance(fieldType) as FieldProperties;
                        if (field != null)
                        {
                            field.ReadXml(reader, version, provider);
                            fields.Add(field);
                        }
                        reader.ReadEndElement();
                    }
                    else
                        reader.Skip();
                }

                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    reader.ReadEndElement();
                }
            }

            // Base properties are read after Fields, the same order in which WriteXmlProperties
            // writes them.
            base.ReadXmlProperties(reader, version, provider);
        }

        /// <summary>
        /// Writes the xml representing the template's current state.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="provider"></param>
        protected override void WriteXmlProperties(XmlWriter writer, System.IServiceProvider provider)
        {
            // The Fields element is written even when there are no fields, and always before the
            // base properties.
            writer.WriteStartElement("Fields");
            foreach (FieldProperties field in fields)
            {
                Type type = field.GetType();
                writer.WriteStartElement("Field");
                writer.WriteAttributeString("Type", type.AssemblyQualifiedName);
                field.WriteXml(writer, provider);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            base.WriteXmlProperties(writer, provider);
        }

        /// <summary>
        /// Determines if the template contains a particular field.
        /// </summary>
        /// <param name="fieldName">The name of the field.</param>
        /// <returns>True if this template contains a field with the given name, otherwise false.</returns>
        public bool ContainsField(string fieldName)
        {
            // Check if field exists
            foreach (var field in Fields)
            {
                // Uses the same exact, case-sensitive name match as GetFieldByName.
                if (field.Name == fieldName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the template contains a field that belongs to a form.
        /// </summary>
        /// <returns></returns>
        public bool ContainsFormFields()
        {
            foreach (var field in Fields)
            {
                if (field.IsFormField)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Constructs and returns a copy of the template properties.
        /// </summary>
        /// <returns></returns>
        public TemplateProperties Clone()
        {
            // The constructor's defaults are replaced by this template's Name and Id. The private
            // flags are copied directly, so IsInitialized on the copy is computed the same way.
            TemplateProperties newTemplate = new TemplateProperties();
            newTemplate.Name = Name;
            newTemplate.Id = Id;
            newTemplate.isInitialized = isInitialized;
            newTemplate.isReadOnly = isReadOnly;
            foreach (var field in fields)
            {
                // Each field is copied through its own Clone, so the copy does not share the list
                // with this template.
                newTemplate.fields.Add(field.Clone());
            }
            return newTemplate;
        }

        /// <summary>
        /// Returns a string representation of the TemplateProperties object.
        /// </summary>
        /// <returns>A string representation of the TemplateProperties object.</returns>
        public override string ToString()
        {
            // When DisplayName is null or empty, the base representation is returned instead.
            if (!String.IsNullOrEmpty(DisplayName))
            {
                return DisplayName;
            }
            else
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Determines if the two templates being compared are equivalent.
        /// </summary>
        /// <param name="template1"></param>
        /// <param name="template2"></param>
        /// <returns></returns>
        public static bool TemplatesAreEquivalent(object template1, object template2)
        {
            // Only Names are compared, with ordinal equality, and Ids are ignored. Null or
            // anything that is not a TemplateProperties counts as a null name. So two such
            // arguments are equivalent, while (null, a template named "x") is not.
            string template1Name = null;
            if (template1 != null && template1 is TemplateProperties)
            {
                template1Name = ((TemplateProperties)template1).Name;
            }

            string template2Name = null;
            if (template2 != null && template2 is TemplateProperties)
            {
                template2Name = ((TemplateProperties)template2).Name;
            }

            return template1Name == template2Name;
        }

        /// <summary>
        /// Helper method to create a new template while specifying all required properties.
        /// This method ensures that the options dialog will refresh properly after it is created
        /// or modified.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public static TemplateProperties Create(int id, string name, string displayName = null)
        {
            // The object initializer runs after the constructor, so id and name replace the
            // empty-template defaults. Passing id -1 still produces an empty template.
            return new TemplateProperties()
            {
                Id = id,
                Name = name,
                DisplayName = displayName
            };
        }
    }
}
