namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Represent Obnevio tag type.
    /// </summary>
    public enum TagType
    {
        /// <summary>
        /// Represents the tag using the information icon.
        /// </summary>
        Information = 0,

        /// <summary>
        /// Represents the tag using the lock icon.
        /// </summary>
        Secure = 1,

        // Other names the code uses for the same two types.
        BasicTag = Information,
        Regular = Information,
        SecureTag = Secure,
        Secured = Secure
    }
}
