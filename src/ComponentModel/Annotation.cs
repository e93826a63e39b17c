using System;
using BPINTERFACES81Lib;
using Obnevio.BatchProcessor.ComponentModel.Annotations;
using System.Xml;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// A page annotation whose visibility, selection and edit flags share one bit set, and which
    /// saves to and loads from XML.
    /// </summary>
    public class Annotation : ICloneable
    {
        /// <summary>
        /// Shared by all instances and not thread-safe; each new annotation takes the next value as
        /// its Id, starting at 1.
        /// </summary>
        static int annotationIDSeed = 0;

        BPAnnotationTypeEx annotationType = BPAnnotationTypeEx.bpatUnknown;
        LfAnnotationData obnevioData;
        AnnotationDesignState designState = AnnotationDesignState.Visible;
        string tag = string.Empty;

        int zorder;
        int annotationId = ++annotationIDSeed;

        /// <summary>
        /// The type of the annotation.
        /// </summary>
        [CLSCompliant(false)]
        public virtual BPAnnotationTypeEx AnnotationType
        {
            get { return annotationType; }
            set { annotationType = value; }
        }

        /// <summary>
        /// An application defined tag for this annotation.
        /// </summary>
        public virtual string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Obnevio's properties for this annotation.
        /// </summary>
        public virtual LfAnnotationData ObnevioData
        {
            get { return obnevioData; }
            set { obnevioData = value; }
        }

        /// <summary>
        /// Indicates whether the annotation is read-only.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return HasState(AnnotationDesignState.ReadOnly); }
            set { SetState(AnnotationDesignState.ReadOnly, value); }
        }

        

        /// <summary>
        /// Indicates whether the annotation is currently selected.
        /// </summary>
        public virtual bool IsSelected
        {
            get { return HasState(AnnotationDesignState.Selected); }
            set { SetState(AnnotationDesignState.Selected, value); }
        }

        /// <summary>
        /// Indicates whether or not the annotation is meant to be shown.
        /// </summary>
        public virtual bool IsVisible
        {
            get { return HasState(AnnotationDesignState.Visible); }
            set { SetState(AnnotationDesignState.Visible, value); }
        }

        /// <summary>
        /// Indicates whether or not the annotation is selectable.
        /// </summary>
        public virtual bool CanBeSelected
        {
            get { return HasState(AnnotationDesignState.CanBeSelected); }
            set { SetState(AnnotationDesignState.CanBeSelected, value); }
        }

        /// <summary>
        /// Indicates whether or not the annotation requires an update.
        /// </summary>
        public virtual bool IsModified
        {
            get { return HasState(AnnotationDesignState.Modified); }
            set { SetState(AnnotationDesignState.Modified, value); }
        }

        /// <summary>
        /// An id for the annotation.
        /// </summary>
        public virtual int Id
        {
            get { return annotationId; }
            protected set { annotationId = value; }
        }

        /// <summary>
        /// The zorder of the annotation.
        /// </summary>
        public int ZOrder
        {
            get { return zorder; }
            private set { zorder = value; }
        }

        public virtual bool HasState(AnnotationDesignState state)
        {
            // True only when every bit of the given state is set, so a combined mask needs all its
            // flags present.
            return (designState & state) == state;
        }
        
        #region ICloneable Members
        
        public virtual object Clone()
        {
            // Any failure, such as a subtype without a public parameterless constructor, is
            // swallowed and the method returns null.
            try
            {
                // Have to resolve exact type.
                Annotation newAnnotation = (Annotation)Activator.CreateInstance(this.GetType());

                // Copy properties.
                newAnnotation.AnnotationType = AnnotationType;
                // ObnevioData is cloned rather than shared so edits to the copy do not affect
                // this annotation.
                newAnnotation.ObnevioData = ObnevioData != null ? ObnevioData.Clone() : null;
                newAnnotation.designState = designState;
                newAnnotation.Tag = Tag;
                // The copy keeps this annotation's Id, so a clone and its source compare the same
                // by Id.
                newAnnotation.Id = Id;
                newAnnotation.zorder = zorder;

                // return the new annotation.
                return newAnnotation;
            }
            catch
            {
                // Failure.
            }
            return null;
        }

        #endregion

        #region Serialization

        #region Binary

        /// <summary>
        /// The dataLength argument is ignored; the whole array is always encoded.
        /// </summary>
        static string ConvertToBase64(byte[] data, int dataLength)
        {
            return Convert.ToBase64String(data);
        }

        internal void Save(IBPXMLMarkup writer)
        {
            // Writes an Annotation element with its attributes, then an LfData child; a null
            // ObnevioData is written as IsNil="1" so loading leaves it null.
            writer.WriteStartElement("Annotation", string.Empty);

            SaveProperties(writer);

            writer.WriteStartElement("LfData", string.Empty);
            if (this.ObnevioData != null)
            {
                this.ObnevioData.SaveProperties(writer);
            }
            else
            {
                writer.WriteAttribute("IsNil", "1");
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        #region XmlReader

        internal virtual void Load(XmlReader reader)
        {
            if (reader.LocalName == "Annotation")
            {
                LoadProperties(reader);

                // Steps into the Annotation element when still on its start tag, then skips forward
                // to the LfData child, stopping early at the next Annotation node so one annotation's
                // data is not taken by another.
                if (reader.LocalName == "Annotation" && reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    reader.Read();
                while (!reader.EOF && (reader.LocalName != "LfData" && reader.LocalName != "Annotation"))
                {
                    reader.Read();
                }
                // ObnevioData is only replaced when LfData is present and not marked nil;
                // otherwise any existing value is kept.
                if (reader.LocalName == "LfData" && 
                    reader.GetAttribute("IsNil") != "1")
                {
                    ObnevioData = new LfAnnotationData();
                    ObnevioData.LoadProperties(reader);
                }

                // move to the end of the Annotation section.
                while (!reader.EOF && (reader.LocalName != "Annotation" ||
                    (reader.NodeType != XmlNodeType.EndElement && !reader.IsEmptyElement)))
                {
                    reader.Read();
                }
            }
        }

        protected internal virtual void LoadProperties(XmlReader reader)
        {
            string attribute = reader.GetAttribute("Type");
            // Convert.ToInt32 returns 0 for a null attribute, so a missing Type or ZOrder loads as
            // 0 rather than failing.
            AnnotationType = (BPAnnotationTypeEx)Convert.ToInt32(attribute);
            ZOrder = Convert.ToInt32(reader.GetAttribute("ZOrder"));
            Tag = reader.GetAttribute("Tag");
        }


        #endregion

        #region BPXML

        internal void Load(IBPXMLMarkup reader)
        {
            if (reader.GetCurrentElementName() == "Annotation")
            {
                // The BPXML path reads the same attributes as the XmlReader path so both formats
                // load the same values.
                LoadProperties((IBPXMLMarkup)reader);

                // Annotations have a single LfData subnode that has its own properties.
                if (reader.FindElement("LfData") && reader.ReadAttribute("IsNil") != "1")
                {
                    ObnevioData = new LfAnnotationData();
                    ObnevioData.LoadProperties((IBPXMLMarkup)reader);
                }
                reader.ReadToNextElement();
            }
        }
        #endregion BPXML

        protected internal virtual bool ShouldSave
        {
            get { return true; }
        }

        [CLSCompliant(false)]
        protected internal virtual void SaveProperties(IBPXMLMarkup writer)
        {
            // TypeName is written for readability only; loading reads back only the numeric Type.
            writer.WriteAttribute("TypeName", ConvertTypeToString(AnnotationType));
            writer.WriteAttribute("Type", Convert.ToString((int)AnnotationType));
            writer.WriteAttribute("ZOrder", Convert.ToString(zorder));
            writer.WriteAttribute("Tag", Tag);
        }

        [CLSCompliant(false)]
        protected internal virtual void LoadProperties(IBPXMLMarkup reader)
        {
            string propertyText = reader.ReadAttribute("Type");
            AnnotationType = (BPAnnotationTypeEx)Convert.ToInt32(propertyText);
            ZOrder = Convert.ToInt32(reader.ReadAttribute("ZOrder"));
            Tag = reader.ReadAttribute("Tag");
        }

        #endregion

        #endregion

        /// <summary>
        /// Sets or clears only the given bits, leaving all other state flags as they were.
        /// </summary>
        protected virtual void SetState(AnnotationDesignState state, bool isSet)
        {
            if (isSet)
            {
                designState = designState | state;
            }
            else
            {
                designState = designState & ~state;
            }
        }

        #region Type Conversions

        /// <summary>
        /// Maps each annotation type to the name written in the TypeName attribute; any unmapped
        /// value becomes "Unknown".
        /// </summary>
        static string ConvertTypeToString(BPAnnotationTypeEx type)
        {
            switch (type)
            {
                case BPAnnotationTypeEx.bpatHighlight:
                    return "Highlight";
                case BPAnnotationTypeEx.bpatRedaction:
                    return "Redaction";
                case BPAnnotationTypeEx.bpatStrikeOut:
                    return "Strikeout";
                case BPAnnotationTypeEx.bpatUnderline:
                    return "Underline";
                case BPAnnotationTypeEx.bpatStickyNote:
                    return "StickyNote";
                case BPAnnotationTypeEx.bpatAttachment:
                    return "Attachment";
                case BPAnnotationTypeEx.bpatTypedText:
                    return "TextBox";
                case BPAnnotationTypeEx.bpatBitmap:
                    return "Bitmap";
                case BPAnnotationTypeEx.bpatLine:
                    return "Line";
                case BPAnnotationTypeEx.bpatRectangle:
                    return "Rectangle";
                case BPAnnotationTypeEx.bpatPolygon:
                    return "Polygon";
                case BPAnnotationTypeEx.bpatCallout:
                    return "Callout";
                case BPAnnotationTypeEx.bpatRubberStamp:
                    return "Stamp";
                case BPAnnotationTypeEx.bpatFreehand:
                    return "Freehand";
                default:
                    return "Unknown";
            }
        }

        #endregion
    }
    
}
