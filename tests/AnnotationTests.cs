/*
 * Tests the annotation serializer against a temporary XML file that each test instance owns. The
 * tests write six annotation kinds and read them back, skip unknown types, reject a non-numeric
 * type, keep the old file when a save fails, and drop a linked annotation with no area. A test
 * writes the file through one serializer and checks it through a fresh one. Dispose deletes both
 * the file and a companion .tmp path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.Annotations;
using Xunit;
using L92 = Obnevio.BatchProcessor.ComponentModel.LFSO92;

public class AnnotationTests : IDisposable
{
    /// <summary>
    /// The GUID in the name gives every test instance its own file, since xUnit builds a new
    /// instance for each test.
    /// </summary>
    readonly string file = Path.Combine(Path.GetTempPath(), "ann-" + Guid.NewGuid().ToString("N") + ".xml");

    public void Dispose()
    {
        // File.Delete does nothing when the file is absent, so a test that never wrote the file
        // still disposes without error.
        File.Delete(file);
        File.Delete(file + ".tmp");
    }

    [Fact]
    public void AnnotationFileRoundTrip()
    {
        // The highlight carries two rectangles and private ObnevioData, so the read-back can check
        // lists, colors and nested data together.
        var highlight = new LinkedAnnotation { Text = "see", Color = Color.FromArgb(255, 255, 0) };
        highlight.Rectangles.Add(new Rectangle(10, 20, 100, 15));
        highlight.Rectangles.Add(new Rectangle(10, 40, 80, 15));
        highlight.ObnevioData = new LfAnnotationData { Id = 7, Comment = "checked", PageNumber = 2, IsPrivate = true };
        var note = new StickyNoteAnnotation { X = 5, Y = 6, Text = "call back", KeepHistory = true };
        var freehand = new VectorAnnotation();
        freehand.Points.Add(new Point(1, 2));
        freehand.Points.Add(new Point(30, 40));
        var attachment = new AttachmentAnnotation { X = 3, Y = 4, Filename = "a.txt", MimeType = "text/plain", Data = new byte[] { 1, 2, 3 }, Icon = new byte[] { 4, 5, 6 } };
        var textbox = new TextboxAnnotation(new Rectangle(50, 60, 200, 40)) { Text = "Approved" };
        textbox.ObnevioData = new LfAnnotationData { Id = 8, Comment = "seen" };
        var stamp = new StampAnnotation { Rectangle = new Rectangle(5, 5, 50, 20), Data = new byte[] { 9, 8 } };
        stamp.CommonStampData = new LfCommonStampData { Id = 3, Name = "Paid" };

        // A serializer opened on a path that does not exist yet starts with no annotations.
        var writer = new AnnotationSerializer(file);
        Assert.Empty(writer.Annotations);
        writer.AddAnnotations(new Annotation[] { highlight, note, freehand, attachment, textbox, stamp });
        // The annotations reach the file on Close, and the reader below relies on that.
        writer.Close();

        var stampsNeedingImage = new System.Collections.Generic.List<StampAnnotation>();
        // The callback records each stamp the reader hands to it. The assertions below expect
        // exactly one, the same object as the stamp in the returned list.
        var read = new AnnotationSerializer(file, (data, s) => stampsNeedingImage.Add(s), null).Annotations;
        Assert.Equal(new[] { typeof(LinkedAnnotation), typeof(StickyNoteAnnotation), typeof(VectorAnnotation), typeof(AttachmentAnnotation), typeof(TextboxAnnotation), typeof(StampAnnotation) },
            read.Select(a => a.GetType()));
        // Annotations read from a file come back read-only but still selectable.
        Assert.All(read, a => Assert.True(a.IsReadOnly && a.CanBeSelected));

        var h = (LinkedAnnotation)read[0];
        Assert.Equal(highlight.Rectangles, h.Rectangles);
        Assert.Equal("see", h.Text);
        // Color equality also compares name and known-color state, so the colors are compared as
        // ARGB values.
        Assert.Equal(highlight.Color.ToArgb(), h.Color.ToArgb());
        Assert.Equal(7, h.ObnevioData.Id);
        Assert.Equal("checked", h.ObnevioData.Comment);
        Assert.True(h.ObnevioData.IsPrivate);

        var n = (StickyNoteAnnotation)read[1];
        Assert.Equal(new object[] { 5, 6, "call back", true }, new object[] { n.X, n.Y, n.Text, n.KeepHistory });
        // A note saved without ObnevioData reads back as null, not as an empty object.
        Assert.Null(n.ObnevioData);
        Assert.Equal(freehand.Points, ((VectorAnnotation)read[2]).Points);
        Assert.Equal(new byte[] { 1, 2, 3 }, ((AttachmentAnnotation)read[3]).Data);
        Assert.Equal("a.txt", ((AttachmentAnnotation)read[3]).Filename);
        Assert.Equal(new byte[] { 4, 5, 6 }, ((AttachmentAnnotation)read[3]).Icon);
        // The attachment is also read through the raw markup reader, which shows that Load on its
        // own restores the icon bytes.
        var markup = new BPINTERFACES81Lib.BPXMLMarkup();
        markup.OpenFile(file);
        // The attachment is the only annotation here with a Filename attribute, so this loop stops
        // on its element.
        do markup.FindElement("Annotation"); while (markup.ReadAttribute("Filename") == null);
        var fromMarkup = new AttachmentAnnotation();
        fromMarkup.Load(markup);
        Assert.Equal(new byte[] { 4, 5, 6 }, fromMarkup.Icon);
        Assert.Equal("Approved", ((TextboxAnnotation)read[4]).Text);
        Assert.Equal(new Rectangle(50, 60, 200, 40), ((TextboxAnnotation)read[4]).Rectangle);
        Assert.Equal("seen", read[4].ObnevioData.Comment);
        // Assert.Single both checks the count and returns the one stamp.
        var st = Assert.Single(stampsNeedingImage);
        Assert.Same(read[5], st);
        Assert.Equal("Paid", st.CommonStampData.Name);
        Assert.Equal(new byte[] { 9, 8 }, st.Data);

        // A save that fails keeps the file as it was.
        var failing = new AnnotationSerializer(file);
        // The bell is a control character that XML text cannot hold, and the test expects Close to
        // throw an ArgumentException for it.
        failing.AddAnnotations(new Annotation[] { new StickyNoteAnnotation { Text = "bell\a" } });
        Assert.ThrowsAny<ArgumentException>(() => failing.Close());
        // After the failed save, a fresh read still finds the six annotations from the earlier
        // save.
        Assert.Equal(6, new AnnotationSerializer(file).Annotations.Count);
    }

    [Fact]
    public void UnknownTypesAreSkipped()
    {
        // Type 99 is unknown to the reader and is dropped without an error. Type 8 reads as a
        // sticky note, and its nil LfData gives it no ObnevioData.
        File.WriteAllText(file, "<Annotations Version='8000'><Annotation Type='99'/><Annotation Type='8' Text='kept'><LfData IsNil='1'/></Annotation></Annotations>");
        var read = new AnnotationSerializer(file).Annotations;
        Assert.Equal("kept", Assert.IsType<StickyNoteAnnotation>(Assert.Single(read)).Text);
    }

    [Fact]
    public void NonNumericTypeFails()
    {
        File.WriteAllText(file, "<Annotations><Annotation Type='note'/></Annotations>");
        // An unknown numeric type is skipped, but a type that is not a number makes the
        // constructor itself throw.
        Assert.Throws<FormatException>(() => new AnnotationSerializer(file));
    }

    [Fact]
    public void FailedSaveKeepsTheAnnotationFile()
    {
        File.WriteAllText(file, "<Annotations Version='8000'><Annotation Type='8' Text='kept'><LfData IsNil='1'/></Annotation></Annotations>");
        // The LFSO92 AnnotationUtility follows the same rule: the form feed cannot be written, so
        // Close throws and the file keeps its one note.
        var notes = new L92.AnnotationUtility(file);
        notes.AddAnnotations(new System.Collections.Generic.List<L92.Annotation> { new L92.StickyNoteAnnotation { Text = "page\fbreak" } });
        Assert.ThrowsAny<ArgumentException>(() => notes.Close());
        Assert.Equal("kept", Assert.IsType<L92.StickyNoteAnnotation>(Assert.Single(new L92.AnnotationUtility(file).Annotations)).Text);
    }

    [Fact]
    public void LinkedAnnotationWithoutAreaIsNotWritten()
    {
        var empty = new LinkedAnnotation();
        // A zero-width rectangle has no area. The writer leaves the linked annotation out, so only
        // the note is read back.
        empty.Rectangles.Add(new Rectangle(0, 0, 0, 10));
        var writer = new AnnotationSerializer(file);
        writer.AddAnnotations(new Annotation[] { empty, new StickyNoteAnnotation() });
        writer.Close();
        Assert.IsType<StickyNoteAnnotation>(Assert.Single(new AnnotationSerializer(file).Annotations));
    }
}
