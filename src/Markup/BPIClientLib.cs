/*
 * Declares the BPIClientLib forms of the markup interface and its enums. The interface adds file
 * opening, a version and closing to the BPINTERFACES81Lib interface. BPXMLMarkup gets every member
 * from XmlMarkup. The enum values match the numbers of their BPINTERFACES81Lib counterparts, so a
 * cast maps one to the other.
 */
using System;
using Obnevio.BatchProcessor.Markup;

namespace BPIClientLib
{
    /// <summary>
    /// The annotation markup of BPINTERFACES81Lib, with reading of existing files.
    /// </summary>
    [CLSCompliant(false)]
    public interface IBPXMLMarkup : BPINTERFACES81Lib.IBPXMLMarkup
    {
        /// <summary>
        /// In XmlMarkup this replaces the document with the loaded file and resets both the writing
        /// and the reading cursor.
        /// </summary>
        void OpenFile(string path);
        string Version { get; set; }
        void Close();
    }

    /// <summary>
    /// Has no members of its own: XmlMarkup's public methods and Version property implement both
    /// interfaces.
    /// </summary>
    internal class BPXMLMarkup : XmlMarkup, IBPXMLMarkup
    {
    }

    /// <summary>
    /// Annotation types with the same numbers as BPINTERFACES81Lib.BPAnnotationTypeEx.
    /// </summary>
    [CLSCompliant(false)]
    public enum BPAnnotationTypeEx
    {
        BPAnnotationType_Highlight = 0,
        BPAnnotationType_Redaction = 2,
        BPAnnotationType_Strikeout = 4,
        BPAnnotationType_Underline = 6,
        /// <summary>
        /// Each second name is an alias with the same number, so either spelling converts to the
        /// same value.
        /// </summary>
        BPAnnotationType_StickyNote = 8, BPAnnotationStickyNote = 8,
        BPAnnotationType_Attachment = 9, BPAnnotationAttachment = 9,
        BPAnnotationType_TextBox = 10, BPAnnotationComment = 10,
        BPAnnotationType_Bitmap = 11, BPAnnotationBitmap = 11,
        BPAnnotationType_Line = 12, BPAnnotationLine = 12,
        BPAnnotationType_Rectangle = 13, BPAnnotationRectangle = 13,
        BPAnnotationType_Polygon = 14,
        BPAnnotationType_Callout = 15, BPAnnotationCallout = 15,
        BPAnnotationType_Stamp = 16, BPAnnotationStamp = 16,
        BPAnnotationType_Freehand = 17, BPAnnotationFreehand = 17,
        BPAnnotationType_Unknown = 18
    }

    /// <summary>
    /// The values are rotation angles in degrees.
    /// </summary>
    [CLSCompliant(false)]
    public enum BPRotation
    {
        BPRotationNone = 0,
        BPRotation90 = 90,
        BPRotation180 = 180,
        BPRotation270 = 270
    }
}
