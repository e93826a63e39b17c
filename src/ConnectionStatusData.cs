namespace Obnevio.BatchProcessor
{
    /// <summary>
    /// Connection status data
    /// </summary>
    public struct ConnectionStatusData
    {
        /// <summary>
        /// User name
        /// </summary>
        public string User;

        /// <summary>
        /// Repository name
        /// </summary>
        public string Repository;

        /// <summary>
        /// Whether connection is terminated
        /// </summary>
        public bool IsTerminated;
    }
}
