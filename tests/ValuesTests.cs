/*
 * Tests the value containers of the batch processor component model. They compare field and tag
 * values, copy and clear field stores, decode typed fields under a culture, and round-trip tags,
 * verification marks and field designs through XML. Each XML check writes with an XmlWriter over a
 * StringWriter, reads the text back with an XmlReader moved to its root element, and passes
 * version 1.0 to ReadXml. The verification test uses a registry of verifiers that lives outside
 * any one map: it registers one at the start and unregisters it at the end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.Design;
using Obnevio.ComponentModel;
using Xunit;
using TagValue = Obnevio.Collections.Tuple<Obnevio.BatchProcessor.ComponentModel.TagProperties, bool, string>;

public class ValuesTests
{
    /// <summary>
    /// An array with a trailing null equals the same array, but an extra element, or a null against
    /// a string in the same slot, counts as a difference.
    /// </summary>
    [Theory]
    [InlineData(null, new object[] { "" }, false)]                // both empty
    [InlineData(new object[] { "a", null }, new object[] { "a", null }, false)]
    [InlineData(new object[] { "a" }, new object[] { "a", "b" }, true)]
    [InlineData(new object[] { "a", null }, new object[] { "a", "b" }, true)]
    [InlineData(5, 5L, true)]                                      // boxed values of other types differ
    [InlineData("", new object[] { "x" }, true)]
    public void FieldValuesDiffer(object oldValue, object newValue, bool differs)
    {
        Assert.Equal(differs, FieldValueUtility.FieldValueDiffers(oldValue, newValue));
    }

    [Fact]
    public void FieldAndTagValues()
    {
        var store = new FieldValueStore();
        // A single string given as a default is stored as a one-element array, as the assertion on
        // the copy shows.
        store.SetDefaultValue("Amount", "12.50");
        store.SetDefaultValue("Pages", new object[] { "1", "2" });
        var copy = new FieldValueStore();
        // Assign gives the copy its own values: clearing Amount in the original right after leaves
        // the copy's Amount in place.
        copy.Assign(store);
        // Setting a field to null removes it from the store rather than storing an empty value.
        store["Amount"] = null;
        Assert.False(store.ContainsField("Amount"));
        Assert.Equal(new object[] { "12.50" }, copy["Amount"]);
        Assert.Equal(new object[] { "1", "2" }, copy["Pages"]);
        // An int array is not taken as a set of values and fails with InvalidCastException.
        Assert.Throws<InvalidCastException>(() => store.SetDefaultValue("Ids", new[] { 1, 2 }));
        store["Region"] = new object[] { "East", null };
        // SetChildData is called with index 1. It reports false and leaves the stored pair,
        // including its null, as it was.
        Assert.False(FieldValueUtility.SetChildData(store, new[] { "East", "West" }, new FieldProperties { Name = "Region" }, 1));
        Assert.Equal(new object[] { "East", null }, store["Region"]);

        var urgent = TagProperties.Create(1, "Urgent", null, false, null);
        // Two tags with the same properties differ when only their text differs, here "call"
        // against "mail".
        Assert.True(TagValueUtility.CheckIfTagValueDiffers(new TagValue(urgent, true, "call"), new TagValue(urgent, true, "mail")));
        Assert.False(TagValueUtility.CheckIfTagValueDiffers(new TagValue(urgent, true, "call"), new TagValue(urgent, true, "call")));
        var secret = TagProperties.Create(2, "Secret", null, true, null);
        // Comparing values of two different tags is rejected with ArgumentException instead of
        // reporting a difference.
        Assert.Throws<ArgumentException>(() => TagValueUtility.CheckIfTagValueDiffers(new TagValue(urgent, true, ""), new TagValue(secret, true, "")));
        Assert.Throws<ArgumentNullException>(() => TagValueUtility.CheckIfTagValueDiffers(null, new TagValue(urgent, true, "")));

        // Null and empty tag values are both written, so all three keys survive the round trip in
        // their original order.
        var tags = new TagValueStore { ["Urgent"] = "call", ["Secret"] = "", ["Paid"] = null };
        var text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text))
            tags.WriteXml(writer, null);
        XmlReader reader = XmlReader.Create(new StringReader(text.ToString()));
        reader.MoveToContent();
        var read = new TagValueStore();
        read.ReadXml(reader, new Version(1, 0), null);
        // The expected "Paid:" holds whether Paid reads back as null or empty, because string
        // concatenation turns null into an empty string.
        Assert.Equal(new[] { "Urgent:call", "Secret:", "Paid:" }, read.Select(t => t.Key + ":" + t.Value));
    }

    [Fact]
    public void StorageStoreDecodesAndMakesValuesInvariant()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // German culture makes "1.234,50" and "31.12.2024" readable in local form, so the test can
        // show that they are stored in invariant form.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var store = new StorageFieldValueStore();
            store.TemplateProperties.Fields = new[]
            {
                new FieldProperties { Name = "Amount", Type = FieldType.Money },
                new FieldProperties { Name = "Due", Type = FieldType.Date },
                new FieldProperties { Name = "Scan", Type = FieldType.BinaryData },
            };
            const string xml = "<Fields><Field Name='Amount'><Value>1.234,50</Value><Value>7</Value></Field>"
                + "<Field Name='Due'><Value>31.12.2024</Value></Field><Field Name='Scan'><Value>AQID</Value></Field>"
                + "<Field Name='Note'><Value>1.234,50</Value></Field></Fields>";
            XmlReader reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            store.ReadXml(reader, new Version(1, 0), null);

            // Money text "1.234,50" becomes "1234.50": the group dot is dropped and the decimal
            // comma becomes a dot. "7" stays as it is.
            Assert.Equal(new object[] { "1234.50", "7" }, store["Amount"]);
            Assert.Equal("12/31/2024", store["Due"][0]);
            // Text in a BinaryData field is returned as a byte array, not a string.
            Assert.Equal(new byte[] { 1, 2, 3 }, store["Scan"][0]);
            Assert.Equal("1.234,50", store["Note"][0]);   // no field definition: kept as read
        }
        finally
        {
            // Restoring the culture in finally keeps a failed assertion from leaving de-DE on the
            // thread for other tests.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void FieldVerificationMarks()
    {
        var verifier = new object();
        FieldVerificationManager.RegisterInstance("ocr", verifier);
        var map = new FieldVerificationMap();
        map.SetVerificationMark("Amount", "ocr", "low confidence", FieldVerificationStatus.Unverified);
        map.SetVerificationMark("Date", "ocr", "unreadable", FieldVerificationStatus.Unverified);
        // A second mark from the same verifier replaces the first, so Date ends up verified.
        map.SetVerificationMark("Date", "ocr", null, FieldVerificationStatus.Verified);
        Assert.False(map.IsFieldVerified("Amount"));
        Assert.True(map.IsFieldVerified("Date"));
        Assert.Equal(new[] { "Amount" }, map.UnverifiedFields);

        var text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            map.WriteXml("Amount", writer, null);
        XmlReader reader = XmlReader.Create(new StringReader(text.ToString()));
        reader.MoveToContent();
        var read = new FieldVerificationMap();
        read.ReadXml("Amount", reader, new Version(1, 0), null);
        Assert.True(read.HasVerificationMark("Amount", "ocr"));
        // This checks only that IsRegistered accepts null and returns true.
        Assert.True(FieldVerificationManager.IsRegistered(null));

        // Indented marks read with whitespace kept; a copy keeps its marks apart from the original's.
        map.SetVerificationMark("Amount", "check", "", FieldVerificationStatus.Unverified);
        text = new StringWriter();
        // Indenting puts whitespace nodes between the mark elements, which ReadXml must step over
        // to find both marks.
        using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            map.WriteXml("Amount", writer, null);
        reader = XmlReader.Create(new StringReader(text.ToString()));
        reader.MoveToContent();
        var indented = new FieldVerificationMap();
        indented.ReadXml("Amount", reader, new Version(1, 0), null);
        Assert.True(indented.HasVerificationMark("Amount", "ocr") && indented.HasVerificationMark("Amount", "check"));
        var copy = new FieldVerificationMap(map);
        // Changing the copy's ocr mark must not reach the original, so the copy constructor gives
        // the copy its own marks.
        copy.SetVerificationMark("Amount", "ocr", null, FieldVerificationStatus.Verified);
        Assert.True(map.HasVerificationMark("Amount", "ocr"));

        // An empty FieldDesign, as written when nothing is set, clears what an earlier read set.
        var design = new FieldDesign { Rank = 2, Required = true, CustomMask = "[0-9]+" };
        reader = XmlReader.Create(new StringReader("<FieldDesign/>"));
        reader.MoveToContent();
        design.ReadXml(reader, new Version(1, 0), null);
        // The three values are boxed into one array so a single assertion checks that all of them
        // were reset to null.
        Assert.Equal(new object[] { null, null, null }, new object[] { design.Rank, design.Required, design.CustomMask });

        // Marks of a verifier that is gone no longer count.
        FieldVerificationManager.UnregisterIntsance("ocr");
        // Amount's ocr mark was read as unverified. It stops counting once ocr is unregistered, so
        // the field now reads as verified.
        Assert.True(read.IsFieldVerified("Amount"));
        Assert.Empty(read.UnverifiedFields);
        // Keeps the registered object reachable through the final assertions.
        GC.KeepAlive(verifier);
    }
}
