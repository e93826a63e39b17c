using System;
using System.Collections.Generic;
using System.Linq;

namespace Obnevio.BatchProcessor.ComponentModel {
    public partial class RepositoryInfo {
        /// <summary>
        /// This class is used to help with the tracking of unused items in memory.
        /// </summary>
        private class UnusedItemTracking {
            /// <summary>
            /// Snapshots of the caches taken when tracking starts. An item still in a snapshot
            /// counts as unused.
            /// </summary>
            private List<TemplateProperties> templates;
            private List<FieldProperties> fields;
            private List<TagProperties> tags;

            /// <summary>Creates an instance of the unused item tracking class.</summary>
            /// <param name="repositoryInfo">The RepositoryInfo to track.</param>
            public UnusedItemTracking(RepositoryInfo repositoryInfo) {
                // A null cache gives an empty snapshot, so every item archived later counts as
                // used.
                if(repositoryInfo.templateCache == null) {
                    this.templates = new List<TemplateProperties>();
                } else {
                    this.templates = new List<TemplateProperties>(repositoryInfo.templateCache);
                }
                if(repositoryInfo.additionalFieldCache == null) {
                    this.fields = new List<FieldProperties>();
                } else {
                    this.fields = new List<FieldProperties>(repositoryInfo.additionalFieldCache);
                }

                // The tag snapshot starts empty, so every tag counts as used.
                if (this.tags == null) {
                    // tags handled differently since there is only one list of fields, so we don't 
                    // have the same issue with additional fields and accidentally getting wiped out
                    // because they are not associated with a template
                    tags = new List<TagProperties>();
                } else {
                    tags = new List<TagProperties>(repositoryInfo.tagCache);

                }
            }

            /// <summary>
            /// Called to tell the Unused Item Tracker that 
            /// the user is using the given item.
            /// </summary>
            /// <param name="template">The template being used.</param>
            public void RemoveTemplate(TemplateProperties template) {
                // Removal means "in use". Only the first equal entry is removed, and removing an
                // item that is not present does nothing.
                templates.Remove(template);
            }

            /// <summary>
            /// Called to tell the Unused Item Tracker that 
            /// the user is using the given item.
            /// </summary>
            /// <param name="field">The field being used.</param>
            public void RemoveField(FieldProperties field) {
                fields.Remove(field);
            }

            public void RemoveTag(TagProperties tag) {
                tags.Remove(tag);
            }

            public bool IsTagUsed(TagProperties tag) {
                // Used means no longer present in the snapshot, either reported through RemoveTag
                // or never captured.
                return !tags.Contains(tag);
            }

            /// <summary>
            /// Called to determine if the given template is used.
            /// </summary>
            /// <param name="template">The template to look for.</param>
            /// <returns>
            /// True, if the template is being used, otherwise false.
            /// </returns>
            public bool IsTemplateUsed(TemplateProperties template) {
                // An item added after the snapshot was taken is never contained, so it always
                // reports as used.
                return !templates.Contains(template);
            }

            /// <summary>
            /// Called to determine if the given field is used.
            /// </summary>
            /// <param name="field">The field to look for.</param>
            /// <returns>
            /// True, if the field is being used, otherwise false.
            /// </returns>
            public bool IsFieldUsed(FieldProperties field) {
                return !fields.Contains(field);
            }
        }
    }
}
