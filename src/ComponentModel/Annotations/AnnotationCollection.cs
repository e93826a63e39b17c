/*
 * Holds annotations as a list, adding lookup by Id and bulk removal to the list behavior inherited
 * from ListBase.
 */
using Obnevio.Collections;
using System.Collections;
using System.Collections.Generic;

namespace Obnevio.BatchProcessor.ComponentModel.Annotations
{
    public class AnnotationCollection : ListBase<Annotation>
    {
        /// <summary>
        /// Scans the list in order and returns the first annotation whose Id matches, or null when
        /// none does. With duplicate Ids, the earlier one wins.
        /// </summary>
        public Annotation GetAnnotationById(int annotationId)
        {
            using (IEnumerator<Annotation> enumerator = this.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Annotation current = enumerator.Current;
                    if (current.Id == annotationId)
                        return current;
                }
            }
            return (Annotation)null;
        }

        /// <summary>
        /// Removes each given annotation in turn through the inherited Remove.
        /// </summary>
        public void RemoveRange(IEnumerable<Annotation> annotations)
        {
            foreach (Annotation annotation in annotations)
                this.Remove(annotation);
        }
    }
}
