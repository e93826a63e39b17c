/*
 * Turns repository annotation objects into XML elements named Annotation for an XmlWriter.
 * SaveAnnotation opens the element and lets WriteCommonPropertiesXml add the type name, type
 * number, z-order and tag. It then picks one WriteAnnotationXml overload by AnnotationType, which
 * adds that kind's attributes and any child elements such as Data, Points or Linked, and finally
 * closes the element. Colors go out as OLE integers through ToOle, and numbers mostly through the
 * invariant culture, so the decimal separator does not depend on the machine's locale. An
 * XmlWriter accepts attributes only while a start tag is still open, so each overload finishes an
 * element's attributes before opening a child.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.BatchProcessor
{
    /// <summary>
    /// Extension methods, so callers write color.ToOle() and annotation.SaveAnnotation(writer). The
    /// private helpers below are reached only through SaveAnnotation.
    /// </summary>
    public static class AnnotationExtensions
    {
        /// <summary>
        /// Convert a LfColor structure into an OLE color (BGR)
        /// </summary>
        public static int ToOle(this LfColor lfColor)
        {
            // The LfColor passes through its ARGB integer into a System.Drawing.Color.
            // ColorTranslator.ToOle then packs red, green and blue into the low three bytes with
            // red lowest and drops alpha; for example opaque red, ARGB 0xFFFF0000, becomes
            // 0x000000FF, which is 255.
            return ColorTranslator.ToOle(System.Drawing.Color.FromArgb(lfColor.ToArgb()));
        }

        /// <summary>
        /// Save an annotation to an XmlWriter node structure
        /// </summary>
        public static void SaveAnnotation(this AnnotationBase annotation, XmlWriter writer)
        {
            // The element stays open through the common and type-specific writes below, so their
            // attributes land on it; it is closed at the end of this method.
            writer.WriteStartElement("Annotation");

            // Common properties
            WriteCommonPropertiesXml(annotation, writer);

            // Each case casts to the class that writes that kind, and the cast throws
            // InvalidCastException if the object's class does not fit its type value. A type with
            // no case falls through with no default branch, so its element holds only the common
            // attributes.
            switch (annotation.AnnotationType)
            {
                // The four text-markup kinds share the TextAnnotation writer, which puts
                // everything on a Linked child.
                case AnnotationType.Highlight:
                case AnnotationType.Redaction:
                case AnnotationType.Strikeout:
                case AnnotationType.Underline:
                    WriteAnnotationXml((TextAnnotation)annotation, writer);
                    break;

                case AnnotationType.StickyNote:
                    WriteAnnotationXml((NoteAnnotation)annotation, writer);
                    break;

                case AnnotationType.TextBox:
                    WriteAnnotationXml((TextBoxAnnotation)annotation, writer);
                    break;

                case AnnotationType.Line:
                    WriteAnnotationXml((LineAnnotation)annotation, writer);
                    break;

                case AnnotationType.Rectangle:
                    WriteAnnotationXml((RectangleAnnotation)annotation, writer);
                    break;

                case AnnotationType.Polyline:
                    WriteAnnotationXml((PolylineAnnotation)annotation, writer);
                    break;

                case AnnotationType.Freehand:
                    WriteAnnotationXml((FreeHandAnnotation)annotation, writer);
                    break;

                case AnnotationType.Callout:
                    WriteAnnotationXml((CalloutAnnotation)annotation, writer);
                    break;

                case AnnotationType.FastTextBox:
                    // FastTextBox is written by the BitmapAnnotation overload, and
                    // WriteCommonPropertiesXml labels it Bitmap.
                    WriteAnnotationXml((BitmapAnnotation)annotation, writer);
                    break;

                case AnnotationType.Attachment:
                    WriteAnnotationXml((AttachmentAnnotation)annotation, writer);
                    break;

                case AnnotationType.Stamp:
                    WriteAnnotationXml((StampAnnotation)annotation, writer);
                    break;
            }

            // Any child elements the overload opened were already closed by it, so this closes the
            // Annotation element itself.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Stamps reuse the box attribute set with fixed values: IsCustom is 1; Thickness,
        /// LineStyle, LineColor, TextSize and Direction are 0; and Text is empty. Only opacity,
        /// position, size, rotation and the fill color come from the stamp.
        /// </summary>
        private static void WriteAnnotationXml(StampAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("IsCustom", "1");
            writer.WriteAttributeString("Opacity", annotation.Opacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Thickness", "0");
            writer.WriteAttributeString("LineStyle", "0");
            writer.WriteAttributeString("LineColor", "0");
            writer.WriteAttributeString("Left", annotation.Position.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Top", annotation.Position.Y.ToString(CultureInfo.InvariantCulture));
            // Bottom and Right are derived from the top-left Position plus the size in
            // Coordinates. For example, Position (100, 40) with Height 50 and Width 80 gives
            // Bottom 90 and Right 180.
            writer.WriteAttributeString("Bottom", (annotation.Position.Y + annotation.Coordinates.Height).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Right", (annotation.Position.X + annotation.Coordinates.Width).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Rotation", annotation.Rotation.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Text", string.Empty);
            writer.WriteAttributeString("TextSize", "0");
            writer.WriteAttributeString("Direction", "0");
            // The stamp's single Color is written as FillColor.
            writer.WriteAttributeString("FillColor", annotation.Color.ToOle().ToString(CultureInfo.InvariantCulture));

            // A null or zero-length bitmap yields an empty Data element marked IsNil=1 instead of
            // empty Base64 text.
            if (annotation.Bitmap != null && annotation.Bitmap.Length > 0)
                writer.WriteElementString("Data", Convert.ToBase64String(annotation.Bitmap));
            else
            {
                writer.WriteStartElement("Data");
                writer.WriteAttributeString("IsNil", "1");
                writer.WriteEndElement();
            }
            // StampData is written as nil in every case; no stamp data from the object is
            // serialized here.
            writer.WriteStartElement("StampData");
            writer.WriteAttributeString("IsNil", "1");
            writer.WriteEndElement();
        }

        /// <summary>
        /// The box edges come from BoxCoordinates. FocusX and FocusY give a separate point from
        /// FocusPosition, with FocusStyle as its enum's integer.
        /// </summary>
        private static void WriteAnnotationXml(CalloutAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Opacity", annotation.Opacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Thickness", annotation.BorderThickness.ToString(CultureInfo.InvariantCulture));
            // Enum values such as BorderStyle, Direction and FocusStyle are written as their
            // underlying integers, so renumbering those enums changes what the file means.
            writer.WriteAttributeString("LineStyle", ((int)annotation.BorderStyle).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineColor", annotation.BorderColor.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Top", annotation.BoxCoordinates.Top.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Bottom", annotation.BoxCoordinates.Bottom.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Left", annotation.BoxCoordinates.Left.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Right", annotation.BoxCoordinates.Right.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Text", annotation.Text);
            writer.WriteAttributeString("TextSize", annotation.TextSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Direction", ((int)annotation.Direction).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FillColor", annotation.FillColor.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FocusX", annotation.FocusPosition.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FocusY", annotation.FocusPosition.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FocusStyle", ((int)annotation.FocusStyle).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The freehand and polyline writers emit the same attributes and differ only in the class
        /// they read. Both put their vertices in a Points child after the attributes.
        /// </summary>
        private static void WriteAnnotationXml(FreeHandAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Opacity", annotation.Opacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Thickness", annotation.Thickness.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineStyle", ((int)annotation.Style).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineColor", annotation.Color.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FillStyle", ((int)annotation.FillStyle).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FillColor", annotation.FillColor.ToOle().ToString(CultureInfo.InvariantCulture));

            // Points are written in the order the collection enumerates them.
            WriteMultiPointXml(annotation.Points, writer);
        }

        private static void WriteAnnotationXml(PolylineAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Opacity", annotation.Opacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Thickness", annotation.Thickness.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineStyle", ((int)annotation.Style).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineColor", annotation.Color.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FillStyle", ((int)annotation.FillStyle).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FillColor", annotation.FillColor.ToOle().ToString(CultureInfo.InvariantCulture));

            // WriteMultiPointXml opens a child element, so it has to come after the last
            // attribute.
            WriteMultiPointXml(annotation.Points, writer);
        }

        /// <summary>
        /// Edges come straight from Coordinates, and BoxStyle from Style. Text, TextSize and
        /// Direction are written with fixed empty or zero values.
        /// </summary>
        private static void WriteAnnotationXml(RectangleAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Opacity", annotation.Opacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Thickness", annotation.BorderThickness.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineStyle", ((int)annotation.BorderStyle).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineColor", annotation.BorderColor.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Top", annotation.Coordinates.Top.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Bottom", annotation.Coordinates.Bottom.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Left", annotation.Coordinates.Left.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Right", annotation.Coordinates.Right.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FillColor", annotation.FillColor.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("BoxStyle", ((int)annotation.Style).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Text", string.Empty);
            writer.WriteAttributeString("TextSize", "0");
            writer.WriteAttributeString("Direction", "0");
        }

        /// <summary>
        /// EndColor, BeginStyle and EndStyle sit beside the usual line attributes.
        /// </summary>
        private static void WriteAnnotationXml(LineAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Opacity", annotation.Opacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Thickness", annotation.Thickness.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineStyle", ((int)annotation.Style).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineColor", annotation.Color.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndColor", annotation.EndColor.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("BeginStyle", ((int)annotation.BeginStyle).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndStyle", ((int)annotation.EndStyle).ToString(CultureInfo.InvariantCulture));
            
            // The line's ends are stored as a two-point Points list, begin point first, rather
            // than as attributes.
            WriteMultiPointXml(new LfPoint[] { annotation.BeginPosition, annotation.EndPosition }, writer);
        }

        /// <summary>
        /// As in the stamp writer, edges are derived from Position and Size; for example, Position
        /// X 10 with Width 200 gives Right 210. The image bytes go into a Base64 Data child or a
        /// nil one.
        /// </summary>
        private static void WriteAnnotationXml(BitmapAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Opacity", annotation.Opacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Left", annotation.Position.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Top", annotation.Position.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Bottom", (annotation.Position.Y + annotation.Size.Height).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Right", (annotation.Position.X + annotation.Size.Width).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Rotation", annotation.Rotation.ToString(CultureInfo.InvariantCulture));

            // Null and zero-length image data are treated alike and both become a nil Data
            // element.
            if (annotation.ImageData != null && annotation.ImageData.Length > 0)
                writer.WriteElementString("Data", Convert.ToBase64String(annotation.ImageData));
            else
            {
                writer.WriteStartElement("Data");
                writer.WriteAttributeString("IsNil", "1");
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Same attribute set as the callout box without the focus point, with edges taken from
        /// Coordinates instead of BoxCoordinates.
        /// </summary>
        private static void WriteAnnotationXml(TextBoxAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Opacity", annotation.Opacity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Thickness", annotation.BorderThickness.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineStyle", ((int)annotation.BorderStyle).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("LineColor", annotation.BorderColor.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Top", annotation.Coordinates.Top.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Bottom", annotation.Coordinates.Bottom.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Left", annotation.Coordinates.Left.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Right", annotation.Coordinates.Right.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Text", annotation.Text);
            writer.WriteAttributeString("TextSize", annotation.TextSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Direction", ((int)annotation.Direction).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FillColor", annotation.FillColor.ToOle().ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Only position, MIME type and file name are attributes. The icon and the attached content
        /// are child elements, each written as Base64 or as a nil element.
        /// </summary>
        private static void WriteAnnotationXml(AttachmentAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Left", annotation.Position.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Top", annotation.Position.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MimeType", annotation.MimeType);
            writer.WriteAttributeString("Filename", annotation.FileName);

            if (annotation.Icon != null && annotation.Icon.Length > 0)
                writer.WriteElementString("Icon", Convert.ToBase64String(annotation.Icon));
            else
            {
                writer.WriteStartElement("Icon");
                writer.WriteAttributeString("IsNil", "1");
                writer.WriteEndElement();
            }

            // CustomData is used as a path on the local file system. When it names an existing
            // file, the whole content is read into memory and Base64-encoded; an empty value or a
            // path that does not exist yields a nil Data element. An exception from the read
            // propagates out of SaveAnnotation.
            if (!string.IsNullOrEmpty(annotation.CustomData) && File.Exists(annotation.CustomData))
                writer.WriteElementString("Data", Convert.ToBase64String(File.ReadAllBytes(annotation.CustomData)));
            else
            {
                writer.WriteStartElement("Data");
                writer.WriteAttributeString("IsNil", "1");
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Sticky notes carry only position, text, color and KeepHistory, the last written as 1 or
        /// 0.
        /// </summary>
        private static void WriteAnnotationXml(NoteAnnotation annotation, XmlWriter writer)
        {
            writer.WriteAttributeString("Left", annotation.Position.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Top", annotation.Position.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Text", annotation.Text);
            writer.WriteAttributeString("Color", annotation.Color.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("KeepHistory", annotation.KeepHistory ? "1" : "0");
        }

        /// <summary>
        /// Text-markup kinds put all their data on a Linked child instead of on the Annotation
        /// element. Start and End give the text range, and Rectangles lists one Rectangle per
        /// ImageRectangles entry, staying empty when there are none.
        /// </summary>
        private static void WriteAnnotationXml(TextAnnotation annotation, XmlWriter writer)
        {
            writer.WriteStartElement("Linked");

            writer.WriteAttributeString("Start", annotation.TextStart.ToString());
            writer.WriteAttributeString("End", annotation.TextEnd.ToString());
            writer.WriteAttributeString("Color", annotation.Color.ToOle().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Text", string.Empty);
            writer.WriteAttributeString("Direction", "0");

            writer.WriteStartElement("Rectangles");

            foreach (var rectangle in annotation.ImageRectangles)
            {
                writer.WriteStartElement("Rectangle");
                writer.WriteAttributeString("Top", rectangle.Top.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Bottom", rectangle.Bottom.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Left", rectangle.Left.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Right", rectangle.Right.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            // This close ends Rectangles and the next ends Linked; the Annotation element itself
            // is closed by SaveAnnotation.
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one Point child per entry, with X as Left and Y as Top; an empty sequence still
        /// produces an empty Points element. Callers pass either the annotation's point list or,
        /// for lines, a two-element array.
        /// </summary>
        private static void WriteMultiPointXml(IEnumerable<LfPoint> points, XmlWriter writer)
        {
            writer.WriteStartElement("Points");

            foreach (var point in points)
            {
                writer.WriteStartElement("Point");
                writer.WriteAttributeString("Left", point.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Top", point.Y.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the attributes every Annotation element carries, before any overload can open a
        /// child element. Tag is always empty.
        /// </summary>
        private static void WriteCommonPropertiesXml(AnnotationBase annotation, XmlWriter writer)
        {
            int type;
            // Type is the numeric value of the RepositoryAccess AnnotationType, and
            // AnnotationSerializer.Open picks the class to build from Type alone.
            string typeName = ConvertRATypeToBPType(annotation, out type);
            writer.WriteAttributeString("TypeName", typeName);
            writer.WriteAttributeString("Type", type.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ZOrder", annotation.ZOrder.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Tag", string.Empty);
        }

        /// <summary>
        /// Returns a name and, through type, the integer of the matching
        /// Obnevio.RepositoryAccess.AnnotationType member. Most names match the member, but
        /// FastTextBox is named Bitmap and Polyline is named Polygon. A type with no case keeps the
        /// preset 18 and is named Unknown.
        /// </summary>
        private static string ConvertRATypeToBPType(AnnotationBase annotation, out int type)
        {
            type = 18;
            switch (annotation.AnnotationType)
            {
                case AnnotationType.Highlight:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Highlight;
                    return "Highlight";
                case AnnotationType.Redaction:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Redaction;
                    return "Redaction";
                case AnnotationType.Strikeout:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Strikeout;
                    return "Strikeout";
                case AnnotationType.Underline:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Underline;
                    return "Underline";
                case AnnotationType.StickyNote:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.StickyNote;
                    return "StickyNote";
                case AnnotationType.Attachment:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Attachment;
                    return "Attachment";
                case AnnotationType.TextBox:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.TextBox; 
                    return "TextBox";
                case AnnotationType.FastTextBox:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.FastTextBox; 
                    return "Bitmap";
                case AnnotationType.Line:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Line; 
                    return "Line";
                case AnnotationType.Rectangle:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Rectangle; 
                    return "Rectangle";
                case AnnotationType.Polyline:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Polyline; 
                    return "Polygon";
                case AnnotationType.Callout:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Callout; 
                    return "Callout";
                case AnnotationType.Stamp:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Stamp; 
                    return "Stamp";
                case AnnotationType.Freehand:
                    type = (int)Obnevio.RepositoryAccess.AnnotationType.Freehand; 
                    return "Freehand";
            }

            return "Unknown";
        }
    }
}
