// Stand-in for the vendor's Obnevio.Serialization library: the ILfSerializable contract, XML attribute
// helpers in XmlConvert format, and an object serializer for property bags of simple values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Obnevio.Serialization
{
    /// <summary>
    /// ReadXml starts on the object's element, reads only its subtree and leaves the reader after it.
    /// </summary>
    public interface ILfSerializable
    {
        void ReadXml(XmlReader reader, Version version, IServiceProvider provider);

        void WriteXml(XmlWriter writer, IServiceProvider provider);
    }

    public static class XmlUtility
    {
        public static bool GetAttributeAsBoolean(XmlReader reader, string name)
        {
            return GetAttributeAsBoolean(reader, name, null);
        }

        /// <summary>
        /// A missing or empty attribute gives the default (false when none is given).
        /// </summary>
        public static bool GetAttributeAsBoolean(XmlReader reader, string name, bool? defaultValue)
        {
            string value = reader.GetAttribute(name);
            if (String.IsNullOrEmpty(value))
                return defaultValue.GetValueOrDefault();
            return XmlConvert.ToBoolean(value.Trim().ToLowerInvariant());
        }

        public static int GetAttributeAsInt32(XmlReader reader, string name)
        {
            return GetAttributeAsInt32(reader, name, null);
        }

        public static int GetAttributeAsInt32(XmlReader reader, string name, int? defaultValue)
        {
            string value = reader.GetAttribute(name);
            if (String.IsNullOrEmpty(value))
                return defaultValue.GetValueOrDefault();
            return XmlConvert.ToInt32(value);
        }

        public static void WriteAttributeString(XmlWriter writer, string name, bool value)
        {
            writer.WriteAttributeString(name, XmlConvert.ToString(value));
        }

        public static void WriteAttributeString(XmlWriter writer, string name, int value)
        {
            writer.WriteAttributeString(name, XmlConvert.ToString(value));
        }

        public static void WriteElementString(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }

        public static void WriteElementString(XmlWriter writer, string name, int value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }
    }

    /// <summary>
    /// Writes a dictionary of named values (or a single value) as XML, each value with its type name
    /// so it reads back with the same type. Simple values are written as text, other values with
    /// XmlSerializer.
    /// </summary>
    public class ObjectSerializer
    {
        private const string ItemElement = "Item";
        private static readonly ObjectSerializer instance = new ObjectSerializer();

        public static ObjectSerializer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// A deep copy, made by writing the object out and reading it back.
        /// </summary>
        public T CreateCopy<T>(T value)
        {
            if (value == null)
                return default(T);
            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                this.Serialize<T>(value, writer, "Copy");
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                return this.Deserialize<T>(reader, "Copy");
            }
        }

        public void Serialize<T>(object value, XmlWriter writer, string elementName)
        {
            IDictionary<string, object> items = value as IDictionary<string, object>;
            if (items == null)
            {
                WriteValue(writer, elementName, value);
                return;
            }
            writer.WriteStartElement(elementName);
            foreach (KeyValuePair<string, object> item in items)
            {
                WriteValue(writer, ItemElement, item.Value, item.Key);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The reader starts on the element and ends after it.
        /// </summary>
        public T Deserialize<T>(XmlReader reader, string elementName)
        {
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.Name != elementName)
                throw new XmlException("Expected element '" + elementName + "' but found '" + reader.Name + "'.");
            if (!typeof(IDictionary<string, object>).IsAssignableFrom(typeof(T)))
                return (T)ReadValue(reader);

            IDictionary<string, object> items = (IDictionary<string, object>)Activator.CreateInstance(typeof(T));
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return (T)items;
            }
            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                string name = reader.GetAttribute("Name");
                items[name] = ReadValue(reader);
            }
            reader.ReadEndElement();
            return (T)items;
        }

        private static void WriteValue(XmlWriter writer, string elementName, object value, string name = null)
        {
            writer.WriteStartElement(elementName);
            if (name != null)
                writer.WriteAttributeString("Name", name);
            // A null value is written without a type.
            if (value != null)
            {
                Type type = value.GetType();
                writer.WriteAttributeString("Type", type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName);
                if (IsSimple(type))
                {
                    writer.WriteString(ToText(value));
                }
                else
                {
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    namespaces.Add(String.Empty, String.Empty);
                    new XmlSerializer(type).Serialize(writer, value, namespaces);
                }
            }
            writer.WriteEndElement();
        }

        private static object ReadValue(XmlReader reader)
        {
            string typeName = reader.GetAttribute("Type");
            if (typeName == null)
            {
                reader.Skip();
                return null;
            }
            Type type = Type.GetType(typeName, true);
            if (IsSimple(type))
                return FromText(reader.ReadElementContentAsString(), type);

            reader.ReadStartElement();
            reader.MoveToContent();
            object value = new XmlSerializer(type).Deserialize(reader);
            reader.MoveToContent();
            reader.ReadEndElement();
            return value;
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static string ToText(object value)
        {
            if (value is byte[])
                return Convert.ToBase64String((byte[])value);
            if (value is DateTime)
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is TimeSpan)
                return XmlConvert.ToString((TimeSpan)value);
            if (value is double)
                return XmlConvert.ToString((double)value);
            if (value is float)
                return XmlConvert.ToString((float)value);
            if (value is bool)
                return XmlConvert.ToString((bool)value);
            if (value is Enum || value is Guid)
                return value.ToString();
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text);
            if (type == typeof(DateTime))
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(TimeSpan))
                return XmlConvert.ToTimeSpan(text);
            if (type == typeof(double))
                return XmlConvert.ToDouble(text);
            if (type == typeof(float))
                return XmlConvert.ToSingle(text);
            if (type == typeof(bool))
                return XmlConvert.ToBoolean(text);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Guid))
                return new Guid(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
