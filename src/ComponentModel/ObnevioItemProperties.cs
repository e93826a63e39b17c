using System;
using System.Xml;
using System.Drawing.Design;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Base class for Obnevio entry
    /// </summary>
    public class ObnevioItemProperties
    {
        #region private members
        private string name;
        private int id;
        private string repository;
        private string user;
        private DateTime timestamp;
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance with an unknown id.
        /// </summary>
        public ObnevioItemProperties()
        {
            // IdUnknown (-1) marks an item whose id has not been assigned.
            this.id = IdUnknown;
            // The timestamp is taken in UTC at construction.
            this.timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Initializes a new instance with the given values.
        /// </summary>
        /// <param name="name">The path of the item.</param>
        /// <param name="id">The id of the item.</param>
        /// <param name="repository">The repository of the item.</param>
        /// <param name="user">The user of the item.</param>
        public ObnevioItemProperties(String name, int id, string repository, string user)
        {
            this.name = name;
            this.id = id;
            this.user = user;
            this.repository = repository;
            this.timestamp = DateTime.UtcNow;
        }
        #endregion

        #region public methods
        /// <summary>
        /// The path of the item in Obnevio
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// The id of the item in Obnevio
        /// </summary>
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// The repository of the item in Obnevio
        /// </summary>
        public string Repository
        {
            get
            {
                return repository;
            }
            set
            {
                repository = value;
            }
        }

        /// <summary>
        /// The user of the item in Obnevio
        /// </summary>
        public string User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
            }
        }

        /// <summary>
        /// The time that this object was created
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
            }
        }

        /// <summary>
        /// The item as it was before a repository migration, or null.
        /// </summary>
        public ObnevioItemProperties OriginalItem { get; set; }

        /// <summary>
        /// Whether the item has been through a repository migration.
        /// </summary>
        public bool IsMigrated { get; set; }

        /// <summary>
        /// Orders items by name (ordinal), then by id; 0 exactly when Equals matches by name and id.
        /// </summary>
        public virtual int CompareTo(ObnevioItemProperties other)
        {
            if (other == null)
                return 1;
            int result = String.CompareOrdinal(name, other.name);
            return result != 0 ? result : id.CompareTo(other.id);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="ObnevioItemProperties"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="ObnevioItemProperties"/>.
        /// </returns>
        /// <seealso cref="System.Object.ToString()"/>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(name))
            {
                return Properties.Resources.DefaultItemName;
            }

            return name;
        }

        /// <summary>
        /// Writes this item as an element named after its type to the given <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to which the item should be written.</param>
        /// <param name="provider">An <see cref="IServiceProvider"/> from which services may be requested.</param>
        public virtual void WriteXml(XmlWriter writer, IServiceProvider provider)
        {
            Type type = GetType();
            // The element is named after the runtime type, which is what ReadXml matches against
            // GetType().Name.
            writer.WriteStartElement(type.Name, type.Namespace);
            WriteXmlProperties(writer, provider);
            writer.WriteEndElement();
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Overriden by derived classes to write any necessary properties to the given <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to which Properties should be written.</param>
        /// <param name="provider">An <see cref="IServiceProvider"/> from which services may be requested.</param>
        /// <seealso cref="WriteXml(XmlWriter,IServiceProvider)"/>
        /// <seealso cref="ReadXmlProperties(XmlReader,Version,IServiceProvider)"/>
        protected virtual void WriteXmlProperties(XmlWriter writer, IServiceProvider provider)
        {
            // ReadXmlProperties reads these elements by position, so the write order must stay
            // Name, repository, Id, user, Timestamp.
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("repository", this.Repository);
            writer.WriteElementString("Id", this.Id.ToString());
            writer.WriteElementString("user", this.User);
            // The timestamp is stored as an OLE Automation date number, in the XML form that
            // ReadXmlProperties reads on any culture.
            writer.WriteElementString("Timestamp", XmlConvert.ToString(this.TimeStamp.ToOADate()));
        }

        #endregion


        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="version">The version.</param>
        /// <param name="provider">The provider.</param>
        public virtual void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            Type type = GetType();
            // Only an element named after the runtime type is read as a full item.
            if (reader.Name == type.Name)
            {
                if (!reader.IsEmptyElement)
                {
                    reader.Read();
                    ReadXmlProperties(reader, version, provider);
                    reader.ReadEndElement();
                }
                else
                {
                    // An empty element is stepped over and no properties are read.
                    reader.Read();
                }
            }
            else if (reader.Name == "Volume")
            {
                // A Volume element carries the id as an attribute and the name as text. If the
                // attribute does not parse, TryParse sets id to 0.
                int.TryParse(reader.GetAttribute("Id"), out id);
                name = reader.ReadElementString();
            }
        }


        /// <summary>
        /// Overriden by derived classes to read any necessary properties from the given <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> from which Properties should be read.</param>
        /// <param name="version">The <see cref="Version"/> of the data to be read.</param>
        /// <param name="provider">An <see cref="IServiceProvider"/> from which services may be requested.</param>
        /// <seealso cref="ReadXml(XmlReader,Version,IServiceProvider)"/>
        /// <seealso cref="WriteXmlProperties(XmlWriter,IServiceProvider)"/>
        protected virtual void ReadXmlProperties(XmlReader reader, Version version, IServiceProvider provider)
        {
            this.Name = reader.ReadElementContentAsString();
            this.Repository = reader.ReadElementContentAsString();
            this.Id = reader.ReadElementContentAsInt();
            this.User = reader.ReadElementContentAsString();
            double oaDate = reader.ReadElementContentAsDouble();
            // FromOADate returns an Unspecified kind, even though the value was written from a UTC
            // time.
            timestamp = DateTime.FromOADate(oaDate);
        }

        /// <summary>
        /// Returns the default item name.
        /// </summary>
        public static string DefaultItemName
        {
            get
            {
                return Properties.Resources.DefaultItemName;
            }
        }
        /// <summary>
        /// Determines whether the specified <see cref="Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <c>Object</c> to compare with the current instance.</param>
        /// <returns>
        ///     <c>true</c> if the specified <c>Object</c> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// Overrides <see cref="Object.Equals(Object)"/>
        /// </remarks>
        public override bool Equals(object obj)
        {
            ObnevioItemProperties entryProperties = obj as ObnevioItemProperties;
            // Items with the same name and id are equal; otherwise equality falls back to
            // reference identity.
            if (entryProperties != null && name == entryProperties.name && id == entryProperties.id)
            {
                return true;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        /// <remarks>
        /// Overrides <see cref="Object.GetHashCode()"/>
        /// </remarks>
        public override int GetHashCode()
        {
            // Built from the name and id that Equals compares, so equal items hash alike.
            return (name == null ? 0 : name.GetHashCode()) ^ id;
        }
        #region constants

        /// <summary>
        /// Indicates that the value of an Entry object's Id property
        /// is unknown.
        /// </summary>
        public const int IdUnknown = -1;

        #endregion constants
    }
}
