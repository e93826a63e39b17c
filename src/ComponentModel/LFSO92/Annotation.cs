using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Convert = System.Convert;
using Obnevio.Project;
using BPIClientLib;
using LFSO110Lib;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Represents an annotation in the <see cref="Annotation"> annotation hierarchy.</see>
    /// </summary>
    public class Annotation
    {
        /// <summary>
        /// Incremented once for each new instance, so the first annotation gets Id 1, the next 2.
        /// This in-memory Id is separate from LFData.Id.
        /// </summary>
        static private int IDSeed;

        // Data Elements
        [CLSCompliant(false)]
        public BPIClientLib.BPAnnotationTypeEx Type;
        public String Tag;
        /// <summary>
        /// Null means there is no repository data. Save then writes IsNil, and an existing
        /// repository annotation cannot be looked up.
        /// </summary>
        public LfAnnotationData LFData;
        public bool IsSelected;
        public bool IsModified;

        /// <summary>
        /// The field initializer runs before the constructor body. The Id is not saved to XML, so a
        /// reloaded annotation gets a new one.
        /// </summary>
        private int id = ++IDSeed;
        /// <summary>
        /// Constructs a new Annotation object.
        /// </summary>
        public Annotation()
        {
            Type = BPAnnotationTypeEx.BPAnnotationType_Unknown;
            Tag = "";
            LFData = null;
        }


        // ON SCREEN ATTRIBUTES
        public bool IsReadOnly = true;
        public bool IsVisible = true;
        public bool CanBeSelected = true;

        /// <summary>
        /// Gets the unique identifier of this annotation object.
        /// </summary>
        public int Id
        {
            get { return id; }
        }

        // Methods
        private String BYTEARRAY_TO_BASE64(byte[] data, int dataLength)
        {
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// These names are written only as TypeName. Load reads the numeric Type attribute, and any
        /// type without a case here gives "Unknown".
        /// </summary>
        private String TYPE_TO_STRING(BPAnnotationTypeEx type)
        {
            switch (type)
            {
                case BPAnnotationTypeEx.BPAnnotationType_Highlight:
                    return "Highlight";
                case BPAnnotationTypeEx.BPAnnotationType_Redaction:
                    return "Redaction";
                case BPAnnotationTypeEx.BPAnnotationType_Strikeout:
                    return "Strikeout";
                case BPAnnotationTypeEx.BPAnnotationType_Underline:
                    return "Underline";
                case BPAnnotationTypeEx.BPAnnotationType_StickyNote:
                    return "StickyNote";
                case BPAnnotationTypeEx.BPAnnotationType_Attachment:
                    return "Attachment";
                case BPAnnotationTypeEx.BPAnnotationType_TextBox:
                    return "TextBox";
                case BPAnnotationTypeEx.BPAnnotationType_Bitmap:
                    return "Bitmap";
                case BPAnnotationTypeEx.BPAnnotationType_Line:
                    return "Line";
                case BPAnnotationTypeEx.BPAnnotationType_Rectangle:
                    return "Rectangle";
                case BPAnnotationTypeEx.BPAnnotationType_Polygon:
                    return "Polygon";
                case BPAnnotationTypeEx.BPAnnotationType_Callout:
                    return "Callout";
                case BPAnnotationTypeEx.BPAnnotationType_Stamp:
                    return "Stamp";
                case BPAnnotationTypeEx.BPAnnotationType_Freehand:
                    return "Freehand";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Saves the annotation to the given writer.
        /// </summary>
        /// <param name="writer">The writer with which to save the annotation.</param>
        [CLSCompliant(false)]
        public void Save(IBPXMLMarkup writer)
        {
            // The layout is an Annotation element holding this type's attributes and any child
            // elements that subclasses add, followed by an LfData child.
            writer.WriteStartElement("Annotation", "");
            SaveProperties(writer);

            // A missing LFData is written as IsNil="1", so Load leaves LFData null instead of
            // creating empty data.
            writer.WriteStartElement("LfData", "");
            if (LFData != null)
                LFData.SaveProperties(writer);
            else
                writer.WriteAttribute("IsNil", "1");

            writer.WriteEndElement(); //!LfData
            writer.WriteEndElement(); //!Annotation 
        }

        /// <summary>
        /// Loads the properties for the annotation from the specifed reader.
        /// </summary>
        /// <param name="reader">The XML reader from which to load the properties.</param>
        [CLSCompliant(false)]
        public void Load(IBPXMLMarkup reader)
        {
            // Any element other than Annotation is ignored and the reader is not moved.
            String elementName = reader.GetCurrentElementName();

            // If we are an annotation then load it, otherwise ignore us.
            if (elementName == "Annotation")
            {
                LoadProperties(reader);

                //read the lf element
                if (reader.FindElement("LfData"))
                {
                    if (reader.ReadAttribute("IsNil") != "1")
                    {
                        LFData = new LfAnnotationData();
                        LFData.LoadProperties(reader);
                    }
                }
                // Moves on to the next element whether or not LfData was found.
                reader.ReadToNextElement();
            }
        }

        #region XML Methods
        /// <summary>
        /// Saves the annotation to the specified writer.
        /// </summary>
        /// <param name="writer">The writer with which to save the annotation.</param>
        [CLSCompliant(false)]
        protected virtual void SaveProperties(IBPXMLMarkup writer)
        {
            // TypeName is informational only; LoadProperties reads back only the numeric Type.
            writer.WriteAttribute("TypeName", TYPE_TO_STRING(Type));
            writer.WriteAttribute("Type", Convert.ToString((int)Type));
            writer.WriteAttribute("Tag", Tag);
        }

        /// <summary>
        /// Loads the annotation from the specified reader.
        /// </summary>
        /// <param name="reader">The XML reader from which to load the annoation.</param>
        [CLSCompliant(false)]
        protected virtual void LoadProperties(IBPXMLMarkup reader)
        {
            String typeString = reader.ReadAttribute("Type");
            // The number is cast without a range check, so a value with no named member is kept as
            // it is. Text that is not a number throws FormatException.
            Type = (BPAnnotationTypeEx)Convert.ToInt32(typeString);

            Tag = reader.ReadAttribute("Tag");
        }

        #endregion

        #region Save to LFSO Methods
        /// <summary>
        /// Saves the object. Note that no semantic validations are done.
        /// </summary>
        [CLSCompliant(false)]
        public virtual void SaveToLfso(ILFPage page, bool updateIfExists)
        {
        }

        /// <summary>
        /// Saves annotation properties that exist for all annotation types.
        /// </summary>
        /// <param name="pAnn">ILFAnnotation to save them into.</param>
        [CLSCompliant(false)]
        protected virtual void CommonSave(ILFAnnotation pAnn)
        {
            // Without LFData nothing common is written. Each property is assigned only when it
            // differs, so unchanged values are not pushed to the COM object.
            if (LFData != null)
            {
                // Set its comment
                if (pAnn.Comment != LFData.Comment)
                    pAnn.Comment = LFData.Comment;

                // Set its private state...
                if (pAnn.IsPrivate != LFData.IsPrivate)
                    pAnn.IsPrivate = LFData.IsPrivate;
            }
        }

        /// <summary>
        /// Gets an existing annotation to save.
        /// </summary>
        /// <param name="pPage">ILFPage that contains the annotations.</param>
        /// <returns>An ILFAnnotation.</returns>
        [CLSCompliant(false)]
        protected virtual ILFAnnotation GetExistingAnnotation(ILFPage pPage)
        {
            ILFAnnotation pAnn;
            // The repository id lives in LFData.Id. Null is returned when the page has no
            // annotations or LFData is missing.
            if (pPage.HasAnnotations() && LFData != null)
            {
                try
                {
                    pAnn = (ILFAnnotation)pPage.GetAnnotationByID(LFData.Id);
                }
                catch (COMException)
                {
                    // COM errors from the lookup reach the caller unchanged.
                    throw;
                }
            }

            else
                return null;

            return pAnn;
        }

        /// <summary>
        /// Creates a new annotation of the given type.
        /// </summary>
        /// <param name="pPage">ILFPage on which to create the annotation.</param>
        /// <param name="bpType">The type of the annotation to create.</param>
        /// <returns>An ILFAnnotation.</returns>
        [CLSCompliant(false)]
        protected virtual ILFAnnotation CreateNewAnnotation(ILFPage pPage, BPIClientLib.BPAnnotationTypeEx bpType)
        {
            // Polygon, Freehand and Unknown have no case here, so they return null and nothing is
            // added to the page.
            Annotation_Type lfType;
            switch (bpType)
            {
                case BPAnnotationTypeEx.BPAnnotationType_Highlight:
                    lfType = Annotation_Type.LFANNOTATION_HIGHLIGHT;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Redaction:
                    lfType = Annotation_Type.LFANNOTATION_REDACTION;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Strikeout:
                    lfType = Annotation_Type.LFANNOTATION_STRIKEOUT;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Underline:
                    lfType = Annotation_Type.LFANNOTATION_UNDERLINE;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_StickyNote:
                    lfType = Annotation_Type.LFANNOTATION_STICKYNOTE;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Attachment:
                    lfType = Annotation_Type.LFANNOTATION_ATTACHMENT;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_TextBox:
                    lfType = Annotation_Type.LFANNOTATION_TEXTBOX;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Bitmap:
                    lfType = Annotation_Type.LFANNOTATION_BITMAP;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Line:
                    lfType = Annotation_Type.LFANNOTATION_LINE;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Rectangle:
                    lfType = Annotation_Type.LFANNOTATION_RECTANGLE;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Callout:
                    lfType = Annotation_Type.LFANNOTATION_CALLOUT;
                    break;
                case BPAnnotationTypeEx.BPAnnotationType_Stamp:
                    lfType = Annotation_Type.LFANNOTATION_STAMP;
                    break;
                default:
                    return null;
            }

            // AddAnnotation returns an untyped object. The cast throws InvalidCastException if
            // that object is not an ILFAnnotation.
            return (ILFAnnotation)pPage.AddAnnotation(lfType);
        }

        /// <summary>
        /// Gets an already existing annotation or creates a new one.
        /// </summary>
        /// <param name="pPage">ILFPage that contains the annotations or on which to create the annotation.</param>
        /// <param name="useExisting">True if getting an already existing annotation. False if creating one.</param>
        /// <returns>An ILFAnnotation.</returns>
        [CLSCompliant(false)]
        protected virtual ILFAnnotation GetAnnotationToSave(ILFPage pPage, bool useExisting)
        {
            // With useExisting true, the annotation is looked up by LFData.Id and the result may
            // be null. With false, a new one of this Type is created, or null for an unmapped
            // type.
            if (useExisting)
                return GetExistingAnnotation(pPage);

            else
                return CreateNewAnnotation(pPage, Type);
        }

        [CLSCompliant(false)]
        protected void UpdateRectangle(ILFRectangle destination, Rectangle source)
        {
            // Copies edges, not size. Rectangle's Right is X plus Width and its Bottom is Y plus
            // Height, so X=10, Y=20, W=30, H=40 gives Left 10, Top 20, Right 40, Bottom 60.
            destination.Top = source.Top;
            destination.Bottom = source.Bottom;
            destination.Left = source.Left;
            destination.Right = source.Right;
        }

        [CLSCompliant(false)]
        protected void ConvertPoint(ILFPoint destination, Point source)
        {
            // Each coordinate is assigned only when it differs.
            if (destination.x != source.X)
                destination.x = source.X;
            if (destination.y != source.Y)
                destination.y = source.Y;
        }
        #endregion
    }
}
