using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Design flags of an annotation.
    /// </summary>
    [Flags]
    public enum AnnotationDesignState
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0,

        /// <summary>
        /// The annotation was modified.
        /// </summary>
        Modified = 1,

        /// <summary>
        /// The annotation is read-only.
        /// </summary>
        ReadOnly = 2,

        /// <summary>
        /// The annotation is visible.
        /// </summary>
        Visible = 4,

        /// <summary>
        /// The annotation is selected.
        /// </summary>
        Selected = 8,

        /// <summary>
        /// The annotation is see through.
        /// </summary>
        SeeThru = 16,

        /// <summary>
        /// The annotation can be selected.
        /// </summary>
        CanBeSelected = 256,

        /// <summary>
        /// The annotation text is not drawn.
        /// </summary>
        DoNotDrawText = 512,

        /// <summary>
        /// Default flags.
        /// </summary>
        Default = 4,
    }
}
