namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// How an annotation is shared.
    /// </summary>
    public enum AnnotationProtection
    {
        /// <summary>
        /// Public annotation.
        /// </summary>
        [SRDisplayName("AnnotationProtectionPublic")]
        Public = 0,

        /// <summary>
        /// Protected annotation.
        /// </summary>
        [SRDisplayName("AnnotationProtectionProtected")]
        Protected = 1,

        /// <summary>
        /// Private annotation.
        /// </summary>
        [SRDisplayName("AnnotationProtectionPrivate")]
        Private = 2,
    }
}
