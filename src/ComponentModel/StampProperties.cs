using System;
using System.IO;
using System.Xml;
using Obnevio.Api.Errors;
using Obnevio.Serialization;
using System.Drawing;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Content properties for a stamp.
    /// </summary>
    public class StampProperties : ObnevioItemProperties
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StampProperties"/> class.
        /// </summary>
        public StampProperties()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StampProperties"/> class.
        /// </summary>
        /// <param name="commonStampId">The common stamp ID.</param>
        /// <param name="commonStampName">The common stamp name.</param>
        public StampProperties(int commonStampId, string commonStampName)
        {
            Id = commonStampId;
            Name = commonStampName;
        }

        #endregion

        #region Properties

        byte[] imageAsBytes;

        public byte[] ImageBytes
        {
            get
            {
                return imageAsBytes;
            }
            set
            {
                // A buffer that is null, shorter than two bytes or already starting with the "BM"
                // signature is stored as given; anything else gets a 14-byte file header put in
                // front of it.
                if (value == null || value.Length < 2 || (value[0] == 66 && value[1] == 77))
                {
                    // from the server, this buffer is already a well-formed BITMAP stream
                    imageAsBytes = value;
                    return;
                }
                // bytes stored in DB do not include the compulsory file header
                // so insert a fake header here to keep backward compatibility

                // the first 14 bytes are defined by windows api to be BITMAPFILEHEADER structure
                byte[] bfh = new byte[]
                   {
					      66, 77,                     // bfType = 0x4D42
					      0x00, 0x00, 0x00, 0x00,     // bfSize
					      0x00, 0x00,                 // bfReserved1
					      0x00, 0x00,                 // bfReserved2
					      0x3e, 0x00, 0x00, 0x00,     // bfOffBits = 0x3e
                   };

                // The result is 14 bytes longer than the input, so a 1000-byte value becomes 1014
                // bytes with the input starting at offset 14.
                byte[] result = new byte[bfh.Length + value.Length];
                Buffer.BlockCopy(bfh, 0, result, 0, bfh.Length);
                Buffer.BlockCopy(value, 0, result, bfh.Length, value.Length);
                imageAsBytes = result;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a .NET Bitmap from the image bytes.
        /// </summary>
        /// <returns>The Bitmap.</returns>
        public Bitmap CreateBitmap()
        {
            if (ImageBytes == null || ImageBytes.Length == 0)
            {
                return null;
            }

            // The Bitmap needs its source stream for its whole lifetime, so the stream is left
            // open; a MemoryStream holds nothing else to release.
            MemoryStream stream = new MemoryStream(ImageBytes);
            return (Bitmap)Image.FromStream(stream);
        }

        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>A clone object.</returns>
        public StampProperties Clone()
        {
            // The field is set directly so the setter does not run a second time; the clone shares
            // the same byte array as this object, not a copy.
            return new StampProperties()
            {
                Id = this.Id,
                Name = this.Name,
                Repository = this.Repository,
                User = this.User,
                imageAsBytes = this.ImageBytes
            };
        }

        /// <summary>
        /// Writes the XML properties.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <param name="provider">The service provider.</param>
        protected override void WriteXmlProperties(XmlWriter writer, IServiceProvider provider)
        {
            base.WriteXmlProperties(writer, provider);
            writer.WriteStartElement("StampBytes");
            // Null is written as an IsNil attribute so that reading it back can tell null apart
            // from an empty array.
            if (ImageBytes == null)
            {
                writer.WriteAttributeString("IsNil", "True");
            }
            else
            {
                // Line breaks are inserted into the base64 text; Convert.FromBase64String ignores
                // whitespace, so the read side still decodes it.
                String base64 = Convert.ToBase64String(ImageBytes, Base64FormattingOptions.InsertLineBreaks);
                writer.WriteString(base64);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the XML properties.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="version">The version.</param>
        /// <param name="provider">The service provider.</param>
        protected override void ReadXmlProperties(XmlReader reader, Version version, IServiceProvider provider)
        {
            base.ReadXmlProperties(reader, version, provider);

            // If the reader is not on a StampBytes element, nothing is read and the stamp bytes
            // stay unchanged.
            if (reader.Name == "StampBytes")
            {
                if (String.IsNullOrEmpty(reader.GetAttribute("IsNil")))
                {
                    string result = reader.ReadString();
                    // This goes through the setter, so headerless data read from XML gets the file
                    // header as well.
                    ImageBytes = Convert.FromBase64String(result);
                    reader.ReadEndElement();
                }
                else
                {
                    // With IsNil set, the element is skipped whether it is self-closing or has
                    // content, and ImageBytes is left as it was.
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        reader.ReadElementContentAsString();
                    }
                }
            }
        }
		#endregion
	}
}
