namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Interface for document store events
    /// </summary>
    public interface IDocumentStoreEvents
    {
        /// <summary>
        /// Fire OnPageStored event when page is stored.
        /// </summary>
        /// <param name="documentName">document name</param>
        /// <param name="pageNumber">page number</param>
        void FireOnPageStored(string documentName, int pageNumber);
    }
}
