// Stand-in for the vendor's Obnevio.RepositoryAccess library: only the annotation type codes, which
// share their numbers with the annotation file format.

namespace Obnevio.RepositoryAccess
{
    public enum AnnotationType
    {
        Highlight = 0,
        Redaction = 2,
        Strikeout = 4,
        Underline = 6,
        StickyNote = 8,
        Attachment = 9,
        TextBox = 10,
        FastTextBox = 11,
        Line = 12,
        Rectangle = 13,
        Polyline = 14,
        Callout = 15,
        Stamp = 16,
        Freehand = 17,
    }
}
