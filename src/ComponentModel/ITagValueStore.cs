using System;
using System.Collections.Generic;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Stores the values assigned to tags.
    /// </summary>
    public interface ITagValueStore : Obnevio.Serialization.ILfSerializable
    {
        /// <summary>
        /// Gets the number of tags.
        /// </summary>
        int TagCount { get; }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        IEnumerable<TagProperties> Tags { get; }

        /// <summary>
        /// Gets or sets the value of a tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        string this[TagProperties tag] { get; set; }

        /// <summary>
        /// Gets the value of a tag by name.
        /// </summary>
        /// <param name="tagName">The tag name.</param>
        string this[string tagName] { get; }

        /// <summary>
        /// Gets the value of a tag by id.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        string this[int tagId] { get; }

        /// <summary>
        /// Copies the tags of another store.
        /// </summary>
        /// <param name="tagValueStore">The store to copy.</param>
        void Assign(ITagValueStore tagValueStore);

        /// <summary>
        /// Removes all tags.
        /// </summary>
        void Clear();

        /// <summary>
        /// Determines whether the store contains a tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        bool ContainsTag(TagProperties tag);

        /// <summary>
        /// Determines whether the store contains a tag by name.
        /// </summary>
        /// <param name="tagName">The tag name.</param>
        bool ContainsTag(string tagName);

        /// <summary>
        /// Determines whether the store contains a tag by id.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        bool ContainsTag(int tagId);

        /// <summary>
        /// Gets the comment of a tag by name.
        /// </summary>
        /// <param name="tagName">The tag name.</param>
        string GetTagComment(string tagName);

        /// <summary>
        /// Gets the comment of a tag by id.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        string GetTagComment(int tagId);

        /// <summary>
        /// Determines whether a tag is assigned.
        /// </summary>
        /// <param name="tagToCheck">The tag.</param>
        bool IsTagAssigned(TagProperties tagToCheck);

        /// <summary>
        /// Determines whether a tag is assigned by name.
        /// </summary>
        /// <param name="tagName">The tag name.</param>
        bool IsTagAssigned(string tagName);

        /// <summary>
        /// Determines whether a tag is assigned by id.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        bool IsTagAssigned(int tagId);

        /// <summary>
        /// Removes a tag.
        /// </summary>
        /// <param name="tagToRemove">The tag.</param>
        void RemoveTag(TagProperties tagToRemove);

        /// <summary>
        /// Removes a tag by name.
        /// </summary>
        /// <param name="tagName">The tag name.</param>
        void RemoveTag(string tagName);

        /// <summary>
        /// Removes a tag by id.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        void RemoveTag(int tagId);

        /// <summary>
        /// Gets the assigned values of the given tag definitions.
        /// </summary>
        /// <param name="definitions">The tag definitions.</param>
        IEnumerable<Obnevio.Collections.Pair<TagProperties, string>> GetAssignedTagValues(IEnumerable<TagProperties> definitions);

        /// <summary>
        /// Reads the stored tags from XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="version">The version of the stored data.</param>
        /// <param name="provider">The service provider.</param>
        void ReadXmlForStoring(XmlReader reader, Version version, IServiceProvider provider);
    }
}
