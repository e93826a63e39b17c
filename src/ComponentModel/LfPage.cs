using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Page object used to contain Obnevio page information
    /// </summary>
    public class LfPage : IXmlSerializable
    {
        private string m_ImagePath;
        private string m_LocationsPath;
        private string m_TextPath;
        private string m_AnnotationPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="LfPage"/> class.
        /// </summary>
        public LfPage()
        {
        }

        /// <summary>
        /// The path of the page image file.
        /// </summary>
        public string ImagePath
        {
            get { return m_ImagePath; }
            set 
            {
                m_ImagePath = value;
            }
        }

        /// <summary>
        /// The path of the page word locations file.
        /// </summary>
        public string LocationsPath
        {
            get { return m_LocationsPath; }
            set
            {
                m_LocationsPath = value;
            }
        }

        /// <summary>
        /// The path of the page text file.
        /// </summary>
        public string TextPath
        {
            get { return m_TextPath; }
            set
            {
                m_TextPath = value;
            }
        }

        /// <summary>
        /// The path of the page annotation file.
        /// </summary>
        public string AnnotationPath
        {
            get { return m_AnnotationPath; }
            set
            {
                m_AnnotationPath = value;
            }
        }
        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // IXmlSerializable expects null here.
            return null;
        }


        public void ReadXml(System.Xml.XmlReader reader)
        {
            int depth = reader.Depth;
            // Reading continues until the reader leaves the page element's subtree.
            while (reader.Read() && reader.Depth > depth)
            {                
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // An empty element is skipped, and its path keeps its previous value.
                    if (reader.Name == "ImageFile" && !reader.IsEmptyElement)
                    {
                        // The reader moves onto the text node before the content is read.
                        reader.Read();
                        m_ImagePath = reader.ReadContentAsString();
                    }
                    else if (reader.Name == "TextFile" && !reader.IsEmptyElement)
                    {
                        reader.Read();
                        m_TextPath = reader.ReadContentAsString();
                    }
                    else if (reader.Name == "LocationFile" && !reader.IsEmptyElement)
                    {
                        reader.Read();
                        m_LocationsPath = reader.ReadContentAsString();
                    }
                    else if (reader.Name == "AnnotationFile" && !reader.IsEmptyElement)
                    {
                        reader.Read();
                        m_AnnotationPath = reader.ReadContentAsString();
                    }
                }
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
        }
        #endregion
    } 
}
