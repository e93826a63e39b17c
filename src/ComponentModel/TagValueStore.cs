using System.Collections.Generic;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// This collection stores a collection of tags with their respective values
    /// </summary>
    public class TagValueStore : IDictionary<string, string>
    {
        /// <summary>
        /// This field is created on first use through InternalStore, so read it through the
        /// property. Before that first access the field itself is null.
        /// </summary>
        private Dictionary<string, string> internalStore;

        /// <summary>
        /// Gets the underlying store for the tags
        /// </summary>
        protected virtual Dictionary<string, string> InternalStore
        {
            get
            {
                if (internalStore == null)
                {
                    internalStore = new Dictionary<string, string>();
                }
                return internalStore;
            }
        }

        #region IDictionary<string,string> Members

        /// <summary>
        /// The number of tags and their values contained in the tag store.
        /// </summary>
        public int TagCount
        {
            get { return InternalStore.Count; }
        }

        /// <summary>
        /// Gets an ICollection containing the tag names of the IDictionary&lt;string, string&gt;.
        /// </summary>
        public Dictionary<string, string>.KeyCollection TagNames
        {
            get { return InternalStore.Keys; }
        }

        /// <summary>
        /// Determines whether the IDictionary&lt;string, string&gt;[string, string] contains an element with the specified tag name
        /// </summary>
        /// <param name="tagName">The tag name to locate in the IDictionary&lt;string, string&gt;.</param>
        /// <returns>True if tag name if present in IDictionary&lt;string, string&gt;, otherwise false.</returns>
        public bool ContainsTag(string tagName)
        {
            return InternalStore.ContainsKey(tagName);
        }

        /// <summary>
        /// Gets or sets the value with the specified tag name.
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        public string this[string tagName]
        {
            // Reading an absent tag throws KeyNotFoundException, so check ContainsTag first.
            // Setting a tag adds it or replaces its value.
            get { return InternalStore[tagName]; }
            set { InternalStore[tagName] = value; }
        }

        /// <summary>
        /// Removes all items from the System.Collections.Generic.Dictionary&lt;string, string&gt;.
        /// </summary>
        public void Clear()
        {
            InternalStore.Clear();
        }

        /// <summary>
        /// Removes the value with the specified tag name from the System.Collections.Generic.Dictionary&lt;string, string&gt;.
        /// </summary>
        /// <param name="tagName">The tag name of the element to remove.</param>
        public void RemoveTag(string tagName)
        {
            // Removing a tag that is not present does nothing.
            InternalStore.Remove(tagName);
        }

        /// <summary>
        /// Copies over the tags and values from the given tag store
        /// </summary>
        /// <param name="tagValueStore"></param>
        public void Assign(TagValueStore tagValueStore)
        {
            Clear();
            // Values are copied tag by tag into this store's own dictionary. Afterwards, adding or
            // removing tags in either store does not affect the other.
            var tagNames = new List<string>(tagValueStore.TagNames);
            foreach (var tagName in tagNames)
            {
                this[tagName] = tagValueStore[tagName];
            }
        }

        #endregion

        #region IDictionary<string,string> Members

        /// <summary>
        /// Unlike the public indexer, which overwrites, this Add throws ArgumentException for a tag
        /// name that is already present.
        /// </summary>
        void IDictionary<string, string>.Add(string key, string value)
        {
            InternalStore.Add(key, value);
        }

        bool IDictionary<string, string>.ContainsKey(string key)
        {
            return InternalStore.ContainsKey(key);
        }

        ICollection<string> IDictionary<string, string>.Keys
        {
            get { return InternalStore.Keys; }
        }

        bool IDictionary<string, string>.Remove(string key)
        {
            return InternalStore.Remove(key);
        }

        bool IDictionary<string, string>.TryGetValue(string key, out string value)
        {
            return InternalStore.TryGetValue(key, out value);
        }

        ICollection<string> IDictionary<string, string>.Values
        {
            get { return InternalStore.Values; }
        }

        string IDictionary<string, string>.this[string key]
        {
            get
            {
                return InternalStore[key];
            }
            set
            {
                InternalStore[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,string>> Members

        /// <summary>
        /// A pair whose key is already present throws ArgumentException, as with Add(key, value).
        /// </summary>
        void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
        {
            ((ICollection<KeyValuePair<string, string>>)InternalStore).Add(item);
        }

        void ICollection<KeyValuePair<string, string>>.Clear()
        {
            InternalStore.Clear();
        }

        bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
        {
            return ((ICollection<KeyValuePair<string, string>>)InternalStore).Contains(item);
        }

        void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, string>>)InternalStore).CopyTo(array, arrayIndex);
        }

        int ICollection<KeyValuePair<string, string>>.Count
        {
            get { return InternalStore.Count; }
        }

        bool ICollection<KeyValuePair<string, string>>.IsReadOnly
        {
            // The store can always be written through the collection interfaces.
            get { return false; }
        }

        bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
        {
            return ((ICollection<KeyValuePair<string, string>>)InternalStore).Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,string>> Members

        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, string>>)InternalStore).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return InternalStore.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Reads the xml associated with the tags.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        /// <param name="provider"></param>
        public void ReadXml(XmlReader reader, System.Version version, System.IServiceProvider provider)
        {
            // Only acts when positioned on a Tags element. Otherwise the store and the reader are
            // left as they were.
            if (reader.Name != "Tags")
            {
                return;
            }
            // Existing tags are dropped first, so the store ends up holding only what the XML
            // contains.
            Clear();

            // An empty <Tags/> element has no end tag. One Read moves past it and leaves the store
            // empty.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // The loop ends at the first node back at the Tags depth or above it, which is the
            // Tags end element; the last Read moves past it, as for an empty element.
            int startDepth = reader.Depth;
            reader.Read();
            while (reader.Depth > startDepth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Tag")
                {
                    // When a Name is repeated, the later value overwrites the earlier one. Reading
                    // the content moves past the Tag element, so no Read follows it.
                    this[reader.GetAttribute("Name")] = reader.ReadElementContentAsString();
                }
                else
                    reader.Read();
            }
            reader.Read();
        }

        /// <summary>
        /// Writes the xml associated with the tags
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="provider"></param>
        public void WriteXml(XmlWriter writer, System.IServiceProvider provider)
        {
            writer.WriteStartElement("Tags");
            // Tags are written in the dictionary's enumeration order. Each key becomes a Name
            // attribute and each value the element text, which is the form ReadXml expects.
            foreach (KeyValuePair<string, string> tagValue in this)
            {
                writer.WriteStartElement("Tag");
                writer.WriteAttributeString("Name", tagValue.Key);
                // A null value writes no text, so it reads back as an empty string.
                writer.WriteString(tagValue.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
