namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Verification status of a field.
    /// </summary>
    public enum FieldVerificationStatus
    {
        /// <summary>
        /// The field is verified.
        /// </summary>
        Verified = 0,

        /// <summary>
        /// The field is not verified.
        /// </summary>
        Unverified = 1,
    }
}
