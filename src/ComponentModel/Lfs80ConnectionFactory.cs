using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Factory for Lfso 8 and 9 classes.
    /// </summary>
    public class Lfs80ConnectionFactory : IConnectionFactory
    {
        #region IConnectionFactory Members
        /// <summary>
        /// Creates the IRepositoryInfoProvider used to get doc templates and volume IDs.
        /// </summary>
        /// <param name="connectionInfo">The connection info that defines the given connection.</param>
        /// <returns>An IRepositoryInfoProvider used to get doc templates and volume IDs.</returns>
        [CLSCompliant(false)]
        public virtual IRepositoryInfoProvider CreateRepositoryInformationProvider(ConnectionInfo connectionInfo)
        {
            // Each create call opens its own Lfso92Connection from the connection info. Objects
            // made by separate calls share no connection object.
            return new LFSO92.DocumentClassInfoProvider(new LFSO92.Lfso92Connection(connectionInfo));
        }

        /// <summary>
        /// Gets the field validator.
        /// </summary>
        [CLSCompliant(false)]
        public Design.IFieldValidator CreateFieldValidator()
        {
            // This factory supplies no field validator, so callers always receive null.
            return null;
        }

        /// <summary>
        /// Creates the ITrusteeInfoProvider used to get tags and templates and their associated trustees.
        /// </summary>
        /// <param name="connectionInfo"></param>
        /// <returns></returns>
        public ITrusteeInfoProvider CreateTrusteeInfoProvider(ConnectionInfo connectionInfo)
        {
            return new LFSO92.TrusteeInfoProvider(new LFSO92.Lfso92Connection(connectionInfo));
        }

        /// <summary>
        /// Creates a new IDocumentStore
        /// </summary>
        /// <param name="info">The connection info to create the document store with.</param>
        /// <returns>a new IDocumentStore object.</returns>
        public IDocumentStore CreateDocumentStore(ConnectionInfo info)
        {
            return new LFSO92.DocumentStore(new LFSO92.Lfso92Connection(info));
        }

        /// <summary>
        /// Gets the application name.
        /// </summary>
        public string ApplicationName
        {
            // A fixed name, the same for every connection.
            get { return "BatchProcessor"; }
        }
        #endregion
    }
}
