using Obnevio.BatchProcessor.ComponentModel.Annotations;


using BPINTERFACES81Lib;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    /// <summary>
    /// Contains methods and properties used to manipulate projection annotations.
    /// </summary>
    public class RedactionAnnotation : LinkedAnnotation
    {
        /// <summary>
        /// RedactionAnnotation constructor
        /// </summary>
        public RedactionAnnotation()
        {
            // Redactions start see-through; clearing IsSeeThru makes them opaque.
            this.SetState(AnnotationDesignState.SeeThru, true);
            // Replaces the hyperlink type set by the LinkedAnnotation constructor.
            this.AnnotationType = BPAnnotationTypeEx.BP_ANNOTATION_TYPE_EX_PROJECTION;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is see through.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is see through; otherwise, <c>false</c>.
        /// </value>
        public bool IsSeeThru
        {
            get
            {
                // Kept in the shared design-state flags rather than in a field of this class.
                return this.HasState(AnnotationDesignState.SeeThru);

            }

            set
            {
                this.SetState(AnnotationDesignState.SeeThru, value);
            }
        }
    }
}
