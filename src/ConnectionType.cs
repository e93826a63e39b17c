/*
 * Defines the internal connection type values.
 */
namespace Obnevio.BatchProcessor
{
    internal enum ConnectionType
    {
        Gau = 0,
        /// <summary>
        /// Members count up from zero, so TisWeb is 4.
        /// </summary>
        Baz,
        BazWeb,
        Tis,
        TisWeb
    }
}
