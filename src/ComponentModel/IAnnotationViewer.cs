using System.Collections.Generic;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Interface for Annotation viewer
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IAnnotationViewer : Obnevio.UI.IBackendItemWithKey
    {
        /// <summary>
        /// Clear all annotations
        /// </summary>
        void ClearAnnotations();

        /// <summary>
        /// Load annotations
        /// </summary>
        /// <param name="annotationFile">annotations path</param>
        void LoadAnnotations(string annotationFile);

        /// <summary>
        /// Save annotations
        /// </summary>
        /// <param name="annotationFile">annotations path</param>
        void SaveAnnotations(string annotationFile);

        /// <summary>
        /// List of annotations
        /// </summary>
        IList<Annotation> Annotations
        {
            // Read-only property, but the returned list itself may allow adding or removing
            // annotations.
            get;
        }
    }
}
