using Obnevio.BatchProcessor.ComponentModel.Design;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Interface for connection
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IConnectionFactory
    {
        /// <summary>
        /// Create repository information provider
        /// </summary>
        /// <param name="connectionInfo">connection info to create repository info provider</param>
        /// <returns></returns>
        IRepositoryInfoProvider CreateRepositoryInformationProvider(ConnectionInfo connectionInfo);
        
        /// <summary>
        /// Create field validator
        /// </summary>
        /// <returns></returns>
        [System.CLSCompliant(false)]
        IFieldValidator CreateFieldValidator();

        /// <summary>
        /// Create trustee information provider
        /// </summary>
        /// <param name="connectionInfo">connection info to create trustee info provider</param>
        ITrusteeInfoProvider CreateTrusteeInfoProvider(ConnectionInfo connectionInfo);

        /// <summary>
        /// Create document store
        /// </summary>
        /// <param name="info">connection info to create document store</param>
        IDocumentStore CreateDocumentStore(ConnectionInfo info);

        /// <summary>
        /// Name of the application as registered with activation code
        /// </summary>
        string ApplicationName
        {
            // Only a getter; the application name cannot be set through this interface, which also
            // creates repository, trustee, validator and store objects from a ConnectionInfo.
            get;
        }
    }
}
