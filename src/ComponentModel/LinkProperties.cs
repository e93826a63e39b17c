using System;
using Obnevio.ComponentModel;
using Obnevio.Serialization;
using System.Xml;
using Obnevio.BatchProcessor.Properties;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Defines the properties that are specific for Link type
    /// </summary>
    public class LinkProperties : ObnevioItemProperties
    {
        /// <summary>
        /// The source name is stored in the base Name; only the target and direction live in this
        /// class.
        /// </summary>
        string targetName;
        bool isReverseLink;

        /// <summary>
        /// Initializes LinkProperties with default values.
        /// </summary>
        public LinkProperties()
        {
        }

        /// <summary>
        /// Initializes LinkProperties with the specified values. 
        /// </summary>
        public LinkProperties(int id,
                              string sourceName,
                              string targetName)
        {
            this.Id = id;
            this.SourceName = sourceName;
            this.TargetName = targetName;
        }

        /// <summary>
        /// Gets or sets the source name
        /// </summary>
        public string SourceName
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// Gets or sets the target name
        /// </summary>
        public string TargetName
        {
            get { return targetName; }
            set { targetName = value; }
        }

        /// <summary>
        /// Gets or sets the ReverseLink value
        /// </summary>
        public bool IsReverseLink
        {
            get { return isReverseLink; }
            set { isReverseLink = value; }
        }

        /// <summary>
        /// Creates a link that has the reverse information of this link (i.e.
        /// <see cref="IsReverseLink"/> is the inverse).
        /// </summary>
        /// <returns>A reverse link.</returns>
        public LinkProperties CreateReverseLink()
        {
            // Keeps the same id, names, user and repository and only flips the direction, so the
            // pair differs only in IsReverseLink.
            return new LinkProperties(Id, SourceName, TargetName)
            {
                User = User,
                Repository = Repository,
                IsReverseLink = !IsReverseLink,
            };
        }

        public override string ToString()
        {
            // A reverse link shows its target name, so each side of the link displays the document
            // at the other end.
            if (isReverseLink)
            {
                return TargetName;
            }
            else
            {
                return SourceName;
            }
        }

        #region Xml Read/Write Methods

        #region Xml Reading Methods

        protected override void ReadXmlProperties(XmlReader reader, Version version, IServiceProvider provider)
        {
            base.ReadXmlProperties(reader, version, provider);
            
            // The LinkType element is optional; without it the source, target and direction keep
            // their current values.
            if (reader.Name == "LinkType")
            {
                SourceName = reader.GetAttribute("Source");
                TargetName = reader.GetAttribute("Target");
                IsReverseLink = XmlUtility.GetAttributeAsBoolean(reader, "IsReverseLink");
                // Moves past LinkType so the caller continues from the next node.
                reader.Read();
            }
            
        }

        #endregion //Xml Reading Methods

        #region Xml Writing Methods

        protected override void WriteXmlProperties(XmlWriter writer, IServiceProvider provider)
        {
            base.WriteXmlProperties(writer, provider);

            writer.WriteStartElement("LinkType");
            writer.WriteAttributeString("Source", SourceName);
            writer.WriteAttributeString("Target", TargetName);
            XmlUtility.WriteAttributeString(writer, "IsReverseLink", IsReverseLink);
            writer.WriteEndElement();
        }
        #endregion //Xml Writing Methods

        #endregion //Xml Read/Write Methods

        #region Overridable Methods

        public override int CompareTo(ObnevioItemProperties other)
        {
            // When the base comparison says equal, forward links sort before reverse links so the
            // two directions stay distinct.
            if (base.CompareTo(other) == 0 && other is LinkProperties)
            {
                // With Static Templating support, we need to differentiate LinkA->LinkB
                // from LinkB->LinkA on the same doc.
                if (((LinkProperties)other).IsReverseLink == IsReverseLink)
                {
                    // Probably won't ever get here, but might as well cover the case.
                    return 0;
                }
                else if (IsReverseLink == false)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return base.CompareTo(other);
            }
        }

        public override bool Equals(object obj)
        {
            bool result = base.Equals(obj);
            // Links that are otherwise equal differ when their directions differ, matching
            // CompareTo.
            if (result && obj is LinkProperties)
            {
                return ((LinkProperties)obj).IsReverseLink == IsReverseLink;
            }
            else
            {
                return result;
            }
        }

        public override int GetHashCode()
        {
            // Direction is left out of the hash, so a link and its reverse share a hash code,
            // which is allowed because Equals still tells them apart.
            return base.GetHashCode();
        }

        #endregion //Overridable Methods
    }
}
