using System;
using System.Xml;
using System.IO;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Defines the properties for the signatures
    /// </summary>
    public class SignatureProperties
    {
        public const string XmlElementName = "Signature";

        /// <summary>
        /// Gets or sets the signature's thumbprint
        /// </summary>
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the signature's reason
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Gets or sets the signature's image
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// gets or sets the signature's mime type
        /// </summary>
        public string ImageMimeType { get; set; }

        /// <summary>
        /// Writes the signature's xml
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);
            writer.WriteElementString("Reason", Reason);
            writer.WriteElementString("Thumbprint", Thumbprint);
            // Image and ImageMimeType are written together or not at all. ReadXml reads the mime
            // type only after it finds an Image element.
            if (Image != null)
            {
                writer.WriteElementString("Image", Convert.ToBase64String(Image));
                writer.WriteElementString("ImageMimeType", ImageMimeType);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the signature's xml
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // When the reader is not on a Signature element, nothing is read and the reader is not
            // moved.
            if (reader.Name == XmlElementName)
            {
                // ReadOuterXml consumes the whole Signature element and moves the outer reader
                // past it. The copied text is then parsed with a separate reader that skips
                // whitespace.
                string signXml = reader.ReadOuterXml().Trim();
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                using (XmlReader signReader = XmlReader.Create(new StringReader(signXml), settings))
                {
                    if (signReader.ReadToFollowing(XmlElementName))
                    {
                        signReader.ReadStartElement(XmlElementName);
                        // Reason and Thumbprint are read by position, so they must stay in the
                        // order WriteXml writes them: Reason first, then Thumbprint.
                        Reason = signReader.ReadElementContentAsString();
                        Thumbprint = signReader.ReadElementContentAsString();
                        if (signReader.Name == "Image")
                        {
                            string image = signReader.ReadElementContentAsString();
                            Image = Convert.FromBase64String(image);
                            ImageMimeType = signReader.ReadElementContentAsString();
                        }
                    }
                }
            }
        }
    }
}
