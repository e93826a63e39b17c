/*
 * Design-time settings for tags and fields. TagDesign reads and writes one IsHidden attribute,
 * then calls overridable hooks so subclasses can handle attributes of their own. FieldDesign holds
 * an optional rank, an optional required flag, a regex mask with its error text, and a bag of
 * named properties. The bag is created on the first SetProperty and dropped again when its last
 * entry is deleted. FieldDesign's WriteXml emits Rank, Required, Mask and Properties children in
 * that order, and ReadXml expects the same order; enumerating a FieldDesign yields its property
 * names.
 */
using BPINTERFACES81Lib;
using Obnevio.Collections;
using Obnevio.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    public class TagDesign
    {
        private bool isHidden;

        public bool IsHidden
        {
            get => this.isHidden;
            set => this.isHidden = value;
        }

        public void ReadXmlAttributes(XmlReader reader, Version version, IServiceProvider provider)
        {
            // A missing IsHidden attribute defaults to false.
            this.isHidden = XmlUtility.GetAttributeAsBoolean(reader, "IsHidden", new bool?(false));
            // The hook runs after IsHidden has been set, so an override can already read it.
            this.OnReadAttributes(reader, version, provider);
        }

        public void WriteXmlAttributes(XmlWriter writer, IServiceProvider provider)
        {
            XmlUtility.WriteAttributeString(writer, "IsHidden", this.isHidden);
            this.OnWriteAttributes(writer, provider);
        }

        protected virtual void OnWriteAttributes(XmlWriter writer, IServiceProvider provider)
        {
        }

        protected virtual void OnReadAttributes(
          XmlReader reader,
          Version version,
          IServiceProvider provider)
        {
        }
    }

    public class FieldDesign : IEnumerable<string>, IEnumerable, IXmlSerializable
    {
        /// <summary>
        /// Enumerator source used when there is no property bag. It is created on first use and
        /// reused afterwards.
        /// </summary>
        private List<string> emptyList;
        private bool? required;
        private int? rank;
        private string customMask;
        private string customMaskError;
        /// <summary>
        /// Null whenever no properties are set. HasProperty, GetProperty, WriteXml and both
        /// enumerators treat null as an empty bag.
        /// </summary>
        private PropertyBag designProperties;

        public FieldDesign()
        {
        }

        /// <summary>
        /// Copies the scalar settings. When the source has a property bag, this stores the object
        /// returned by ObjectSerializer.CreateCopy rather than the source's own reference.
        /// </summary>
        public FieldDesign(FieldDesign design)
        {
            this.required = design.required;
            this.rank = design.rank;
            this.customMask = design.customMask;
            this.customMaskError = design.customMaskError;
            if (design.designProperties == null)
                return;
            this.designProperties = ObjectSerializer.Instance.CreateCopy<PropertyBag>(design.designProperties);
        }

        public int? Rank
        {
            get => this.rank;
            set => this.rank = value;
        }

        public bool? Required
        {
            get => this.required;
            set => this.required = value;
        }

        public string CustomMask
        {
            get => this.customMask;
            set => this.customMask = value;
        }

        public string CustomMaskError
        {
            get => this.customMaskError;
            set => this.customMaskError = value;
        }

        public bool HasProperty(string propertyName)
        {
            return this.designProperties != null && this.designProperties.ContainsKey(propertyName);
        }

        /// <summary>
        /// Returns default(T) when the bag is null or the name is absent. A stored value that is
        /// not a T makes the cast throw.
        /// </summary>
        public T GetProperty<T>(string propertyName)
        {
            object obj;
            return this.designProperties != null && this.designProperties.TryGetValue(propertyName, out obj) ? (T)obj : default(T);
        }

        public void SetProperty(string propertyName, object property)
        {
            if (this.designProperties == null)
                this.designProperties = new PropertyBag();
            this.designProperties[propertyName] = property;
        }

        /// <summary>
        /// Deleting the last property sets the bag back to null, so WriteXml no longer writes a
        /// Properties element.
        /// </summary>
        public void DeleteProperty(string propertyName)
        {
            if (this.designProperties == null)
                return;
            this.designProperties.Remove(propertyName);
            if (this.designProperties.Count != 0)
                return;
            this.designProperties = (PropertyBag)null;
        }

        public virtual void WriteXml(XmlWriter writer, IServiceProvider provider)
        {
            writer.WriteStartElement("FieldDesign");
            // Unset Rank and Required values are left out of the XML, and ReadXml turns their
            // absence back into null.
            if (this.rank.HasValue)
                XmlUtility.WriteElementString(writer, "Rank", this.rank.Value);
            if (this.required.HasValue)
                XmlUtility.WriteElementString(writer, "Required", this.required.Value);
            // The Mask element is written only for a non-empty regex. Its Error child is always
            // written alongside it.
            if (!string.IsNullOrEmpty(this.customMask))
            {
                writer.WriteStartElement("Mask");
                writer.WriteElementString("Regex", this.customMask);
                writer.WriteElementString("Error", this.customMaskError);
                writer.WriteEndElement();
            }
            if (this.designProperties != null)
                ObjectSerializer.Instance.Serialize<PropertyBag>((object)this.designProperties, writer, "Properties");
            writer.WriteEndElement();
        }

        public virtual void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            if (!(reader.Name == "FieldDesign"))
                return;
            if (reader.IsEmptyElement)
            {
                // An empty element sets nothing, so Rank, Required and the mask are reset.
                this.rank = new int?();
                this.required = new bool?();
                this.customMask = this.customMaskError = (string)null;
                reader.Read();
            }
            else
            {
                // The children must come in the order WriteXml uses, because each check looks only
                // at the reader's current node after the previous read.
                reader.Read();
                if (reader.Name == "Rank")
                    this.rank = new int?(reader.ReadElementContentAsInt());
                else
                    this.rank = new int?();
                if (reader.Name == "Required")
                    this.required = new bool?(reader.ReadElementContentAsBoolean());
                else
                    this.required = new bool?();
                if (reader.Name == "Mask")
                {
                    // Steps into Mask onto Regex. The two content reads consume Regex and then
                    // Error, and ReadEndElement closes Mask.
                    reader.Read();
                    this.customMask = reader.ReadElementContentAsString();
                    this.customMaskError = reader.ReadElementContentAsString();
                    reader.ReadEndElement();
                }
                else
                {
                    this.customMask = (string)null;
                    this.customMaskError = (string)null;
                }
                // Unlike the other settings, the property bag is kept as it was when no Properties
                // element is present.
                if (reader.Name == "Properties")
                    this.designProperties = ObjectSerializer.Instance.Deserialize<PropertyBag>(reader, "Properties");
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Yields the property names. With no bag, the enumerator of the lazily created empty list
        /// is returned instead.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            if (this.designProperties == null)
            {
                if (this.emptyList == null)
                    this.emptyList = new List<string>();
                return (IEnumerator<string>)this.emptyList.GetEnumerator();
            }
            return this.designProperties.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (this.designProperties == null)
            {
                if (this.emptyList == null)
                    this.emptyList = new List<string>();
                return this.emptyList.GetEnumerator();
            }
            return this.designProperties.Keys.GetEnumerator();
        }

        XmlSchema IXmlSerializable.GetSchema() => (XmlSchema)null;

        /// <summary>
        /// The IXmlSerializable entry points pass null for both the version and the provider.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader) => this.ReadXml(reader, (Version)null, (IServiceProvider)null);

        void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer) => this.WriteXml(writer, (IServiceProvider)null);
    }
}
