/*
 * Tests reading and writing the metadata XML: a full document description in indented and
 * unindented form, a byte value whose Bytes attribute is negative, and round trips of templates
 * with fields, stamps, reverse links and field value stores. Writing goes through Write, which
 * serializes any ObnevioItemProperties to a string. Reading goes through Reader, which places an
 * XmlReader on the root element before ReadXml is called with version 1.0. Tests that inject bad
 * data first write valid XML and then edit its text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.ComponentModel;
using Xunit;

public class MetadataXmlTests
{
    // Item XML is read by element position, so without whitespace; a document description keeps it.
    static XmlReader Reader(string xml, bool ignoreWhitespace = true)
    {
        // IgnoreWhitespace decides whether the whitespace between elements reaches ReadXml as
        // nodes.
        XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = ignoreWhitespace });
        // MoveToContent skips the XML declaration, so ReadXml starts on the root element.
        reader.MoveToContent();
        return reader;
    }

    static string Write(ObnevioItemProperties item)
    {
        var text = new StringWriter();
        // The using block disposes the writer, which flushes it before the text is read.
        using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings()))
            item.WriteXml(writer, null);
        return text.ToString();
    }

    /// <summary>
    /// Placeholder {0} sets the template id and {1} sets the Bytes attribute of the Scan value; the
    /// text holds no other braces, so string.Format leaves the rest as it is.
    /// </summary>
    const string DocumentXml = @"<Document Name='Invoice 42'>
  <DocumentProperties>
    <Folder>
      <Path>\Inbox\Scans</Path>
      <Volume Id='3'>Main</Volume>
    </Folder>
    <Volume Id='3'>Main</Volume>
    <Template Id='{0}'>Invoice</Template>
    <Tags>
      <Tag Name='Urgent'>call first</Tag>
    </Tags>
    <Fields Template='Invoice' TemplateId='12'>
      <Field Name='Amount'><Value>12.50</Value><Value>3.10</Value></Field>
      <Field Name='Scan'><Value Bytes='{1}'>AQID</Value></Field>
    </Fields>
    <Signature>
      <Reason>Approved</Reason>
      <Thumbprint>AB12</Thumbprint>
      <Image>AQI=</Image>
      <ImageMimeType>image/png</ImageMimeType>
    </Signature>
  </DocumentProperties>
  <Pages>
    <Page><ImageFile>p1.tif</ImageFile><TextFile>p1.txt</TextFile><LocationFile>p1.loc</LocationFile><AnnotationFile>p1.xml</AnnotationFile></Page>
    <Page><ImageFile>p2.tif</ImageFile></Page>
  </Pages>
</Document>";

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DocumentDescriptionIsRead(bool unindented)
    {
        var doc = new DocumentProperties();
        string xml = string.Format(DocumentXml, 12, 3);
        // Both rows keep whitespace in the reader; the true row strips it between tags with the
        // regex, so the same XML arrives once with whitespace nodes and once without.
        doc.ReadXml(Reader(unindented ? Regex.Replace(xml, @">\s+<", "><") : xml, false), new Version(1, 0), null);

        Assert.Equal("Invoice 42", doc.Name);
        // The folder's Path text becomes ParentFolder.Name, and the folder's own Volume element
        // becomes its volume.
        Assert.Equal(@"\Inbox\Scans", doc.ParentFolder.Name);
        Assert.Equal(3, doc.ParentFolder.Volume.Id);
        Assert.Equal("Main", doc.Volume.Name);
        Assert.Equal("Invoice", doc.Template.Name);
        Assert.Equal(12, doc.Template.Id);
        Assert.Equal("call first", doc.TagValues["Urgent"]);
        // Repeated Value elements become one object array in document order, kept as strings.
        Assert.Equal(new object[] { "12.50", "3.10" }, doc.FieldValues["Amount"]);
        // With Bytes set to 3, the Scan value reads as a byte array and not as a string.
        Assert.Equal(new byte[] { 1, 2, 3 }, doc.FieldValues["Scan"][0]);
        // The field values are then written on their own and read back through a
        // whitespace-ignoring reader, to check that byte values survive a round trip.
        var text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text))
            doc.FieldValues.WriteXml(writer, null);
        var values = new FieldValueStore();
        values.ReadXml(Reader(text.ToString()), new Version(1, 0), null);
        Assert.Equal(new byte[] { 1, 2, 3 }, values["Scan"][0]);
        Assert.Equal("Approved", doc.Signature.Reason);
        Assert.Equal(new byte[] { 1, 2 }, doc.Signature.Image);
        Assert.Equal("image/png", doc.Signature.ImageMimeType);
        Assert.Equal(2, doc.PageStore.Count);
        // The first page names all four files and the second only its image, yet both pages are
        // counted.
        Assert.Equal(new[] { "p1.tif", "p1.txt", "p1.loc", "p1.xml" },
            new[] { doc.PageStore[0].ImagePath, doc.PageStore[0].TextPath, doc.PageStore[0].LocationsPath, doc.PageStore[0].AnnotationPath });
        Assert.Equal("p2.tif", doc.PageStore[1].ImagePath);
    }

    [Fact]
    public void NegativeByteCountIsRejected()
    {
        // Reading the same document with -1 in the Bytes attribute must raise XmlException.
        Assert.Throws<XmlException>(() => new DocumentProperties().ReadXml(Reader(string.Format(DocumentXml, 12, -1), false), new Version(1, 0), null));
    }

    [Fact]
    public void TemplateWithFieldsRoundTrip()
    {
        var template = TemplateProperties.Create(12, "Invoice");
        var amount = new FieldProperties { Name = "Amount", Id = 4, Type = FieldType.Money, Size = 10, IsRequired = true, DefaultValue = "0" };
        var state = new FieldProperties { Name = "State", Id = 5, Type = FieldType.List, IsMultiValued = true, GroupId = 2 };
        state.ListValues = new[] { "Open", "Paid" };
        state.FieldSecurity = FieldSecurity.Read | FieldSecurity.Write;
        template.Fields = new[] { amount, state };

        var read = new TemplateProperties();
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Reading under de-DE, whose decimal and date formats differ from the invariant ones,
        // checks that the XML does not depend on the current culture; the old culture comes back
        // in the finally block.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            read.ReadXml(Reader(Write(template)), new Version(1, 0), null);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Equal("Invoice", read.Name);
        // Contains uses the HashSet's own lookup, so the template read back must have the same
        // hash code as the original and be Equal to it.
        Assert.Contains(read, new System.Collections.Generic.HashSet<ObnevioItemProperties> { template });
        // Comparing through ToOADate ignores the DateTimeKind, so only the moment that was written
        // and read must match.
        Assert.Equal(template.TimeStamp.ToOADate(), read.TimeStamp.ToOADate());
        Assert.Equal(12, read.Id);
        Assert.Equal(new[] { "Amount", "State" }, read.Fields.Select(f => f.Name));
        Assert.Equal(FieldType.Money, read[0].Type);
        Assert.True(read[0].IsRequired);
        Assert.Equal("0", read[0].DefaultValue);
        Assert.Equal(new[] { "Open", "Paid" }, read[1].ListValues);
        // Rights are checked with HasRight: Read and Write are both held, Edit is not.
        Assert.True(read[1].IsMultiValued && read[1].HasRight(FieldSecurity.Read | FieldSecurity.Write) && !read[1].HasRight(FieldSecurity.Edit));
        Assert.Equal(2, read[1].GroupId);
    }

    [Fact]
    public void StampAndLinkRoundTrip()
    {
        var stamp = new StampProperties(3, "Paid") { ImageBytes = new byte[] { 66, 77, 1, 2 } };
        var readStamp = new StampProperties();
        readStamp.ReadXml(Reader(Write(stamp)), new Version(1, 0), null);
        Assert.Equal("Paid", readStamp.Name);
        Assert.Equal(stamp.ImageBytes, readStamp.ImageBytes);

        // The round trip is made on the link that CreateReverseLink returns, and it must keep
        // equality and the SourceName.
        var link = new LinkProperties { Name = "Supports", Id = 9, SourceName = "Invoice", TargetName = "Order" }.CreateReverseLink();
        var readLink = new LinkProperties();
        readLink.ReadXml(Reader(Write(link)), new Version(1, 0), null);
        Assert.Equal(link, readLink);
        Assert.Equal(link.SourceName, readLink.SourceName);
    }

    [Fact]
    public async Task FieldOfUnknownTypeIsSkipped()
    {
        var template = TemplateProperties.Create(1, "T");
        template.Fields = new[] { new FieldProperties { Name = "A" }, new FieldProperties { Name = "B" } };
        string xml = Write(template);
        // 6 is the length of Type=", so first is where the first Type attribute's value starts;
        // the splice below replaces that value, up to its closing quote, with a type name that
        // cannot be loaded.
        int first = xml.IndexOf("Type=\"", StringComparison.Ordinal) + 6;
        xml = xml.Substring(0, first) + "Gone.Field, Gone" + xml.Substring(xml.IndexOf('"', first));

        var read = new TemplateProperties();
        // Reading runs on a pool thread and WhenAny races it against a 10-second delay, so a
        // reader that loops on the bad element fails the test instead of hanging it.
        Task reading = Task.Run(() => read.ReadXml(Reader(xml), new Version(1, 0), null));
        Assert.Same(reading, await Task.WhenAny(reading, Task.Delay(10000)));
        // The unloadable field is dropped, B is kept, and the template's name is still read.
        Assert.Equal("B", Assert.Single(read.Fields).Name);
        Assert.Equal("T", read.Name);
    }

    [Fact]
    public void UnknownFieldTypeNameFails()
    {
        // The field's type name Date is swapped for Calendar in the element text;
        // FieldProperties.ReadXml must throw ArgumentException for it.
        string xml = Write(new FieldProperties { Name = "A", Type = FieldType.Date }).Replace(">Date<", ">Calendar<");
        Assert.Throws<ArgumentException>(() => new FieldProperties().ReadXml(Reader(xml), new Version(1, 0), null));
    }
}
