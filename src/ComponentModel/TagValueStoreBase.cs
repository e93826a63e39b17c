using System;
using System.Collections.Generic;
using System.Collections;
using Obnevio.Serialization;
using Obnevio.Collections;
using Obnevio.Api.Errors;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Defines a base class for an ITagValueStore object that uses index to compare tag value results.
    /// </summary>
    /// <typeparam name="T">Type of the object to use as the tag in the index.</typeparam>
    public abstract class TagValueStoreBase<T> : ITagValueStore,
        ILfSerializable
    {
        #region ITagValueStore Members

        public abstract IEnumerable<TagProperties> Tags { get; }

        public abstract bool ContainsTag(TagProperties tag);

        /// <summary>
        /// Assigns all tag values from another tag value store.
        /// </summary>
        /// <param name="tagValueStore"></param>
        /// <remarks>This will overwrite any existing tag values.</remarks>
        public virtual void Assign(ITagValueStore tagValueStore)
        {
            // The store is emptied first, so tags that are missing from the source do not survive
            // the assignment.
            InternalStore.Clear();
            foreach (TagProperties tag in tagValueStore.Tags)
            {
                this[tag] = tagValueStore[tag];
            }
        }

        public virtual void Clear()
        {
            InternalStore.Clear();
        }

        /// <remarks>The return value may differ from calling IsTagAssigned, as the tag value
        /// comment may be blank, and this would return false and yet the tag would be assigned.</remarks>
        public virtual bool ContainsTag(string tagName)
        {
            TagProperties tagProperties = FindTag(tagName);
            return tagProperties != null && ContainsTag(tagProperties);
        }

        /// <remarks>The return value may differ from calling IsTagAssigned, as the tag value
        /// comment may be blank, and this would return false and yet the tag would be assigned.</remarks>
        public virtual bool ContainsTag(int tagId)
        {
            TagProperties tagProperties = FindTag(tagId);
            return tagProperties != null && ContainsTag(tagProperties);
        }

        /// <remarks>If the tag is not found, returns null</remarks>
        public virtual string GetTagComment(string tagName)
        {
            TagProperties tag = FindTag(tagName);
            if (tag != null)
            {
                return this.InternalGetTagComment(tag);
            }
            else
            {
                return null;
            }
        }

        public virtual string GetTagComment(int tagId)
        {
            TagProperties tag = FindTag(tagId);
            if (tag != null)
            {
                return this.InternalGetTagComment(tag);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Checks if the tag has been assigned a non-null, non-blank comment.
        /// </summary>
        /// <param name="tagToCheck"></param>
        /// <returns>True if the tag has a non-null, non-blank assigned value; otherwise returns false.</returns>
        /// <remarks>The return value may differ from calling ContainsTag, as the tag value
        /// comment may be blank, and this will return false and yet the tag would be assigned.</remarks>
        public virtual bool IsTagAssigned(TagProperties tagToCheck)
        {
            // A null or blank comment counts as not assigned.
            return !String.IsNullOrEmpty(this[tagToCheck]);
        }

        /// <summary>
        /// Checks if the tag has been assigned a non-null, non-blank comment.
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns>True if the tag has a non-null, non-blank assigned value; otherwise returns false.</returns>
        /// <remarks>The return value may differ from calling ContainsTag, as the tag value
        /// comment may be blank, and this will return false and yet the tag would be assigned.</remarks>
        public virtual bool IsTagAssigned(string tagName)
        {
            return !String.IsNullOrEmpty(this.GetTagComment(tagName));
        }

        /// <summary>
        /// Checks if the tag has been assigned a non-null, non-blank comment.
        /// </summary>
        /// <param name="tagId"></param>
        /// <returns>True if the tag has a non-null, non-blank assigned value; otherwise returns false.</returns>
        /// <remarks>The return value may differ from calling ContainsTag, as the tag value
        /// comment may be blank, and this will return false and yet the tag would be assigned.</remarks>
        public virtual bool IsTagAssigned(int tagId)
        {
            return !String.IsNullOrEmpty(this.GetTagComment(tagId));
        }

        public virtual void RemoveTag(string tagName)
        {
            TagProperties tagProperties = FindTag(tagName);
            if (tagProperties != null)
            {
                RemoveTag(tagProperties);
            }
        }

		public abstract void RemoveTag(TagProperties tagToRemove);

        public virtual void RemoveTag(int tagId)
        {
            TagProperties tagProperties = FindTag(tagId);
            if (tagProperties != null)
            {
                RemoveTag(tagProperties);
            }
        }

        public virtual IEnumerable<Pair<TagProperties, String>> GetAssignedTagValues(IEnumerable<TagProperties> definitions)
        {
            List<Pair<TagProperties, string>> results = new List<Pair<TagProperties, string>>();
            // A working copy of the keys is taken so that each matched key can be removed and is
            // not paired with a second definition.
            List<T> tagIdx = new List<T>(InternalStore.Keys);

            if (definitions != null)
            {
				foreach (TagProperties definition in definitions)
				{
					// The loop index is declared outside the loop because after it ends, a value
					// below the count means a match was found.
					int currentTagIdx = 0;
					for (currentTagIdx = 0; currentTagIdx < tagIdx.Count; currentTagIdx++)
					{
						T tagKey = tagIdx[currentTagIdx];
						if (CompareKeyToTagProperties(tagKey, definition))
							break;
					}
					if (currentTagIdx < tagIdx.Count)
					{
						Pair<TagProperties, string> p = new Pair<TagProperties, string>(definition, InternalStore[tagIdx[currentTagIdx]]);
						results.Add(p);
						tagIdx.RemoveAt(currentTagIdx);
					}
				}
            }
            else
            {
                // With no definitions, only keys that are themselves TagProperties are returned;
                // other key types give an empty result.
                for (int tagIndex = 0; tagIndex < tagIdx.Count; tagIndex++)
                {
                    T thisTag = tagIdx[tagIndex];
                    TagProperties properties = thisTag as TagProperties;
                    if (properties != null)
                    {
                        Pair<TagProperties, string> p = new Pair<TagProperties, string>(properties, InternalStore[thisTag]);
                        results.Add(p);
                    }
                }
            }

            return results;
        }

        protected abstract void InternalSetTagComment(TagProperties tag, string value);

        protected abstract string InternalGetTagComment(TagProperties tagToGet);

        protected abstract TagProperties FindTag(string tagName);

        protected abstract TagProperties FindTag(int tagId);

        protected abstract bool CompareKeyToTagProperties(T key, TagProperties properties);

        public int TagCount
        {
            get
            {
                return this.InternalStore.Count;
            }
        }

        public IEnumerable AssignedKeys
        {
            get
            {
                return this.InternalStore.Keys;
            }
        }

        #endregion

        private IDictionary<T, string> internalStore;

        protected virtual IDictionary<T, string> CreateInternalStore()
        {
            return new Dictionary<T, string>();
        }

        protected IDictionary<T, string> InternalStore
        {
            get
            {
                // The store is created lazily on first use, so a subclass can override
                // CreateInternalStore to supply another dictionary.
                if (internalStore == null)
                {
                    internalStore = CreateInternalStore();
                }
                return internalStore;
            }
        }

        #region ITagValueStore Members

        public string this[TagProperties tag] { get { return InternalGetTagComment(tag); } set { InternalSetTagComment(tag, value); } }

        public string this[String tagName] { get { return GetTagComment(tagName); } }

        public string this[Int32 tagId] { get { return GetTagComment(tagId); } }

        #endregion

        #region ILfSerializable Members

        public virtual void ReadXmlForStoring(XmlReader reader, Version version, IServiceProvider provider)
        {
            // A self-closing container has no Tag children, so the reader just moves past it and
            // the store is left untouched.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.Read();
            do
            {
                String name = reader.GetAttribute("Name");
                int id = XmlUtility.GetAttributeAsInt32(reader, "Id", -1);
                // This reads the comment from the element content and moves the reader to the next
                // node, which the loop condition then checks.
                string comment = reader.ReadElementContentAsString();

                TagProperties property = new TagProperties();
                property.Name = name;
                property.Id = id;

                this[property] = comment;
            } while (reader.Name == "Tag" && reader.NodeType != XmlNodeType.None);

            reader.ReadEndElement();
        }

        public virtual void ReadXml(XmlReader reader, Version version, IServiceProvider provider)
        {
            // A self-closing TagValues element empties the store and is stepped over.
            if (reader.Name == "TagValues" && reader.IsEmptyElement)
            {
                this.InternalStore.Clear();
                reader.Read();
                return;
            }

            // The store is cleared only when the reader is on TagValues or Tag, and a bare Tag
            // sequence is read without expecting a closing TagValues.
            if (reader.Name == "TagValues" || reader.Name == "Tag")
            {
                this.InternalStore.Clear();
                if (reader.Name == "TagValues" && reader.IsEmptyElement)
                {
                    reader.Read();
                    return;
                }

                bool loop = false;
                if (reader.Name == "TagValues")
                {
                    loop = true;
                    reader.Read();
                }
                RepositoryInfo repository = null;
                if (provider != null)
                {
                    ISupportConnections connSvc = (ISupportConnections)provider.GetService(typeof(ISupportConnections));
                    repository = (connSvc != null) ? connSvc.Repository : null;
                }
                do
                {
                    // Comments are read from the Comment attribute here, while ReadXmlForStoring
                    // reads them from element content; the two formats differ.
                    int id = XmlUtility.GetAttributeAsInt32(reader, "Id");
                    string comment = reader.GetAttribute("Comment");

                    TagProperties property = null;
                    if (repository != null)
                    {
                        // With a repository, the tag is first looked up by Id, then by Name; if
                        // both lookups fail, the entry is dropped.
                        property = repository.GetTag(id);
                    }
                    if (property == null)
                    {
                        string name = reader.GetAttribute("Name");
                        if (repository != null)
                        {
                            property = repository.GetTag(name);
                        }
                        else
                        {
                            // Without a repository, the tag is built from the Id and Name
                            // attributes as they appear.
                            property = new TagProperties();
                            property.Id = id;
                            property.Name = name;
                        }
                    }
                    if (property != null)
                    {
                        this[property] = comment;
                    }
                    // This assumes each Tag is a self-closing element; a single Read moves past it
                    // to the next sibling.
                    reader.Read();
                } while (reader.Name == "Tag" && reader.NodeType != XmlNodeType.None);

                if (loop)
                {
                    reader.ReadEndElement();
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer, IServiceProvider provider)
        {
            writer.WriteStartElement("TagValues");
            foreach (TagProperties tag in this.Tags)
            {
                string tagValue = this[tag];
                // Tags with a null value are left out, so IsTagAssigned is false after they are
                // read back.
                if (tagValue != null)
                {
                    writer.WriteStartElement("Tag");
                    XmlUtility.WriteAttributeString(writer, "Id", tag.Id);
                    writer.WriteAttributeString("Name", tag.Name);
                    writer.WriteAttributeString("Comment", tagValue);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
