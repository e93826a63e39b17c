using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Implemented by objects that hold a repository connection.
    /// </summary>
    [CLSCompliant(false)]
    public interface ISupportConnections
    {
        /// <summary>
        /// Gets the connection factory.
        /// </summary>
        [CLSCompliant(false)]
        IConnectionFactory ConnectionFactory { get; }

        /// <summary>
        /// Gets the connection information.
        /// </summary>
        Obnevio.BatchProcessor.ConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Gets the connection profile.
        /// </summary>
        Obnevio.BatchProcessor.ConnectionProfile ConnectionProfile { get; }

        /// <summary>
        /// Gets the repository.
        /// </summary>
        RepositoryInfo Repository { get; }

        /// <summary>
        /// Applies a change of authentication.
        /// </summary>
        /// <param name="newProfile">The new connection profile.</param>
        /// <returns><c>true</c> if the change was applied; otherwise, <c>false</c>.</returns>
        bool ApplyAuthenticationChange(Obnevio.BatchProcessor.ConnectionProfile newProfile);
    }
}
