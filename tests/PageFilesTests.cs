/*
 * Tests the page word-location file format and the signature image resizer, each test against its
 * own temporary file, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.Runtime;
using Xunit;

public class PageFilesTests : IDisposable
{
    /// <summary>
    /// xUnit makes a class instance per test, so each test gets its own random file name.
    /// </summary>
    readonly string file = Path.Combine(Path.GetTempPath(), "page-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        File.Delete(file);
    }

    [Fact]
    public void WordLocationsRoundTrip()
    {
        var words = new List<Rectangle> { new Rectangle(10, 20, 40, 12), new Rectangle(60, 20, 25, 12) };
        LocationFileSerializer.WriteLocations(words, file);
        // Two rectangles make 16 bytes, 8 per rectangle.
        Assert.Equal(16, new FileInfo(file).Length);
        Assert.Equal(words, LocationFileSerializer.ReadLocations(file));
    }

    [Fact]
    public void LocationFileErrors()
    {
        // An empty path gives an empty list rather than an error, while a missing file throws.
        Assert.Empty(LocationFileSerializer.ReadLocations(""));
        Assert.Throws<FileNotFoundException>(() => LocationFileSerializer.ReadLocations(file));
    }

    [Fact]
    public void LargeSignatureImageIsScaledDown()
    {
        using (var big = new Bitmap(400, 100))
            big.Save(file, ImageFormat.Png);
        Assert.True(SignatureUtilities.NeedsResize(file, false));
        using (MemoryStream resized = SignatureUtilities.GetResizedImage(file))
        using (var image = Image.FromStream(resized))
        {
            // 400 x 100 scales to 192 x 48, which keeps the 4:1 ratio, and the result stays PNG.
            Assert.Equal(new Size(192, 48), image.Size);
            Assert.Equal(ImageFormat.Png.Guid, image.RawFormat.Guid);
        }
    }

    [Fact]
    public void SmallSignatureImageIsKept()
    {
        using (var small = new Bitmap(150, 80))
            small.Save(file, ImageFormat.Png);
        Assert.False(SignatureUtilities.NeedsResize(file, false));
        // A small image comes back byte for byte as it was stored.
        Assert.Equal(File.ReadAllBytes(file), SignatureUtilities.GetResizedImage(file).ToArray());
    }

    [Fact]
    public void SignatureImageErrors()
    {
        // NeedsResize answers null for a missing file; for a file that is not an image, it answers
        // null with true as the second argument but throws with false.
        Assert.Null(SignatureUtilities.NeedsResize(file, false));
        Assert.Throws<ArgumentException>(() => SignatureUtilities.GetResizedImage(""));
        Assert.Throws<ArgumentException>(() => SignatureUtilities.GetResizedImage(file));
        File.WriteAllText(file, "not an image");
        Assert.Null(SignatureUtilities.NeedsResize(file, true));
        Assert.ThrowsAny<Exception>(() => SignatureUtilities.NeedsResize(file, false));
    }
}
