using System;
using System.Xml;
using System.ComponentModel;
using System.IO;
using System.Drawing.Design;
using Obnevio.BatchProcessor.Utils;

namespace Obnevio.BatchProcessor.ComponentModel
{    
    /// <summary>
    /// Represents the proterties of a folder to be imported into a Obnevio repository.
    /// </summary>
    [TypeConverterAttribute(typeof(ExpandableObjectConverter))]
    [EditorAttribute(typeof(Obnevio.BatchProcessor.UI.EntryPropertiesUITypeEditor), typeof(UITypeEditor))]
    [XmlDiskStoreObject(1)]
    public class FolderProperties : EntryProperties
    {
        #region public methods

        /// <summary>
        /// Reads the xml.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="version">The version.</param>
        /// <param name="provider">The provider.</param>
        public override void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            // Only a Folder element is read; on any other element the reader is left where it was.
            if (reader.Name != "Folder")
            {
                return;
            }
            // An empty Folder element has no end tag. One Read moves past it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            int depth = reader.Depth;
            // Reading continues until the reader leaves the Folder subtree, and the last Read moves
            // past its end tag. Unknown child elements are passed over. The child readers move past
            // the elements they read, so no Read follows them.
            reader.Read();
            while (reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Path")
                    {
                        // The Path element becomes the item Name.
                        this.Name = reader.ReadElementContentAsString();
                    }
                    else if (reader.Name == "Volume")
                    {
                        // The child readers consume their own elements from the shared reader.
                        this.Volume.ReadXml(reader, version, provider);
                    }
                    else if (reader.Name == "TemplateProperties")
                    {
                        this.Template.ReadXml(reader, version, provider);
                    }
                    else if (reader.Name == "Tags")
                    {
                        this.TagValues.ReadXml(reader, version, provider);
                    }
                    else if (reader.Name == "Fields")
                    {
                        this.FieldValues.ReadXml(reader, version, provider);
                    }
                    else
                        reader.Read();
                }
                else
                    reader.Read();
            }
            reader.Read();
        }
        #endregion

    }
}
