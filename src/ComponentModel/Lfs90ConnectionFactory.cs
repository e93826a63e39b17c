/*
 * Builds LFSO 9.0 repository objects from a ConnectionInfo, wrapping a newly created
 * Lfso90Connection in each provider or store, so no connection is shared between calls.
 */
using System;
using Obnevio.BatchProcessor.ComponentModel.Design;
using Obnevio.BatchProcessor.ComponentModel.LFSO90;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Create the Connection objects for LFSO 9.0 repository.
    /// </summary>
    public class Lfs90ConnectionFactory : IConnectionFactory
    {
        [CLSCompliant(false)]
        public virtual IRepositoryInfoProvider CreateRepositoryInformationProvider(ConnectionInfo connectionInfo)
        {
            // A null connection info gives null rather than a provider.
            if (connectionInfo != null)
            {
                return new DocumentClassInfoProvider(new Lfso90Connection(connectionInfo));
            }

            return null;
        }

        [CLSCompliant(false)]
        public IFieldValidator CreateFieldValidator()
        {
            // No field validator is supplied, so callers always receive null.
            return null;
        }

        public ITrusteeInfoProvider CreateTrusteeInfoProvider(ConnectionInfo connectionInfo)
        {
            return new TrusteeInfoProvider(new Lfso90Connection(connectionInfo));
        }

        public IDocumentStore CreateDocumentStore(ConnectionInfo info)
        {
            // The connection is also given the calling thread's managed ID as a string, so stores
            // created on different threads pass different values.
            return new DocumentStore(new Lfso90Connection(info, System.Threading.Thread.CurrentThread.ManagedThreadId.ToString()), false);
        }

        public string ApplicationName
        {
            get { return "BatchProcessor"; }
        }

        public object CreateDirectConnection(ConnectionInfo info)
        {
            // Returned untyped; callers must cast to use it.
            return new Lfso90Connection(info);
        }
    }
}
