using Obnevio.Serialization;
using System;
using System.ComponentModel;
using System.Xml;

// Options for updating documents groups of Page properties
namespace Obnevio.BatchProcessor.ComponentModel
{
    // Options for updating documents groups of Page Properties
    public class UpdatePageOptions : ILfSerializable
    {
        // Specify behavior when there are existing pages
        public enum MergeAction
        {
            Append = 0, // Append pages after the existing pages
            Prepend = 1,    // Prepend pages before the existing pages
            Replace = 2     // Replace existing pages
        }
        private bool storePages;
        private MergeAction mergeAction;
        private bool overwriteImage;
        private bool overwriteText;
        private bool overwriteAnnot;
        private string pageRange = String.Empty;
        private bool useDefault;

        // Constructor
        public UpdatePageOptions()
        {
            // Defaults: store pages, append after existing pages, overwrite image, text and
            // annotations, empty range, use defaults.
            storePages = true;
            mergeAction = UpdatePageOptions.MergeAction.Append;
            overwriteImage = true;
            overwriteText = true;
            overwriteAnnot = true;
            pageRange = String.Empty;
            useDefault = true;
        }
        public UpdatePageOptions(
            bool page,
            MergeAction merge,          // Specify behavior when there are existing pages, append, prepend or replace
            bool image,                 // Overwrite images if true, otherwise keep old image
            bool text,                  // Overwrite text if true, otherwise keep old text
            bool annot,                 // Overwrite annotations if true, otherwise keep old annotations
            string range
            )
        {
            storePages = page;
            mergeAction = merge;
            overwriteImage = image;
            overwriteText = text;
            overwriteAnnot = annot;
            // Range is stored as given, including null; a null range is written as an empty
            // element by WriteElementString.
            pageRange = range;
            useDefault = true;
        }

        // Store pages if true
        [Browsable(false)]
        public bool StorePages
        {
            get
            {
                return storePages;
            }
            set
            {
                storePages = value;
            }
        }
        // Specify behavior when there are existing pages, append, prepend or replace
        public MergeAction PagesMergeAction
        {
            get
            {
                return mergeAction;
            }
            set
            {
                mergeAction = value;
            }
        }
        // Overwrite image if true
        [Browsable(false)]
        public bool StorePageImage
        {
            get
            {
                // Property names differ from field names (StorePageImage reads overwriteImage);
                // the XML uses the property names.
                return overwriteImage;
            }
            set
            {
                overwriteImage = value;
            }
        }
        // Overwrite pages text if true
        public bool StorePageText
        {
            get
            {
                return overwriteText;
            }
            set
            {
                overwriteText = value;
            }
        }
        // Overwrite page annotations if true
        public bool StoreAnnotations
        {
            get
            {
                return overwriteAnnot;
            }
            set
            {
                overwriteAnnot = value;
            }
        }

        // Range of pages affected by the update, default: all pages
        public string PageRange
        {
            get
            {
                return pageRange;
            }
            set
            {
                pageRange = value;
            }
        }
        // Use default option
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

        // ILfSerializable
        public virtual void ReadXml(System.Xml.XmlReader reader, System.Version version, System.IServiceProvider provider)
        {
            // The element name is the runtime type name, so subclasses serialize under their own
            // name; a reader on another element skips property reading.
            String name = this.GetType().Name;
            if (reader.Name == name)
            {
                reader.Read();
                OnReadXmlProperties(reader, version, provider);
            }
            // Consumes the wrapper's end tag so the caller resumes after this object.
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
            // Booleans are lowercased because ReadElementContentAsBoolean does not accept
            // "True"/"False".
            writer.WriteElementString("StorePages", this.StorePages.ToString().ToLowerInvariant());
            // The merge action is written by name, so renaming a MergeAction member breaks files
            // saved earlier.
            writer.WriteElementString("PageMergeAction", this.PagesMergeAction.ToString());
            writer.WriteElementString("StorePageImage", this.StorePageImage.ToString().ToLowerInvariant());
            writer.WriteElementString("StorePageText", this.StorePageText.ToString().ToLowerInvariant());
            writer.WriteElementString("StoreAnnotations", this.StoreAnnotations.ToString().ToLowerInvariant());
            writer.WriteElementString("PageRange", this.PageRange);
            writer.WriteElementString("UseDefault", this.UseDefault.ToString().ToLowerInvariant());
        }
        /// <summary>
        /// Elements are read positionally in the write order, without checking names; both methods
        /// must change together.
        /// </summary>
        protected virtual void OnReadXmlProperties(System.Xml.XmlReader reader, System.Version version, System.IServiceProvider provider)
        {
            // An empty wrapper keeps all current values.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            this.StorePages = reader.ReadElementContentAsBoolean();
            // An unknown action name makes Enum.Parse throw and aborts the load.
            this.PagesMergeAction = (MergeAction)Enum.Parse(typeof(MergeAction), reader.ReadElementContentAsString());
            this.StorePageImage = reader.ReadElementContentAsBoolean();
            this.StorePageText = reader.ReadElementContentAsBoolean();
            this.StoreAnnotations = reader.ReadElementContentAsBoolean();
            // An empty PageRange element reads back as an empty string, never null.
            this.PageRange = reader.ReadElementContentAsString();
            this.UseDefault = reader.ReadElementContentAsBoolean();
        }
    }
}
