/*
 * A bitmap annotation that adds a rotation and a raw image byte array to the textbox annotation it
 * derives from. SaveProperties writes the base properties, a numeric Rotation attribute, and a
 * Data element holding either Base64 text or an IsNil flag. The two LoadProperties overloads read
 * these back through an XmlReader or through the IBPXMLMarkup reader.
 */
using BPINTERFACES81Lib;
using Obnevio.BatchProcessor.Xml;
using Obnevio.Serialization;
using System;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    public class BitmapAnnotation : TextboxAnnotation
    {
        private byte[] data;
        public int DataLength;
        [CLSCompliant(false)]
        public BPRotation Rotation;

        public BitmapAnnotation()
        {
            this.Rotation = BPRotation.BPRotNone;
            this.DataLength = 0;
            this.AnnotationType = BPAnnotationTypeEx.BPAnnTypeEx_Bitmap;
        }

        /// <summary>
        /// Setting a non-null array also sets DataLength to its length. Assigning null keeps the
        /// previous DataLength.
        /// </summary>
        public byte[] Data
        {
            get => this.data;
            set
            {
                this.data = value;
                if (this.data == null)
                    return;
                this.DataLength = value.Length;
            }
        }

        [CLSCompliant(false)]
        protected internal override void SaveProperties(IBPXMLMarkup writer)
        {
            base.SaveProperties(writer);
            // Rotation is stored as its integer value. Enum.Parse accepts that numeric string when
            // loading.
            writer.WriteAttribute("Rotation", Convert.ToString((int)this.Rotation));
            if (this.Data == null)
            {
                writer.WriteStartElement("Data", "");
                writer.WriteAttribute("IsNil", "1");
            }
            else
                writer.WriteStartElement("Data", Convert.ToBase64String(this.Data));
            writer.WriteEndElement();
        }

        protected internal override void LoadProperties(XmlReader reader)
        {
            base.LoadProperties(reader);
            // A missing Rotation attribute makes Enum.Parse throw, because GetAttribute returns
            // null for it.
            this.Rotation = (BPRotation)Enum.Parse(typeof(BPRotation), reader.GetAttribute("Rotation"));
            if (!reader.ReadToDescendant("Data") || !(reader.GetAttribute("IsNil") != "1"))
                return;
            string input = reader.ReadElementContentAsString();
            // Assigning through the Data property keeps DataLength in step. A FormatException is
            // swallowed and leaves both values unchanged.
            try
            {
                this.Data = Convert.FromBase64String(input);
            }
            catch (FormatException)
            {
            }
        }

        [CLSCompliant(false)]
        protected internal override void LoadProperties(IBPXMLMarkup reader)
        {
            base.LoadProperties(reader);
            this.Rotation = (BPRotation)Enum.Parse(typeof(BPRotation), reader.ReadAttribute("Rotation"));
            if (!reader.FindElement("Data") || !(reader.ReadAttribute("IsNil") != "1"))
                return;
            string input = reader.ReadData();
            try
            {
                this.Data = Convert.FromBase64String(input);
            }
            catch (FormatException)
            {
            }
        }
    }
}
