/*
 * Writes a list of in-memory annotation models onto an ILFPage from LFSO110Lib.
 * AddAnnotationsToPage loops over the list held since construction and passes each item to
 * SaveAnnotationToLfso. That method switches on AnnotationType and calls the matching typed
 * SaveAnnotation overload. Each overload gets a target from GetAnnotationToSave, which either adds
 * a new page annotation or looks one up by id, and applies the shared properties in CommonSave. It
 * then copies its own type-specific properties, writing most of them only when the value differs
 * from what the target already holds. Small helpers copy rectangles, points and vector paths
 * between System.Drawing values and the library's rectangle and point objects.
 */
using BPINTERFACES81Lib;
using Obnevio.BatchProcessor.ComponentModel.Annotations;
using Obnevio.Project;
using LFSO110Lib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO90
{
    /// <summary>
    /// Holds no page of its own: the page is passed to each call, so one instance can write the
    /// same annotation list onto several pages.
    /// </summary>
    internal class AnnotationUtility
    {
        /// <summary>
        /// Filled once in the constructor and only read afterwards; AddAnnotationsToPage walks it
        /// in insertion order.
        /// </summary>
        private List<Annotation> annotations;

        public AnnotationUtility(IEnumerable<Annotation> annotations)
        {
            // AddRange enumerates the source once, here, so later changes to that sequence do not
            // change what gets written.
            this.annotations = new List<Annotation>();
            this.annotations.AddRange(annotations);
        }

        /// <summary>
        /// Each annotation is saved with updateIfExists set to false, so GetAnnotationToSave always
        /// takes the CreateNewAnnotation path and adds a new page annotation rather than looking
        /// one up by id.
        /// </summary>
        public void AddAnnotationsToPage(ILFPage page, bool updateAtEnd = false)
        {
            foreach (Annotation annotation in this.annotations)
            {
                this.SaveAnnotationToLfso(annotation, page, false);
            }
            // page.Update runs once, after all annotations are written, and only when the caller
            // asks for it; with the default false, committing the page is left to the caller.
            if (updateAtEnd)
            {
                page.Update();
            }
        }

        /// <summary>
        /// Maps a zero-based position in the model's rectangle list to the page annotation's
        /// one-based Rectangle collection, reusing an existing rectangle when there is one and
        /// adding a new one otherwise.
        /// </summary>
        private ILFRectangle GetRectangle(ILFLinkedAnnotation pAnn, int index)
        {
            try 
            {
                // The index is 0 based while the getter index is 1 based.
                if (pAnn.RectangleCount >= (index + 1))
                {
                    // Example: with RectangleCount 2, index 1 reads Rectangle[2], while index 2
                    // fails the 2 >= 3 test and falls through to AddRectangle.
                    return pAnn.Rectangle[index + 1];
                }
            }
            catch (COMException ex)
            {
                // After the error is shown the method does not return here; it falls through and
                // adds a fresh rectangle, so the caller still receives a rectangle to fill.
                BaseProject.ShowErrorMessage(ex);
            }

            // Reached whenever the requested position is past the end. Because UpdateRectangles
            // asks for positions in increasing order, each new rectangle is appended at the next
            // slot.
            return pAnn.AddRectangle();
        }

        /// <summary>
        /// Makes the page annotation's rectangle list match the model's list: positions that exist
        /// are overwritten in place, missing ones are appended, and surplus ones are removed from
        /// the end.
        /// </summary>
        protected virtual void UpdateRectangles(ILFLinkedAnnotation pAnn, Obnevio.BatchProcessor.ComponentModel.Annotations.LinkedAnnotation annotation)
        {
            // Captured before the loop so the removal step compares against the original count;
            // rectangles appended by the loop raise RectangleCount but never make this value
            // exceed the model's count.
            int rectangleCount = pAnn.RectangleCount;

            // Update or add rectangles
            for (int i = 0; i < annotation.Rectangles.Count; i++)
            {
                // GetRectangle returns the existing rectangle at this position or appends a new
                // one.
                ILFRectangle myRect = this.GetRectangle(pAnn, i);
                this.UpdateRectangle(myRect, annotation.Rectangles[i]);
            }

            // Remove Extra Rectangles
            if (rectangleCount > annotation.Rectangles.Count)
            {
                // Removes from the highest one-based index downward so the lower indices still to
                // be visited keep their positions. Example: 5 existing and 3 in the model removes
                // Rectangle[5], then Rectangle[4].
                for (int i = rectangleCount; i > annotation.Rectangles.Count; i--)
                {
                    // i is already one-based here, unlike the zero-based loop above, so no +1 is
                    // applied.
                    LFRectangle rect = pAnn.Rectangle[i];
                    pAnn.RemoveRectangle(rect);
                }
            }
        }

        /// <summary>
        /// The overload is picked by the `as` cast in each case. The cast yields null when the
        /// object is not of that class.
        /// </summary>
        private void SaveAnnotationToLfso(Annotation ann, ILFPage page, bool updateIfExists)
        {
            var annotationType = ann.AnnotationType;
            // Several type codes share an overload: Bookmark, Hilite, TextLink and Strikethrough
            // all go to the LinkedAnnotation writer, and PolyLine and CustomVectorAnnotation both
            // go to the VectorAnnotation writer. The type code itself is not passed on;
            // CreateNewAnnotation reads it again from ann.AnnotationType.
            switch (annotationType)
            {
                case BPAnnotationTypeEx.bptAttachment:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.AttachmentAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptBitmap:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.BitmapAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptBookmark:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.LinkedAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptCallout:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.CalloutAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptCustomVectorAnnotation:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.VectorAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptHilite:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.LinkedAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptLine:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.LineAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptPolyLine:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.VectorAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptRectangle:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.RectangleAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptRubberStamp:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.StampAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptStickyNote:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.StickyNoteAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptTextLink:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.LinkedAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptText:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.TextboxAnnotation, page, updateIfExists);
                    break;
                case BPAnnotationTypeEx.bptStrikethrough:
                    this.SaveAnnotation(ann as Obnevio.BatchProcessor.ComponentModel.Annotations.LinkedAnnotation, page, updateIfExists);
                    break;
                // Type codes not listed here are skipped silently: nothing is added to the page
                // and no error is raised.
                default:
                    break;
            }
        }

        /// <summary>
        /// (BPAnnotationFactoryEx.cs) Obtains an annotation to save opened from the lfpage.
        /// To try opening an existing annotation. 
        /// </summary>
        private LFSO110Lib.ILFAnnotation GetAnnotationToSave(Annotation annotation, LFSO110Lib.ILFPage pPage, bool useExisting)
        {
            // With useExisting true the result comes from an id lookup and can be null. With false
            // a new annotation is added to the page, unless the type has no mapping in
            // CreateNewAnnotation.
            if (useExisting)
            {
                return this.GetExistingAnnotation(annotation, pPage);
            }
            else
            {
                return this.CreateNewAnnotation(pPage, annotation.AnnotationType);
            }
        }

        /// <summary>
        /// Copies all four edges unconditionally, unlike most other setters here, which compare
        /// first.
        /// </summary>
        private void UpdateRectangle(LFSO110Lib.ILFRectangle destination, System.Drawing.Rectangle source)
        {
            destination.Top = source.Top;
            destination.Bottom = source.Bottom;
            destination.Left = source.Left;
            destination.Right = source.Right;
        }

        private LFSO110Lib.ILFAnnotation GetExistingAnnotation(Annotation annotation, LFSO110Lib.ILFPage pPage)
        {
            // The page has annotations and this annotation has obnevio data with an id.
            if (pPage.HasAnnotations() && annotation.ObnevioData != null)
            {
                // The id lookup runs only when the page already has annotations and the source
                // carries Obnevio data. Otherwise null is returned.
                return (ILFAnnotation)pPage.GetAnnotationByID(annotation.ObnevioData.Id);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates an annotation of the given type.
        /// </summary>
        private LFSO110Lib.ILFAnnotation CreateNewAnnotation(LFSO110Lib.ILFPage pPage, BPINTERFACES81Lib.BPAnnotationTypeEx bpType)
        {
            // Give default value so the code does not complain as it can not figure it means to be null
            LFSO110Lib.Annotation_Type type = LFSO110Lib.Annotation_Type.laUnknown;

            // Translate BP Type to LFSO Type.
            switch (bpType)
            {
                // Each case maps a model type code to the library's Annotation_Type of the same
                // kind, one to one. A type added to SaveAnnotationToLfso also needs an entry here,
                // or the default case returns null.
                case BPAnnotationTypeEx.bptBookmark:
                    type = LFSO110Lib.Annotation_Type.laBookmark;
                    break;
                case BPAnnotationTypeEx.bptTextLink:
                    type = LFSO110Lib.Annotation_Type.laTextLink;
                    break;
                case BPAnnotationTypeEx.bptHilite:
                    type = LFSO110Lib.Annotation_Type.laHilite;
                    break;
                case BPAnnotationTypeEx.bptStrikethrough:
                    type = LFSO110Lib.Annotation_Type.laStrikethrough;
                    break;
                case BPAnnotationTypeEx.bptStickyNote:
                    type = LFSO110Lib.Annotation_Type.laStickyNote;
                    break;
                case BPAnnotationTypeEx.bptAttachment:
                    type = LFSO110Lib.Annotation_Type.laAttachment;
                    break;
                case BPAnnotationTypeEx.bptText:
                    type = LFSO110Lib.Annotation_Type.laText;
                    break;
                case BPAnnotationTypeEx.bptBitmap:
                    type = LFSO110Lib.Annotation_Type.laBitmap;
                    break;
                case BPAnnotationTypeEx.bptLine:
                    type = LFSO110Lib.Annotation_Type.laLine;
                    break;
                case BPAnnotationTypeEx.bptPolyLine:
                    type = LFSO110Lib.Annotation_Type.laPolyLine;
                    break;
                case BPAnnotationTypeEx.bptRectangle:
                    type = LFSO110Lib.Annotation_Type.laRectangle;
                    break;
                case BPAnnotationTypeEx.bptCallout:
                    type = LFSO110Lib.Annotation_Type.laCallout;
                    break;
                case BPAnnotationTypeEx.bptRubberStamp:
                    type = LFSO110Lib.Annotation_Type.laRubberStamp;
                    break;
                case BPAnnotationTypeEx.bptCustomVectorAnnotation:
                    type = LFSO110Lib.Annotation_Type.laCustomVectorAnnotation;
                    break;
                default:
                    return null; // For custom annotations this will always return null.
            }

            // Add annotation to page!
            return (LFSO110Lib.ILFAnnotation)pPage.AddAnnotation(type);
        }

        /// <summary>
        /// Every SaveAnnotation overload calls this right after obtaining its target, so shared
        /// properties are set before type-specific ones.
        /// </summary>
        private void CommonSave(Annotation annotation, LFSO110Lib.ILFAnnotation pAnn)
        {
            // Comment, privacy and protection are copied only when Obnevio data is present.
            // ZOrder below is copied in every case.
            if (annotation.ObnevioData != null)
            {
                // Only modify if different
                if (pAnn.Comment != annotation.ObnevioData.Comment)
                {
                    pAnn.Comment = annotation.ObnevioData.Comment;
                }

                // Only modify if different
                if (pAnn.IsPrivate != annotation.ObnevioData.IsPrivate)
                {
                    pAnn.IsPrivate = annotation.ObnevioData.IsPrivate;
                }

                // Only modify if different
                if (pAnn.Protected != annotation.ObnevioData.IsProtected)
                {
                    pAnn.Protected = annotation.ObnevioData.IsProtected;
                }
            }

            // Only if different
            if (pAnn.ZOrder != annotation.ZOrder)
            {
                pAnn.ZOrder = annotation.ZOrder;
            }
        }

        /// <summary>
        /// Writes each coordinate only when it differs, so a point already at the target position
        /// is not touched.
        /// </summary>
        private void ConvertPoint(LFSO110Lib.ILFPoint destination, System.Drawing.Point source)
        {
            // Only modify if different
            if (destination.x != source.X)
            {
                destination.x = source.X;
            }

            // Only modify if different
            if (destination.y != source.Y)
            {
                destination.y = source.Y;
            }
        }

        /// <summary>
        /// Properties are written in order: common properties, mime type, icon, embedded data, file
        /// name, and finally position.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.AttachmentAnnotation annotation, LFSO110Lib.ILFPage page, bool updateIfExists)
        {
            var annToSave = (LFSO110Lib.ILFAttachmentAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if (annToSave.MimeType != annotation.MimeType)
            {
                annToSave.MimeType = annotation.MimeType;
            }

            if (annotation.Icon != null && annotation.IconLength > 0)
            {
                // Assigning "Icon" allows access to icon which is a custom boxbc picture. 
                // The icon data is obtained from file, not passed into the clsAttachmentAnnotation class. 
                // This does not seem to be implemented. Setting does nothing, getting gets an empty icon.
                annToSave.Icon = annotation.Icon;
            }

            // Assigning data allows files to be embedded into annotation for ex: excel file
            if (annotation.DataLength > 0)
            {
                // Open takes the byte count before Write, and Close ends the stream; data is
                // embedded only when DataLength is positive, so a zero-length model leaves any
                // existing attachment data untouched.
                LFAttachmentWriteStream writeStream = annToSave.WriteStream;
                writeStream.Open(annotation.DataLength);
                writeStream.Write(annotation.Data);
                writeStream.Close();
            }

            // Only modify if different
            if (annToSave.Filename != annotation.Filename)
            {
                annToSave.Filename = annotation.Filename;
            }

            // Always Set position!!
            System.Drawing.Point pos = new System.Drawing.Point(annotation.X, annotation.Y);
            // Written even when X and Y equal the defaults, because the model carries no "unset"
            // marker for the position; ConvertPoint still writes only the coordinates that differ.
            this.ConvertPoint(annToSave.Position, pos);
        }

        /// <summary>
        /// Copies opacity, rotation, image bytes and bounds; the bounds are always written last
        /// through UpdateRectangle.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.BitmapAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            var annToSave = (LFSO110Lib.ILFBitmapAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if (annToSave.Opacity != annotation.Opacity && annotation.Opacity != -1)
            {
                // An Opacity of -1 in the model skips this write and keeps the target's current
                // opacity. The same guard appears in the callout, line, rectangle and stamp
                // writers.
                annToSave.Opacity = (short)annotation.Opacity;
            }

            // Only modify if different
            if (annToSave.Rotation != annotation.Rotation)
            {
                annToSave.Rotation = annotation.Rotation;
            }

            // The bitmap is replaced only when both a positive length and a non-null buffer are
            // present; otherwise the target keeps its image.
            if (annotation.DataLength > 0 && annotation.Data != null)
            {
                annToSave.Bitmap = annotation.Data;
            }

            this.UpdateRectangle(annToSave.Rectangle, annotation.Rectangle);
        }

        /// <summary>
        /// Colors are compared and written as OLE colors; the enum-typed style fields are compared
        /// as ints and cast back to the library enums on write.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.CalloutAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            var annToSave = (LFSO110Lib.ILFCalloutAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if (annToSave.LineColor != ColorTranslator.ToOle(annotation.LineColor))
            {
                // ColorTranslator.ToOle returns an int with red in the low byte. Color.Red, for
                // example, gives 255, so the cast to uint keeps the same value for ordinary
                // colors.
                annToSave.LineColor = (uint)ColorTranslator.ToOle(annotation.LineColor);
            }

            // Only modify if different
            if (annToSave.FillColor != ColorTranslator.ToOle(annotation.FillColor))
            {
                annToSave.FillColor = (uint)ColorTranslator.ToOle(annotation.FillColor);
            }

            // Only modify if different
            if (annToSave.Text != annotation.Text)
            {
                annToSave.Text = annotation.Text;
            }

            // Only modify if different
            if (annToSave.Thickness != annotation.Thickness)
            {
                annToSave.Thickness = (short)annotation.Thickness;
            }

            // Only modify if different
            if ((int)annToSave.Direction != annotation.Direction)
            {
                // The model stores Direction, LineStyle and FocusStyle as plain ints, which are
                // cast straight to the library enums with no range check.
                annToSave.Direction = (LFSO110Lib.Direction)annotation.Direction;
            }

            // Only modify if different
            if ((int)annToSave.LineStyle != annotation.LineStyle)
            {
                annToSave.LineStyle = (LFSO110Lib.Line_Style)annotation.LineStyle;
            }

            // Only modify if different
            if ((int)annToSave.FocusStyle != annotation.FocusStyle)
            {
                annToSave.FocusStyle = (LFSO110Lib.Line_Ending)annotation.FocusStyle;
            }

            // Only modify if different
            if (annToSave.Opacity != annotation.Opacity && annotation.Opacity != -1)
            {
                annToSave.Opacity = (short)annotation.Opacity;
            }

            // Only modify if different
            if (annToSave.TextSize != annotation.TextSize)
            {
                annToSave.TextSize = annotation.TextSize;
            }

            // Always Set position!!
            System.Drawing.Point pos = new System.Drawing.Point(annotation.FocusX, annotation.FocusY);
            // The focus point is where the callout points; the box itself is set from
            // annotation.Rectangle on the next line.
            this.ConvertPoint(annToSave.FocusPosition, pos);

            this.UpdateRectangle(annToSave.Rectangle, annotation.Rectangle);
        }

        /// <summary>
        /// A line's appearance comes from opacity, thickness, style, start and end colors, and the
        /// styles at each end. Its geometry comes from exactly two points.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.LineAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            var annToSave = (LFSO110Lib.ILFLineAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if (annToSave.Opacity != annotation.Opacity && annotation.Opacity != -1)
            {
                annToSave.Opacity = (short)annotation.Opacity;
            }

            // Only modify if different
            if (annToSave.Thickness != annotation.Thickness)
            {
                annToSave.Thickness = (short)annotation.Thickness;
            }

            // Only modify if different
            if ((int)annToSave.LineStyle != annotation.LineStyle)
            {
                annToSave.LineStyle = (LFSO110Lib.Line_Style)annotation.LineStyle;
            }

            if (annToSave.Color != ColorTranslator.ToOle(annotation.LineColor))
            {
                annToSave.Color = (uint)ColorTranslator.ToOle(annotation.LineColor);
            }

            if (annToSave.EndColor != ColorTranslator.ToOle(annotation.EndColor))
            {
                annToSave.EndColor = (uint)ColorTranslator.ToOle(annotation.EndColor);
            }

            // Only modify if different
            if ((int)annToSave.BeginStyle != annotation.BeginStyle)
            {
                annToSave.BeginStyle = (LFSO110Lib.Line_Ending)annotation.BeginStyle;
            }

            // Only modify if different
            if ((int)annToSave.EndStyle != annotation.EndStyle)
            {
                annToSave.EndStyle = (LFSO110Lib.Line_Ending)annotation.EndStyle;
            }

            // Only a list of exactly two points is treated as begin and end; with any other count
            // both positions on the target stay as they were.
            if (annotation.Points.Count == 2)
            {
                // Only modify if different
                this.ConvertPoint(annToSave.BeginPosition, annotation.Points[0]);

                // Only modify if different
                this.ConvertPoint(annToSave.EndPosition, annotation.Points[1]);
            }
        }

        /// <summary>
        /// Serves bookmark, highlight, text-link and strikethrough models, which differ only in the
        /// type created. Their span is described by rectangles plus Start and End.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.LinkedAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            var annToSave = (LFSO110Lib.ILFLinkedAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Runs before the color and range are set, so the rectangle list is already resized
            // when those properties change.
            this.UpdateRectangles(annToSave, annotation);

            // Only modify if different
            if (annToSave.Color != ColorTranslator.ToOle(annotation.Color))
            {
                annToSave.Color = (uint)ColorTranslator.ToOle(annotation.Color);
            }

            // Only modify if different
            if (annToSave.Start != annotation.Start)
            {
                annToSave.Start = annotation.Start;
            }

            if (annToSave.End != annotation.End)
            {
                annToSave.End = annotation.End;
            }
        }

        /// <summary>
        /// Fill is handled apart from the other colors: a transparent model fill is written as
        /// uint.MaxValue instead of an OLE color.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.RectangleAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            var annToSave = (LFSO110Lib.ILFRectangleAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if ((int)annToSave.BoxStyle != annotation.BoxStyle)
            {
                annToSave.BoxStyle = (LFSO110Lib.Box_Style)annotation.BoxStyle;
            }

            // Only modify if different
            if (annToSave.Opacity != annotation.Opacity && annotation.Opacity != -1)
            {
                annToSave.Opacity = (short)annotation.Opacity;
            }

            // Only modify if different
            if (annToSave.Thickness != annotation.Thickness)
            {
                annToSave.Thickness = (short)annotation.Thickness;
            }

            // Only modify if different
            if ((int)annToSave.LineStyle != annotation.LineStyle)
            {
                annToSave.LineStyle = (LFSO110Lib.Line_Style)annotation.LineStyle;
            }

            // Only modify if different
            if (annToSave.LineColor != ColorTranslator.ToOle(annotation.LineColor))
            {
                annToSave.LineColor = (uint)ColorTranslator.ToOle(annotation.LineColor);
            }

            if (annotation.FillColor != Color.Transparent)
            {
                // Only modify if different
                if (annToSave.FillColor != ColorTranslator.ToOle(annotation.FillColor))
                {
                    annToSave.FillColor = (uint)ColorTranslator.ToOle(annotation.FillColor);
                }
            }
            else
            {
                // Written without comparing first, so a transparent model fill always resets the
                // target to this value.
                annToSave.FillColor = uint.MaxValue; // Transparent Fill
            }

            this.UpdateRectangle(annToSave.Rectangle, annotation.Rectangle);
        }

        /// <summary>
        /// Custom stamps always add a new laRubberStamp annotation directly, ignoring
        /// updateIfExists. Other stamps go through GetAnnotationToSave and are identified either by
        /// a common stamp id or by file data.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.StampAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            LFSO110Lib.ILFStampAnnotation annToSave;

            // Custom stamps are just text!
            if (annotation.IsCustomStamp)
            {
                // For Custom Stamps - do not go fetch the annotation
                annToSave = (ILFStampAnnotation)page.AddAnnotation(LFSO110Lib.Annotation_Type.laRubberStamp);
                // Data and Data1 are set before CommonSave, so both stamp paths reach the shared
                // property code with their content already assigned.
                annToSave.Data = annotation.Data; // Assign icon
                annToSave.Data1 = annotation.Text; // Assign text
            }
            else
            {
                // For Obnevio Stamps - get the existing annotation or create
                annToSave = (LFSO110Lib.ILFStampAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);

                // An Id of -1, or no CommonStampData at all, means there is no common stamp to
                // reference, so the stamp content is taken from Data instead.
                if (annotation.CommonStampData != null && annotation.CommonStampData.Id != -1)
                {
                    // Common stamps are LFL files located at a default location. Pass in the self ID
                    annToSave.StampID = annotation.CommonStampData.Id;
                }
                else
                {
                    // The other way of passing in an LFL file is to pass in the actual file via data
                    annToSave.Data = annotation.Data;
                }
            }

            // Runs for both stamp paths, after the stamp content is set and before opacity,
            // rotation, color and bounds.
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if (annToSave.Opacity != annotation.Opacity && annotation.Opacity != -1)
            {
                annToSave.Opacity = (short)annotation.Opacity;
            }

            // Only modify if different
            if (annToSave.Rotation != annotation.Rotation)
            {
                annToSave.Rotation = annotation.Rotation;
            }

            // Only modify if different
            if (annToSave.Color != ColorTranslator.ToOle(annotation.FillColor))
            {
                annToSave.Color = (uint)ColorTranslator.ToOle(annotation.FillColor);
            }

            this.UpdateRectangle(annToSave.Rectangle, annotation.Rectangle);
        }

        /// <summary>
        /// Sticky notes are placed by a single position point and have no rectangle.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.StickyNoteAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            LFSO110Lib.ILFStickyNote annToSave = (LFSO110Lib.ILFStickyNote)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if (annToSave.Text != annotation.Text)
            {
                annToSave.Text = annotation.Text;
            }

            // Only modify if different
            if (annToSave.KeepHistory != annotation.KeepHistory)
            {
                annToSave.KeepHistory = annotation.KeepHistory;
            }

            // Only modify if different
            if (annToSave.Color != ColorTranslator.ToOle(annotation.Color))
            {
                annToSave.Color = (uint)ColorTranslator.ToOle(annotation.Color);
            }

            // Always Set position!!
            System.Drawing.Point pos = new System.Drawing.Point(annotation.X, annotation.Y);
            // The position is always passed on, but ConvertPoint writes only the coordinates that
            // differ.
            this.ConvertPoint(annToSave.Position, pos);
        }

        /// <summary>
        /// Writes a boxed text annotation: line appearance, text, direction and size, then fill,
        /// with the transparent fill rule shared with rectangles, and finally the bounds.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.TextboxAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            var annToSave = (LFSO110Lib.ILFTextboxAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if (annToSave.Opacity != annotation.Opacity)
            {
                // Unlike the bitmap, callout, line, rectangle and stamp writers, this comparison
                // has no -1 guard, so a model Opacity of -1 is cast to short and written.
                annToSave.Opacity = (short)annotation.Opacity;
            }

            // Only modify if different
            if (annToSave.Thickness != annotation.Thickness)
            {
                annToSave.Thickness = (short)annotation.Thickness;
            }

            // Only modify if different
            if ((int)annToSave.LineStyle != annotation.LineStyle)
            {
                annToSave.LineStyle = (LFSO110Lib.Line_Style)annotation.LineStyle;
            }

            // Only modify if different
            if (annToSave.LineColor != ColorTranslator.ToOle(annotation.LineColor))
            {
                annToSave.LineColor = (uint)ColorTranslator.ToOle(annotation.LineColor);
            }

            // Only modify if different
            if (annToSave.Text != annotation.Text)
            {
                annToSave.Text = annotation.Text;
            }

            // Only modify if different
            if ((int)annToSave.Direction != annotation.Direction)
            {
                annToSave.Direction = (LFSO110Lib.Direction)annotation.Direction;
            }

            // Only modify if different
            if (annToSave.TextSize != annotation.TextSize)
            {
                annToSave.TextSize = annotation.TextSize;
            }

            if (annotation.FillColor != Color.Transparent)
            {
                // Only modify if different
                if (annToSave.FillColor != ColorTranslator.ToOle(annotation.FillColor))
                {
                    annToSave.FillColor = (uint)ColorTranslator.ToOle(annotation.FillColor);
                }
            }
            else
            {
                // Same rule as in the rectangle writer: a transparent model fill is always written
                // as uint.MaxValue.
                annToSave.FillColor = uint.MaxValue; // Transparent Fill
            }

            this.UpdateRectangle(annToSave.Rectangle, annotation.Rectangle);
        }

        /// <summary>
        /// Handles both polyline and custom vector models. Style and color fields are set first,
        /// and the point path is rebuilt last in UpdatePoints.
        /// </summary>
        private void SaveAnnotation(Obnevio.BatchProcessor.ComponentModel.Annotations.VectorAnnotation annotation, ILFPage page, bool updateIfExists)
        {
            var annToSave = (LFSO110Lib.ILFVectorAnnotation)this.GetAnnotationToSave(annotation, page, updateIfExists);
            this.CommonSave(annotation, (LFSO110Lib.ILFAnnotation)annToSave);

            // Only modify if different
            if (annToSave.Opacity != annotation.Opacity)
            {
                // No -1 guard here either: the model's Opacity is written whenever it differs.
                annToSave.Opacity = (short)annotation.Opacity;
            }

            // Only modify if different
            if (annToSave.Thickness != annotation.Thickness)
            {
                annToSave.Thickness = (short)annotation.Thickness;
            }

            // Only modify if different
            if ((int)annToSave.LineStyle != annotation.LineStyle)
            {
                annToSave.LineStyle = (LFSO110Lib.Line_Style)annotation.LineStyle;
            }

            // Only modify if different
            if (annToSave.Color != ColorTranslator.ToOle(annotation.LineColor))
            {
                annToSave.Color = (uint)ColorTranslator.ToOle(annotation.LineColor);
            }

            // Only modify if different
            if ((int)annToSave.FillStyle != annotation.FillStyle)
            {
                annToSave.FillStyle = (LFSO110Lib.Fill_Style)annotation.FillStyle;
            }

            // Only modify if different
            if (annToSave.FillColor != ColorTranslator.ToOle(annotation.FillColor))
            {
                annToSave.FillColor = (uint)ColorTranslator.ToOle(annotation.FillColor);
            }

            // The path is always rebuilt from scratch, so even an unchanged point list clears and
            // re-adds every point.
            this.UpdatePoints(annToSave, annotation);
        }

        /// <summary>
        /// Rebuilds the target's path in model order, turning each (-1, -1) entry into a break
        /// between separate strokes. Other entries become points.
        /// </summary>
        private void UpdatePoints(LFSO110Lib.ILFVectorAnnotation pAnn, Obnevio.BatchProcessor.ComponentModel.Annotations.VectorAnnotation annotation)
        {
            // Clearing first means an empty model point list leaves the target with no points at
            // all.
            pAnn.RemoveAllPoints();

            for (int i = 0; i < annotation.Points.Count; i++)
            {
                // An X of -1 alone does not make a break; the Y must also be -1. Example: (-1, 40)
                // is added as an ordinary point.
                if (annotation.Points[i].X == -1)
                {
                    // Make sure that it is not just a break in the points (-1, #).
                    if (annotation.Points[i].Y == -1)
                    {
                        // Points are broken AND -1, -1 is a new point so this is a break!
                        pAnn.AddBreak();
                        // The break entry adds no point of its own, so the list (10,10), (-1,-1),
                        // (20,20) gives point, break, point.
                        continue;
                    }
                }

                // Create and add a point!
                LFSO110Lib.ILFPoint myPoint = pAnn.AddPoint();
                // AddPoint creates the point on the target before its coordinates are set, so it
                // is appended in sequence even when ConvertPoint writes nothing.
                this.ConvertPoint(myPoint, annotation.Points[i]);
            }
        }
    }
}
