namespace Obnevio.BatchProcessor
{
    /// <summary>
    /// Error IDs of the connection profile editor, as ER IDs.
    /// </summary>
    internal static class ERCodes
    {
        internal const int CANNOT_GET_REPOSITORY_LIST = ER.CannotGetRepositoryList,
            CANNOT_ESTABLISH_SESSION = ER.ConnectionValidationError,
            CANNOT_ESTABLISH_NEW_SESSION = ER.CannotEstablishNewSession;
    }

    /// <summary>
    /// Error IDs of the connection settings control, as ER IDs.
    /// </summary>
    internal static class ERROR
    {
        internal const int ERR_FAIL = ER.DefaultError,
            ERR_FAIL_LOGIN = ER.ConnectionValidationError,
            ERR_CANNOT_CONNECT_TO_SERVER = ER.CannotConnectToServer;
    }
}
