/*
 * Hands out repository info, trustee info and document store objects. It asks an optional parent
 * factory first and otherwise builds objects on an Lfso92Connection. Fallback connections use the
 * ConnectionInfo argument if one is given, then the stored info, then a parameterless connection.
 * The stored info comes from the constructor or from the first CreateDocumentStore call, so that
 * call changes what later provider fallbacks connect with.
 */
using Obnevio.BatchProcessor.Utils;
using Obnevio.BatchProcessor.ComponentModel.Design;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    class ClientConnectionFactory : IConnectionFactory
    {
        /// <summary>
        /// Set by the ConnectionInfo constructor. It is overwritten by any CreateDocumentStore call
        /// made while no store is cached yet.
        /// </summary>
        private ConnectionInfo info;
        private IConnectionFactory parentFactory;
        /// <summary>
        /// Cached after first creation. Later CreateDocumentStore calls return it whatever
        /// ConnectionInfo they pass.
        /// </summary>
        private IDocumentStore documentStore;


        public ClientConnectionFactory()
        {
        }

        public ClientConnectionFactory(ConnectionInfo info)
        {
            this.info = info;
        }

        public ClientConnectionFactory(IConnectionFactory parentFactory)
        {
            this.parentFactory = parentFactory;
        }

        public IRepositoryInfoProvider CreateRepositoryInformationProvider(ConnectionInfo connectionInfo)
        {
            if (this.parentFactory != null)
            {
                // A null from the parent falls through to the local fallbacks below rather than
                // being returned.
                IRepositoryInfoProvider infoProvider = this.parentFactory.CreateRepositoryInformationProvider(connectionInfo);
                if (infoProvider != null)
                {
                    return infoProvider;
                }
            }
            if (connectionInfo != null)
            {
                return new DocumentClassInfoProvider(new Lfso92Connection(connectionInfo));
            }
            if (this.info == null)
            {
                return new DocumentClassInfoProvider(new Lfso92Connection());
            }
            return new DocumentClassInfoProvider(new Lfso92Connection(info));
        }

        public IFieldValidator CreateFieldValidator()
        {
            if (this.parentFactory != null)
            {
                IFieldValidator validator = this.parentFactory.CreateFieldValidator();
                if (validator != null)
                {
                    return validator;
                }
            }
            // Without a parent factory, or when the parent returns null, the caller receives null.
            return null;
        }

        public ITrusteeInfoProvider CreateTrusteeInfoProvider(ConnectionInfo connectionInfo)
        {
            if (this.parentFactory != null)
            {
                ITrusteeInfoProvider provider = this.parentFactory.CreateTrusteeInfoProvider(connectionInfo);
                if (provider != null)
                {
                    return provider;
                }
            }
            // As for the repository provider, a connection info passed as an argument takes
            // priority over the stored one.
            if (connectionInfo != null)
            {
                return new TrusteeInfoProvider(new Lfso92Connection(connectionInfo));
            }
            if (this.info == null)
            {
                return new TrusteeInfoProvider(new Lfso92Connection());
            }
            return new TrusteeInfoProvider(new Lfso92Connection(info));
        }

        public IDocumentStore CreateDocumentStore(ConnectionInfo info)
        {
            if (this.documentStore != null)
            {
                return this.documentStore;
            }

            // Stored before the parent is asked. A null argument therefore clears the
            // constructor's info and selects the parameterless connection below.
            this.info = info;

            if (this.parentFactory != null)
            {
                // A null from the parent is not cached: the field stays null, and the fallback
                // below fills it.
                this.documentStore = this.parentFactory.CreateDocumentStore(info);
                if (this.documentStore != null)
                {
                    return this.documentStore;
                }
            }

            // No Document Store from parent factory
            if (this.info == null)
            {
                var connection = new Lfso92Connection();
                this.documentStore = new DocumentStore(connection);
            }
            else
            {
                var connection = new Lfso92Connection(this.info);
                // Only this branch passes the repository named in the info to the DocumentStore.
                this.documentStore = new DocumentStore(connection, this.info.Repository);
            }

            return this.documentStore;
        }

        public string ApplicationName
        {
            get
            {
                // The name comes from the parent only; when there is no parent, Errors.Null is
                // returned.
                return (this.parentFactory == null) ? Errors.Null : this.parentFactory.ApplicationName;
            }
        }
    }
}
