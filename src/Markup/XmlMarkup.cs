using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Obnevio.BatchProcessor.Markup
{
    /// <summary>
    /// The annotation markup document behind both BPXMLMarkup classes: an in-memory XML document
    /// that is written element by element and read through a cursor on one element at a time.
    /// </summary>
    internal class XmlMarkup
    {
        XmlDocument document = new XmlDocument();
        // Open elements while writing, innermost last.
        XmlElement open;
        // The reading cursor; null stands before the root element.
        XmlElement current;

        public string Version { get; set; }

        public void OpenFile(string path)
        {
            document = new XmlDocument();
            document.Load(path);
            open = null;
            current = null;
        }

        public void Close()
        {
            document = new XmlDocument();
            open = null;
            current = null;
        }

        /// <summary>
        /// Opens a child of the innermost open element; text, when not empty, becomes its content.
        /// </summary>
        public void WriteStartElement(string name, string text)
        {
            XmlElement element = document.CreateElement(name);
            if (!string.IsNullOrEmpty(text))
                element.AppendChild(document.CreateTextNode(text));
            if (open == null)
            {
                if (document.DocumentElement != null)
                    throw new InvalidOperationException("The markup already has a root element.");
                document.AppendChild(element);
            }
            else
                open.AppendChild(element);
            open = element;
        }

        public void WriteAttribute(string name, string value)
        {
            if (open == null)
                throw new InvalidOperationException("No element is open.");
            open.SetAttribute(name, value ?? string.Empty);
        }

        public void WriteEndElement()
        {
            if (open == null)
                throw new InvalidOperationException("No element is open.");
            open = open.ParentNode as XmlElement;
        }

        public void SaveAs(string path)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(path, settings))
                document.Save(writer);
        }

        public string GetCurrentElementName()
        {
            return current == null ? string.Empty : current.Name;
        }

        /// <summary>
        /// Moves to the next element of that name in document order: the current element's
        /// descendants first, then the elements that follow it.
        /// </summary>
        public bool FindElement(string name)
        {
            XmlNode node = current == null ? document.DocumentElement : Next(current);
            for (; node != null; node = Next(node))
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == name)
                {
                    current = (XmlElement)node;
                    return true;
                }
            }
            return false;
        }

        public bool FindChild(string name)
        {
            XmlNode node = current == null ? document : (XmlNode)current;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    current = (XmlElement)child;
                    return true;
                }
            }
            return false;
        }

        public bool FindSibling(string name)
        {
            if (current == null)
                return false;
            for (XmlNode node = current.NextSibling; node != null; node = node.NextSibling)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == name)
                {
                    current = (XmlElement)node;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null when the current element has no such attribute.
        /// </summary>
        public string ReadAttribute(string name)
        {
            if (current == null || !current.HasAttribute(name))
                return null;
            return current.GetAttribute(name);
        }

        public string ReadData()
        {
            return current == null ? string.Empty : current.InnerText;
        }

        /// <summary>
        /// Ends the reading of one record: the cursor goes back to the child of the root that holds
        /// it, so that FindSibling then reaches the next record.
        /// </summary>
        public void ReadToNextElement()
        {
            while (current != null && current.ParentNode != document.DocumentElement && current.ParentNode is XmlElement)
                current = (XmlElement)current.ParentNode;
        }

        static XmlNode Next(XmlNode node)
        {
            if (node.FirstChild != null)
                return node.FirstChild;
            while (node != null && node.NextSibling == null)
                node = node.ParentNode;
            return node == null ? null : node.NextSibling;
        }
    }
}
