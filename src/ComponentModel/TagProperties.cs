using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Defines the properties for tags
    /// </summary>
    public class TagProperties : ObnevioItemProperties
    {
        private TagType type;
        private string description;

        /// <summary>
        /// Gets or sets a value representing if the tag is a secure tag definition.
        /// </summary>
        public TagType TagType
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets or sets the optional description of the tag.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Gets or sets the display name for the tag.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Create a new instance of a tag
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="isSecure"></param>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public static TagProperties Create(int id, string name, string description, bool isSecure, string displayName = null)
        {
            return new TagProperties()
            {
                Id = id,
                Name = name,
                description = description,
                DisplayName = String.IsNullOrEmpty(displayName) ? name : displayName,
                TagType = isSecure ? TagType.SecureTag : TagType.BasicTag
            };
        }
    }
}
