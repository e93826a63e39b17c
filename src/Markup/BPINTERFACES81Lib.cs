/*
 * Declares the BPINTERFACES81Lib markup interface and its enums. Writing builds the document one
 * element at a time: start, attributes, end. Reading moves a single cursor with the Find and Read
 * methods. BPXMLMarkup takes its whole implementation from XmlMarkup. In the annotation enum,
 * every spelling on a line is an alias for the same number.
 */
using System;
using Obnevio.BatchProcessor.Markup;

namespace BPINTERFACES81Lib
{
    /// <summary>
    /// Writes annotation markup element by element and reads it back through a cursor.
    /// </summary>
    [CLSCompliant(false)]
    public interface IBPXMLMarkup
    {
        /// <summary>
        /// An empty text adds no text node. The first element becomes the root; starting a second
        /// root throws InvalidOperationException.
        /// </summary>
        void WriteStartElement(string name, string text);
        void WriteAttribute(string name, string value);
        /// <summary>
        /// Closes the innermost element. Closing the root leaves no element open.
        /// </summary>
        void WriteEndElement();
        void SaveAs(string path);
        string GetCurrentElementName();
        /// <summary>
        /// Searches in document order from the cursor, going into its descendants before the
        /// elements that follow it.
        /// </summary>
        bool FindElement(string name);
        bool FindChild(string name);
        bool FindSibling(string name);
        string ReadAttribute(string name);
        string ReadData();
        /// <summary>
        /// Returns the cursor to the root's child that holds the current element, so that
        /// FindSibling reaches the next record.
        /// </summary>
        void ReadToNextElement();
    }

    internal class BPXMLMarkup : XmlMarkup, IBPXMLMarkup
    {
    }

    /// <summary>
    /// Annotation types as stored in the markup files; the spellings of each type are aliases.
    /// </summary>
    [CLSCompliant(false)]
    public enum BPAnnotationTypeEx
    {
        /// <summary>
        /// The numbers 1, 3, 5 and 7 have no name in this enum.
        /// </summary>
        bpatHighlight = 0, BP_ANNOTATION_TYPE_EX_HYPERLINK = 0,
        bpatRedaction = 2, BP_ANNOTATION_TYPE_EX_PROJECTION = 2,
        bpatStrikeOut = 4,
        bpatUnderline = 6,
        bpatStickyNote = 8, BP_ANNOTATION_TYPE_EX_STICKY_NOTE = 8,
        bpatAttachment = 9, BPAnnTypeEx_EmbeddedObjectNote = 9,
        bpatTypedText = 10, BP_ANNOTATION_TYPE_EX_TEXTBOX = 10,
        bpatBitmap = 11, BPAnnTypeEx_Bitmap = 11,
        bpatLine = 12, BPAnnTypeEx_Line = 12,
        bpatRectangle = 13, BP_ANNOTATION_TYPE_EX_RECTANGULAR = 13,
        bpatPolygon = 14, BP_ANNOTATION_TYPE_EX_VECTOR = 14,
        bpatCallout = 15, BPAnnTypeEx_Callout = 15,
        bpatRubberStamp = 16, BP_ANNOTATION_TYPE_EX_STAMP = 16,
        bpatFreehand = 17,
        bpatUnknown = 18
    }

    [CLSCompliant(false)]
    public enum BPRotation
    {
        /// <summary>
        /// The values are rotation angles in degrees.
        /// </summary>
        BPRotNone = 0,
        BPRot90 = 90,
        BPRot180 = 180,
        BPRot270 = 270
    }
}
