namespace Obnevio.BatchProcessor
{
    /// <summary>
    /// Exposes only status, termination and a numeric ID; opening is done elsewhere.
    /// </summary>
    internal interface IConnection
    {
        /// <summary>
        /// Connection open status
        /// </summary>
        bool IsTerminated { get; }

        /// <summary>
        /// Terminating connection
        /// </summary>
        void Terminate();

        /// <summary>
        /// Connection linear ID
        /// </summary>
        int ID { get; }
    }
}
