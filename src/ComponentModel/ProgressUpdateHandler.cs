namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Represents the method to be called for progress update.
    /// </summary>
    /// <param name="progress">Tasks completed.</param>
    /// <param name="totalProgress">Total tasks count.</param>
    /// <param name="statusMessage">Status messages.</param>
    public delegate void ProgressUpdateHandler(int progress, int totalProgress, string statusMessage);
}
