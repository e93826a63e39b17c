// Stand-in for the vendor's repository server client library (LFSO110Lib): document pages with image,
// text and word locations, and the page annotations (held by the page object until its Update).
namespace LFSO110Lib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    public class LFDocumentPagesClass : ILFDocumentPages
    {
        private readonly LFDocumentClass doc;

        internal LFDocumentPagesClass(LFDocumentClass doc)
        {
            this.doc = doc;
            doc.CheckAlive();
        }

        public int Count { get { return doc.Live.Pages.Count; } }

        /// <summary>Inserts a page at the 1-based position (Count + 1 appends).</summary>
        public ILFPage CreateNewPage(int pageNumber)
        {
            LfNode node = doc.Writable();
            lock (LfStore.Sync)
            {
                if (pageNumber < 1 || pageNumber > node.Pages.Count + 1)
                    throw LfError.Cr(LfError.OutOfRange, "Page number out of range: " + pageNumber);
                var page = new LfPage();
                node.Pages.Insert(pageNumber - 1, page);
                return new LFPageClass(doc, page);
            }
        }

        public ILFPage this[int pageNumber]
        {
            get
            {
                LfNode node = doc.Live;
                if (pageNumber < 1 || pageNumber > node.Pages.Count)
                    throw LfError.Cr(LfError.PageNotFound, "Page not found: " + pageNumber);
                return new LFPageClass(doc, node.Pages[pageNumber - 1]);
            }
        }
    }

    public class LFPageClass : ILFPage
    {
        internal readonly LFDocumentClass Doc;
        internal readonly LfPage Page;
        private readonly List<LFAnnotationBase> working = new List<LFAnnotationBase>();

        internal LFPageClass(LFDocumentClass doc, LfPage page)
        {
            Doc = doc;
            Page = page;
        }

        internal LfPage Writable()
        {
            LfNode node = Doc.Writable();
            if (!node.Pages.Contains(Page))
                throw LfError.Cr(LfError.PageNotFound, "The page has been removed.");
            return Page;
        }

        public ILFImage Image { get { return new LFImageClass(this); } }
        public object Text { get { return new LFTextClass(this); } }
        public ILFWordLocations WordLocations { get { return new LFWordLocationsClass(this); } }

        public bool HasAnnotations()
        {
            Doc.CheckAlive();
            lock (LfStore.Sync)
                return Page.Annotations.Count > 0;
        }

        /// <summary>A working copy of the saved annotation; the page's Update saves changes to it.</summary>
        public object GetAnnotationByID(int id)
        {
            Doc.CheckAlive();
            LFAnnotationBase annotation = working.FirstOrDefault(a => a.Id == id && id != 0);
            if (annotation == null)
            {
                lock (LfStore.Sync)
                    annotation = Page.Annotations.Where(a => a.Id == id).Select(a => a.Copy()).FirstOrDefault();
                if (annotation == null)
                    throw LfError.Cr(LfError.AnnotationNotFound, "Annotation not found: " + id);
                working.Add(annotation);
            }
            return annotation;
        }

        /// <summary>A new annotation of the type; it gets its ID when the page's Update saves it.</summary>
        public object AddAnnotation(Annotation_Type type)
        {
            Writable();
            LFAnnotationBase annotation = LFAnnotationBase.Create(type);
            working.Add(annotation);
            return annotation;
        }

        public void Update()
        {
            LfPage page = Writable();
            lock (LfStore.Sync)
            {
                foreach (LFAnnotationBase annotation in working)
                {
                    if (annotation.Id == 0)
                        annotation.Id = Doc.Node.Repository.NextAnnotationId++;
                    int index = page.Annotations.FindIndex(a => a.Id == annotation.Id);
                    if (index < 0)
                        page.Annotations.Add(annotation.Copy());
                    else
                        page.Annotations[index] = annotation.Copy();
                }
            }
        }
    }

    public class LFImageClass : ILFImage
    {
        private readonly LFPageClass page;
        internal LFImageClass(LFPageClass page) { this.page = page; }
        public LFImageWriteStream WriteStream { get { return new LFImageWriteStreamClass(page); } }
    }

    /// <summary>Import stores the file as the page image at once (TIFF, JPEG, PNG, BMP or GIF).</summary>
    public class LFImageWriteStreamClass : LFImageWriteStream
    {
        private static readonly byte[][] Signatures =
        {
            new byte[] { 0x49, 0x49, 0x2A, 0x00 }, new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, new byte[] { 0xFF, 0xD8 },
            new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new byte[] { 0x42, 0x4D }, new byte[] { 0x47, 0x49, 0x46, 0x38 }
        };

        private readonly LFPageClass page;
        internal LFImageWriteStreamClass(LFPageClass page) { this.page = page; }

        public void Import(string filePath)
        {
            LfPage target = page.Writable();
            byte[] data = LfFiles.Read(filePath);
            if (!Signatures.Any(s => data.Length >= s.Length && s.SequenceEqual(data.Take(s.Length))))
                throw LfError.Cr(LfError.BadValue, "Not a supported image file: " + filePath);
            lock (LfStore.Sync)
                target.Image = data;
        }
    }

    public class LFTextClass : ILFText
    {
        private readonly LFPageClass page;
        internal LFTextClass(LFPageClass page) { this.page = page; }
        public ILFTextWriteStream WriteStream { get { return new LFTextWriteStreamClass(page); } }
    }

    /// <summary>Import stores the file's text as the page text at once.</summary>
    public class LFTextWriteStreamClass : ILFTextWriteStream
    {
        private readonly LFPageClass page;
        internal LFTextWriteStreamClass(LFPageClass page) { this.page = page; }

        public void Import(string filePath)
        {
            LfPage target = page.Writable();
            byte[] data = LfFiles.Read(filePath);
            string text;
            using (var reader = new StreamReader(new MemoryStream(data), true))
                text = reader.ReadToEnd();
            lock (LfStore.Sync)
                target.Text = text;
        }
    }

    /// <summary>Word rectangles appended here are added to the page by Update, at most one per word.</summary>
    public class LFWordLocationsClass : ILFWordLocations
    {
        private readonly LFPageClass page;
        private readonly List<int[]> pending = new List<int[]>();

        internal LFWordLocationsClass(LFPageClass page) { this.page = page; }

        public void AppendLocation(LFRectangle location)
        {
            LFRectangleClass r = location as LFRectangleClass;
            if (r == null)
                throw new ArgumentNullException("location");
            pending.Add(new[] { r.Left, r.Top, r.Right, r.Bottom });
        }

        public void Update()
        {
            LfPage target = page.Writable();
            lock (LfStore.Sync)
            {
                int words = Regex.Matches(target.Text ?? string.Empty, @"\S+").Count;
                if (target.Words.Count + pending.Count > words)
                    throw LfError.Cr(LfError.LocOutOfRange, "More word locations than words in the page text.");
                target.Words.AddRange(pending);
            }
            pending.Clear();
        }
    }

    internal static class LfFiles
    {
        internal static byte[] Read(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                throw LfError.Cr(LfError.Io, "Cannot read " + path + ": " + ex.Message);
            }
        }
    }

    [ProgId("LFSO110.Rectangle")]
    public class LFRectangleClass : LFRectangle
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        internal LFRectangleClass Copy() { return (LFRectangleClass)MemberwiseClone(); }
    }

    public class LFPointClass : ILFPoint
    {
        public int x { get; set; }
        public int y { get; set; }

        internal LFPointClass Copy() { return (LFPointClass)MemberwiseClone(); }
    }

    /// <summary>Common part of the annotation objects; the typed interfaces are on the subclasses.</summary>
    public abstract class LFAnnotationBase : ILFAnnotation
    {
        internal int Id;
        internal LFRectangleClass Rect = new LFRectangleClass();
        internal LFPointClass Point1 = new LFPointClass(), Point2 = new LFPointClass();
        internal List<LFRectangleClass> Rects = new List<LFRectangleClass>();
        internal List<LFPointClass> Points = new List<LFPointClass>();

        public string Comment { get; set; } = string.Empty;
        public bool IsPrivate { get; set; }

        internal static LFAnnotationBase Create(Annotation_Type type)
        {
            switch (type)
            {
                case Annotation_Type.LFANNOTATION_HIGHLIGHT:
                case Annotation_Type.LFANNOTATION_REDACTION:
                case Annotation_Type.LFANNOTATION_STRIKEOUT:
                case Annotation_Type.LFANNOTATION_UNDERLINE:
                    return new LFLinkedAnnotationClass(type);
                case Annotation_Type.LFANNOTATION_STICKYNOTE: return new LFStickyNoteClass();
                case Annotation_Type.LFANNOTATION_ATTACHMENT: return new LFAttachmentAnnotationClass();
                case Annotation_Type.LFANNOTATION_TEXTBOX: return new LFTextboxAnnotationClass();
                case Annotation_Type.LFANNOTATION_CALLOUT: return new LFCalloutAnnotationClass();
                case Annotation_Type.LFANNOTATION_BITMAP: return new LFBitmapAnnotationClass();
                case Annotation_Type.LFANNOTATION_LINE: return new LFLineAnnotationClass();
                case Annotation_Type.LFANNOTATION_RECTANGLE: return new LFRectangleAnnotationClass();
                case Annotation_Type.LFANNOTATION_STAMP: return new LFStampAnnotationClass();
            }
            throw LfError.Cr(LfError.InvalidOperation, "Unknown annotation type: " + type);
        }

        internal LFAnnotationBase Copy()
        {
            var copy = (LFAnnotationBase)MemberwiseClone();
            copy.Rect = Rect.Copy();
            copy.Point1 = Point1.Copy();
            copy.Point2 = Point2.Copy();
            copy.Rects = Rects.Select(r => r.Copy()).ToList();
            copy.Points = Points.Select(p => p.Copy()).ToList();
            return copy;
        }
    }

    public class LFLinkedAnnotationClass : LFAnnotationBase, ILFLinkedAnnotation
    {
        internal readonly Annotation_Type Kind;

        internal LFLinkedAnnotationClass(Annotation_Type kind) { Kind = kind; }

        public uint Color { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public int RectangleCount { get { return Rects.Count; } }

        public LFRectangle get_Rectangle(int index)
        {
            if (index < 1 || index > Rects.Count)
                throw LfError.Cr(LfError.OutOfRange, "Rectangle index out of range: " + index);
            return Rects[index - 1];
        }

        public ILFRectangle AddRectangle()
        {
            var rect = new LFRectangleClass();
            Rects.Add(rect);
            return rect;
        }

        public void RemoveRectangle(LFRectangle rectangle)
        {
            if (!Rects.Remove(rectangle as LFRectangleClass))
                throw LfError.Cr(LfError.OutOfRange, "The rectangle is not part of this annotation.");
        }
    }

    public class LFStickyNoteClass : LFAnnotationBase, ILFStickyNote
    {
        public string Text { get; set; } = string.Empty;
        public bool KeepHistory { get; set; }
        public uint Color { get; set; }
        public ILFPoint Position { get { return Point1; } }
    }

    public class LFAttachmentAnnotationClass : LFAnnotationBase, ILFAttachmentAnnotation
    {
        internal byte[] Content;

        public string MimeType { get; set; } = string.Empty;
        public byte[] Icon { get; set; }
        public string Filename { get; set; } = string.Empty;
        public ILFPoint Position { get { return Point1; } }
        public LFAttachmentWriteStream WriteStream { get { return new LFAttachmentWriteStreamClass(this); } }
    }

    /// <summary>Open, Write (null writes nothing), Close: Close sets the attachment's content.</summary>
    public class LFAttachmentWriteStreamClass : LFAttachmentWriteStream
    {
        private readonly LFAttachmentAnnotationClass owner;
        private MemoryStream buffer;

        internal LFAttachmentWriteStreamClass(LFAttachmentAnnotationClass owner) { this.owner = owner; }

        public void Open(int size) { buffer = new MemoryStream(Math.Max(size, 0)); }

        public void Write(byte[] data)
        {
            if (buffer == null)
                throw LfError.Cr(LfError.InvalidOperation, "The stream is not open.");
            if (data != null)
                buffer.Write(data, 0, data.Length);
        }

        public void Close()
        {
            if (buffer == null)
                throw LfError.Cr(LfError.InvalidOperation, "The stream is not open.");
            owner.Content = buffer.ToArray();
            buffer = null;
        }
    }

    public class LFTextboxAnnotationClass : LFAnnotationBase, ILFTextboxAnnotation
    {
        public short Opacity { get; set; } = 100;
        public short Thickness { get; set; } = 1;
        public Line_Style LineStyle { get; set; }
        public uint LineColor { get; set; }
        public string Text { get; set; } = string.Empty;
        public int TextSize { get; set; } = 12;
        public uint FillColor { get; set; } = uint.MaxValue;
        public ILFRectangle Rectangle { get { return Rect; } }
    }

    public class LFCalloutAnnotationClass : LFTextboxAnnotationClass, ILFCalloutAnnotation
    {
        public Line_Ending FocusStyle { get; set; }
        public ILFPoint FocusPosition { get { return Point1; } }
    }

    public class LFRectangleAnnotationClass : LFAnnotationBase, ILFRectangleAnnotation
    {
        public Box_Style BoxStyle { get; set; }
        public short Opacity { get; set; } = 100;
        public short Thickness { get; set; } = 1;
        public Line_Style LineStyle { get; set; }
        public uint LineColor { get; set; }
        public uint FillColor { get; set; } = uint.MaxValue;
        public ILFRectangle Rectangle { get { return Rect; } }
    }

    public class LFBitmapAnnotationClass : LFAnnotationBase, ILFBitmapAnnotation
    {
        public short Opacity { get; set; } = 100;
        public LFRotation Rotation { get; set; }
        public byte[] Bitmap { get; set; }
        public ILFRectangle Rectangle { get { return Rect; } }
    }

    public class LFStampAnnotationClass : LFAnnotationBase, ILFStampAnnotation
    {
        public short Opacity { get; set; } = 100;
        public LFRotation Rotation { get; set; }
        public uint Color { get; set; }
        public byte[] Data { get; set; }
        public ILFRectangle Rectangle { get { return Rect; } }
    }

    public class LFLineAnnotationClass : LFAnnotationBase, ILFLineAnnotation
    {
        public short Opacity { get; set; } = 100;
        public short Thickness { get; set; } = 1;
        public Line_Style LineStyle { get; set; }
        public uint Color { get; set; }
        public uint EndColor { get; set; }
        public Line_Ending BeginStyle { get; set; }
        public Line_Ending EndStyle { get; set; }
        public ILFPoint BeginPosition { get { return Point1; } }
        public ILFPoint EndPosition { get { return Point2; } }
    }
}
