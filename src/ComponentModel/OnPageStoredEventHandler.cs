namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Representing the method for the delegate when OnPageStored event is raised.
    /// </summary>
    /// <param name="documentName">document name</param>
    /// <param name="pageNumber">page number</param>
    public delegate void OnPageStoredEventHandler(string documentName, int pageNumber);
}
