namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Interface for trustee information provider
    /// </summary>
    public interface ITrusteeInfoProvider : System.IDisposable
    {
        /// <summary>
        /// Get groups
        /// </summary>
        System.Collections.Generic.IEnumerable<string> Groups { get; }
  
        /// <summary>
        /// Get user name
        /// </summary>
        string UserName { get; }
        /// <summary>
        /// Get repository name
        /// </summary>
        string RepositoryName { get; }

        /// <summary>
        /// Get attribute from all members
        /// </summary>
        /// <param name="name">attribute name</param>
        string GetAttribute(string name);
    
        /// <summary>
        /// Set attribute
        /// </summary>
        /// <param name="name">attribute name</param>
        /// <param name="value">attribute value</param>
        void SetAttribute(string name, string value);

        /// <summary>
        /// Get attributes
        /// </summary>
        /// <param name="filters">attribute filters</param>
        System.Collections.Generic.IDictionary<string, string> GetAttributes(string[] filters);

        /// <summary>
        /// Get group attribute
        /// </summary>
        /// <param name="group">group name</param>
        /// <param name="attribute">attribute name</param>
        string GetGroupAttribute(string group, string attribute);
      
        /// <summary>
        /// Set group attribute
        /// </summary>
        /// <param name="group">group name</param>
        /// <param name="attribute">attribute name</param>
        /// <param name="value">attribute value</param>
        void SetGroupAttribute(string group, string attribute, string value);

        /// <summary>
        /// Get group attributes
        /// </summary>
        /// <param name="group">group name</param>
        /// <param name="filters">attribute filters</param>
        System.Collections.Generic.IDictionary<string, string> GetGroupAttributes(string group, string[] filters);

        /// <summary>
        /// Update trustee information
        /// </summary>
        void Update();
    }
}
