namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Collection of delegates and events for receiving connection progress updates.
    /// </summary>
    public interface IConnectionProgress
    {
        /// <summary>
        /// Occurs when service has initialized its connections and has begun executing tasks.
        /// </summary>
        event ProgressUpdateHandler Started;
        /// <summary>
        /// Occurs when service started updating its progress.
        /// </summary>
        event ProgressUpdateHandler Update;
        /// <summary>
        /// Occurs when service has completed all tasks and is about to finalize connections.
        /// </summary>
        event System.EventHandler Ended;
    }
}
