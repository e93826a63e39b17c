/*
 * A single verification mark made of an id, a reason and a status. It is stored as one
 * ValidationMark element with Id, Reason and Status attributes. The internal constructor builds a
 * mark directly from a reader, which FieldVerificationMarkMap uses while reading a ValidationMarks
 * list.
 */
using Obnevio.Serialization;
using System;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    public class FieldVerificationMark
    {
        private string markId;
        private string reason;
        private FieldVerificationStatus status;

        /// <summary>
        /// The reason defaults to an empty string.
        /// </summary>
        public FieldVerificationMark(string markId, FieldVerificationStatus status)
        {
            this.markId = markId;
            this.status = status;
            this.reason = string.Empty;
        }

        public FieldVerificationMark(string markId, string reason, FieldVerificationStatus status)
        {
            this.markId = markId;
            this.reason = reason;
            this.status = status;
        }

        internal FieldVerificationMark(XmlReader reader, Version version, IServiceProvider provider)
        {
            this.ReadXml(reader, version, provider);
        }

        public string Reason
        {
            get => this.reason;
            set => this.reason = value;
        }

        public string MarkId
        {
            get => this.markId;
            set => this.markId = value;
        }

        public FieldVerificationStatus Status
        {
            get => this.status;
            set => this.status = value;
        }

        public void WriteXml(XmlWriter writer, IServiceProvider provider)
        {
            writer.WriteStartElement("ValidationMark");
            writer.WriteAttributeString("Id", this.markId);
            writer.WriteAttributeString("Reason", this.reason);
            // Status is written by its enum name and parsed back with Enum.Parse in ReadXml.
            writer.WriteAttributeString("Status", this.status.ToString());
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            // If the reader is not on a ValidationMark element, nothing is read and the reader
            // does not move, so every field keeps its value.
            if (!(reader.Name == "ValidationMark"))
                return;
            this.markId = reader.GetAttribute("Id");
            this.reason = reader.GetAttribute("Reason");
            this.status = (FieldVerificationStatus)Enum.Parse(typeof(FieldVerificationStatus), reader.GetAttribute("Status"));
            // Moves past the mark element. This assumes the element has no content, which matches
            // the empty element WriteXml produces.
            reader.Read();
        }
    }
}
