/*
 * An embedded-object annotation holding a position, a MIME type, a file name and two optional byte
 * payloads: an icon and the file data. SaveProperties writes the base properties, then four
 * attributes, then an Icon element and a Data element. Each element carries Base64 text, or an
 * IsNil="1" flag when its array is null. Both LoadProperties overloads read this layout back, one
 * through an XmlReader and one through IBPXMLMarkup. When the Base64 text is malformed, they keep
 * the array the object already had.
 */
using BPINTERFACES81Lib;
using Obnevio.BatchProcessor.Xml;
using Obnevio.Serialization;
using System;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    public class AttachmentAnnotation : Annotation
    {
        /// <summary>
        /// Left and Top coordinates, saved and loaded as the Left and Top attributes.
        /// </summary>
        public int X;
        public int Y;
        public string MimeType;
        public byte[] Icon;
        public int IconLength;
        public byte[] Data;
        /// <summary>
        /// Byte count of Data. The loaders set it from the decoded array, but SaveProperties does
        /// not write it.
        /// </summary>
        public int DataLength;
        public string Filename;

        public AttachmentAnnotation()
        {
            this.Icon = (byte[])null;
            this.Data = (byte[])null;
            this.DataLength = 0;
            this.IconLength = 0;
            this.AnnotationType = BPAnnotationTypeEx.BPAnnTypeEx_EmbeddedObjectNote;
        }

        [CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);
            writer.WriteAttribute("Left", Convert.ToString(this.X));
            writer.WriteAttribute("Top", Convert.ToString(this.Y));
            writer.WriteAttribute("MimeType", this.MimeType);
            writer.WriteAttribute("Filename", this.Filename);
            // A null icon is still written as an element, empty and flagged IsNil="1", so a reader
            // always meets an Icon element before Data.
            if (this.Icon == null)
            {
                writer.WriteStartElement("Icon", "");
                writer.WriteAttribute("IsNil", "1");
            }
            else
                writer.WriteStartElement("Icon", Convert.ToBase64String(this.Icon));
            writer.WriteEndElement();
            if (this.Data == null)
            {
                writer.WriteStartElement("Data", "");
                writer.WriteAttribute("IsNil", "1");
            }
            else
            {
                // Unlike the icon, Data is Base64-encoded with a line break every 76 characters.
                // Convert.FromBase64String ignores that whitespace when the text is read back.
                string str = Convert.ToBase64String(this.Data, Base64FormattingOptions.InsertLineBreaks);
                writer.WriteStartElement("Data", str);
            }
            writer.WriteEndElement();
        }

        protected internal override void LoadProperties(XmlReader reader)
        {
            base.LoadProperties(reader);
            this.X = Convert.ToInt32(reader.GetAttribute("Left"));
            this.Y = Convert.ToInt32(reader.GetAttribute("Top"));
            this.MimeType = reader.GetAttribute("MimeType");
            this.Filename = reader.GetAttribute("Filename");
            // ReadToDescendant moves from the annotation element down to its Icon child. An icon
            // flagged nil leaves Icon untouched.
            if (reader.ReadToDescendant("Icon") && reader.GetAttribute("IsNil") != "1")
            {
                string input = reader.ReadElementContentAsString();
                // Keeps text only up to the last '=' padding and drops anything after it; text
                // with no '=' (no padding) is kept whole.
                int num = input.LastIndexOf("=");
                // For example, if the last '=' is at index 7, Substring(0, 8) keeps the first
                // eight characters for decoding.
                string s = num < 0 ? input : input.Substring(0, num + 1);
                // A malformed string raises FormatException, which is swallowed, so Icon keeps the
                // value it had before loading.
                try
                {
                    this.Icon = Convert.FromBase64String(s);
                }
                catch (FormatException)
                {
                }
            }
            // After a non-nil icon is read, ReadElementContentAsString has already moved past it,
            // possibly onto Data. Otherwise the reader still sits on Icon, so ReadToNextSibling is
            // used to reach Data. Loading stops when no Data element is found or it is flagged
            // nil.
            if (!(reader.Name == "Data") && !reader.ReadToNextSibling("Data") || !(reader.GetAttribute("IsNil") != "1"))
                return;
            string s1 = reader.ReadElementContentAsString();
            try
            {
                // DataLength is updated only when decoding succeeds. Malformed text leaves both
                // Data and DataLength as they were.
                this.Data = Convert.FromBase64String(s1);
                this.DataLength = this.Data.Length;
            }
            catch (FormatException)
            {
            }
        }

        [CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);
            this.X = Convert.ToInt32(reader.ReadAttribute("Left"));
            this.Y = Convert.ToInt32(reader.ReadAttribute("Top"));
            this.MimeType = reader.ReadAttribute("MimeType");
            this.Filename = reader.ReadAttribute("Filename");
            // Reads the same layout as the XmlReader overload, using FindElement and ReadData on
            // the markup reader. The padding trim and the swallowed FormatException behave the
            // same way.
            if (reader.FindElement("Icon") && reader.ReadAttribute("IsNil") != "1")
            {
                string input = reader.ReadData();
                int num = input.LastIndexOf("=");
                string s = num < 0 ? input : input.Substring(0, num + 1);
                try
                {
                    this.Icon = Convert.FromBase64String(s);
                }
                catch (FormatException)
                {
                }
            }
            if (!reader.FindElement("Data") || !(reader.ReadAttribute("IsNil") != "1"))
                return;
            string s1 = reader.ReadData();
            try
            {
                this.Data = Convert.FromBase64String(s1);
                this.DataLength = this.Data.Length;
            }
            catch (FormatException)
            {
            }
        }
    }
}
