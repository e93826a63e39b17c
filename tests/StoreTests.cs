/*
 * Integration tests that store folders and documents through an IDocumentStore against the local
 * "Demo" repository, then read the results back through a separate session to check what was
 * persisted. Each test instance gets its own temp directory for page files and its own uniquely
 * named root folder, both made by the field initializers. The constructor opens the store, and
 * Dispose closes it and deletes the directory. The class is also the events sink: tests that pass
 * it to CreateDocument collect page-stored notifications. The signing test uses the openssl
 * command line to make a certificate, installs it with its key, and removes both in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.Annotations;
using Obnevio.BatchProcessor.Runtime;
using Xunit;
using L = LFSO110Lib;

public class StoreTests : IDisposable, IDocumentStoreEvents
{
    static readonly ConnectionInfo Info = new ConnectionInfo("localhost", "Demo", "admin", "admin", false);
    /// <summary>
    /// Created once per test instance and deleted recursively in Dispose, so every file written by
    /// Make and InstallCertificate goes with it.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// A fresh root folder path per test instance, so document names such as "Refused" or "Doc"
    /// never collide with entries left by other runs.
    /// </summary>
    readonly string top = "\\Store " + Guid.NewGuid().ToString("N");
    /// <summary>
    /// Filled only by FireOnPageStored as "name:page" strings, so tests that passed null as the
    /// events sink see none of their own calls here.
    /// </summary>
    readonly List<string> stored = new List<string>();
    /// <summary>
    /// The value from before the test, restored in Dispose.
    /// </summary>
    readonly string noDialogs = Environment.GetEnvironmentVariable("OBNEVIO_NO_DIALOGS");
    readonly IDocumentStore store;

    public StoreTests()
    {
        // Set before the connection and store are created, and undone in Dispose.
        Environment.SetEnvironmentVariable("OBNEVIO_NO_DIALOGS", "1");
        store = ConnectionManager.CreateConnection(new Lfs80ConnectionFactory(), "localhost", "Demo", "admin", "admin", false).CreateDocumentStore(Info);
    }

    public void Dispose()
    {
        // The store is disposed before its connection is closed.
        store.Dispose();
        ConnectionManager.CloseConnection(Guid.Empty);
        Environment.SetEnvironmentVariable("OBNEVIO_NO_DIALOGS", noDialogs);
        Directory.Delete(dir, true);
    }

    void IDocumentStoreEvents.FireOnPageStored(string documentName, int pageNumber)
    {
        // Records calls in arrival order, so tests can assert both the count and the page order.
        stored.Add(documentName + ":" + pageNumber);
    }

    // The stored entry as the repository holds it, read through a session of its own.
    static T Entry<T>(int id)
    {
        // Opens its own connection with fixed credentials rather than reusing the store's session.
        // The cast to T throws if the entry is of another kind.
        var conn = new L.LFConnectionClass { UserName = "admin", Password = "admin" };
        conn.Create((L.LFDatabase)new L.LFApplicationClass().GetServerByName("localhost").GetDatabaseByName("Demo"));
        return (T)((L.ILFDatabase)conn.Database).GetEntryByID(id);
    }

    string Make(string name, Action<string> write)
    {
        // The callback must create the file itself; only the path is built and returned here.
        string path = Path.Combine(dir, name);
        write(path);
        return path;
    }

    string Image(ImageFormat format)
    {
        // The file name takes the format's name, so two calls with the same format write to the
        // same file.
        return Make("page." + format, p => { using (var b = new Bitmap(40, 20)) b.Save(p, format); });
    }

    DocumentProperties Invoice(string name, string folder)
    {
        // The template, its id and the Customer value are the common base; callers add or
        // overwrite fields and tags.
        var doc = new DocumentProperties { Name = name, ParentFolder = new FolderProperties { Name = folder } };
        doc.FieldValues.TemplateProperties = new TemplateProperties { Name = "Invoice", Id = 1 };
        doc.FieldValues["Customer"] = new object[] { "ACME" };
        return doc;
    }

    // A throwaway self-signed certificate with its key in the current user's "MY" store. Mono keeps
    // the key apart, in a key container named by the SHA-256 hash (openssl's signing hash) of the
    // certificate's signed part.
    static X509Certificate2 InstallCertificate(string dir)
    {
        string pem = Path.Combine(dir, "c.pem"), key = Path.Combine(dir, "k.pem"), pfx = Path.Combine(dir, "c.pfx");
        X509Certificate2 cert;
        do
        {
            // Each pass writes new key and certificate files over the old ones, one day valid and
            // without a passphrase on the key.
            Run("req -x509 -newkey rsa:2048 -nodes -subj /CN=StoreTests -days 1 -keyout " + key + " -out " + pem);
            // The "pw" password here must match the one used to open the pfx below.
            Run("pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:pw -in " + pem + " -inkey " + key + " -out " + pfx);
            // Exportable is needed because the private parameters are exported twice below.
            cert = new X509Certificate2(pfx, "pw", X509KeyStorageFlags.Exportable);
        }
        // Mono's store loses a key whose private exponent starts with a zero byte.
        while (((RSA)cert.PrivateKey).ExportParameters(true).D[0] == 0);
        // The container name comes from KeyContainer, so RemoveCertificate can find the same
        // container again.
        using (var csp = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = KeyContainer(cert) }))
        {
            csp.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
            // Keeps the key in the container after the provider is disposed at the end of the
            // using block.
            csp.PersistKeyInCsp = true;
        }
        var store = new X509Store("MY", StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(cert);
        store.Close();
        return cert;
    }

    static void RemoveCertificate(X509Certificate2 cert)
    {
        var store = new X509Store("MY", StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // Removing the certificate does not remove its key; the provider below does that.
        store.Remove(cert);
        store.Close();
        using (var csp = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = KeyContainer(cert) }))
            csp.PersistKeyInCsp = false;
    }

    static string KeyContainer(X509Certificate2 cert)
    {
        // Walks the DER encoding: an outer SEQUENCE whose first element is the signed part.
        byte[] der = cert.RawData;
        // A length byte above 0x80 is long form, and its low bits count the length bytes that
        // follow. For example, 0x30 0x82 hh hh puts the signed part at offset 4.
        int at = der[1] > 0x80 ? 2 + (der[1] & 0x7f) : 2, lengthBytes = der[at + 1] > 0x80 ? der[at + 1] & 0x7f : 0;
        // A signed part starting 0x30 0x82 0x02 0x9a gives lengthBytes 2 and length 0x029a, which
        // is 666.
        int length = lengthBytes == 0 ? der[at + 1] : der.Skip(at + 2).Take(lengthBytes).Aggregate(0, (n, b) => n * 256 + b);
        using (var sha = SHA256.Create())
            return BitConverter.ToString(sha.ComputeHash(der, at, 2 + lengthBytes + length)).Replace("-", "");
    }

    static void Run(string arguments)
    {
        using (Process p = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
        {
            // Reading stderr to the end before waiting keeps openssl from blocking on a full error
            // pipe. stdout is not redirected.
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            // A nonzero exit fails the calling test at once.
            Assert.Equal(0, p.ExitCode);
        }
    }

    [Fact]
    public void FactoriesGiveServices()
    {
        // The same three checks run against a bare factory and one built by ConnectionManager from
        // the host factory.
        foreach (IConnectionFactory source in new[] { new Lfs80ConnectionFactory(), ConnectionManager.CreateConnection(new ConnectionTests.HostFactory(), "localhost", "Demo", "admin", "admin", false) })
        {
            using (IRepositoryInfoProvider provider = source.CreateRepositoryInformationProvider(Info))
                Assert.Contains(provider.Templates, t => t.Name == "Invoice");
            using (ITrusteeInfoProvider trustees = source.CreateTrusteeInfoProvider(Info))
                Assert.Contains("Scanners", trustees.Groups);
            using (IDocumentStore documents = source.CreateDocumentStore(Info))
                Assert.Equal("Welcome (2)", documents.SuggestName(new FolderProperties { Name = "\\Inbox" }, "Welcome"));
        }
    }

    [Fact]
    public void StoreDocument()
    {
        string text = Make("page.txt", p => File.WriteAllText(p, "hello scanned world"));
        string words = Make("page.loc", p => LocationFileSerializer.WriteLocations(new List<Rectangle> { new Rectangle(10, 20, 40, 12), new Rectangle(60, 20, 25, 12) }, p));
        string notes = Make("page.ann", p =>
        {
            var highlight = new LinkedAnnotation();
            highlight.Rectangles.Add(new Rectangle(10, 20, 40, 12));
            var writer = new AnnotationSerializer(p);
            writer.AddAnnotations(new Annotation[]
                { highlight, new StickyNoteAnnotation { X = 5, Y = 6, Text = "call back", Color = Color.Red }, new VectorAnnotation(), new TextboxAnnotation(new Rectangle(50, 60, 200, 40)) { Text = "Approved" },
                  new BitmapAnnotation { Rectangle = new Rectangle(1, 1, 9, 9), Data = new byte[] { 4 } } });
            writer.Close();
        });
        DocumentProperties doc = Invoice("Invoice", top + "\\Batch");
        doc.FieldValues["Invoice Number"] = new object[] { "INV-0001" };
        doc.FieldValues["Item"] = new object[] { "Pen", "Ink" };
        doc.FieldValues["Quantity"] = new object[] { "2" };
        doc.TagValues["Reviewed"] = "ok";
        // An empty tag value must survive storing; see the "Urgent:" check below.
        doc.TagValues["Urgent"] = "";
        doc.PageStore.Add(new LfPage { ImagePath = Image(ImageFormat.Png), TextPath = text, LocationsPath = words, AnnotationPath = notes });
        // A bitmap and an attachment in the form the storing path writes them.
        string more = Make("more.ann", p => File.WriteAllText(p, "<Annotations Version='8000'><Annotation Type='11' Right='30' Bottom='40' Rotation='0'><Data>Bwc=</Data>" +
            "<LfData IsNil='1'/></Annotation><Annotation Type='9' FileName='a.txt'><Icon>BQ==</Icon><Data>AQID</Data><LfData IsNil='1'/></Annotation></Annotations>"));
        doc.PageStore.Add(new LfPage { ImagePath = Image(ImageFormat.Tiff), AnnotationPath = more });
        X509Certificate2 cert = InstallCertificate(dir);
        try
        {
            doc.Signature = new SignatureProperties { Thumbprint = cert.Thumbprint, Reason = "checked" };
            // Passing this as the events sink is what fills stored.
            DocumentStoreResult<DocumentProperties> result = store.CreateDocument(doc, null, new CreateDocumentOptions(), true, this);

            Assert.True(result.Success, string.Join("; ", result.Errors.Select(e => e.Message)));
            Assert.Empty(result.Errors);
            Assert.Equal(new[] { "Invoice:1", "Invoice:2" }, stored);
            var ldoc = Entry<L.LFDocumentClass>(result.Item.Id);
            Assert.Equal(top + "\\Batch\\Invoice", ldoc.FullPath);
            Assert.Equal("Invoice", ldoc.Template.Name);
            Assert.Equal("INV-0001", ldoc.FieldData.get_Field("Invoice Number"));
            Assert.Equal(new object[] { "Pen", "Ink" }, (object[])ldoc.FieldData.get_Field("Item"));
            // The single string comes back as the number 2 followed by null, the same length as
            // the two Item values.
            Assert.Equal(new object[] { 2, null }, (object[])ldoc.FieldData.get_Field("Quantity"));
            Assert.Equal(new[] { "Reviewed:ok", "Urgent:" }, ldoc.Node.Tags.Select(t => t.Key.Name + ":" + t.Value));
            Assert.Equal(2, ldoc.Pages.Count);
            L.LfPage page = ldoc.Node.Pages[0];
            // Page 1 was saved as PNG and page 2 as TIFF. The leading bytes show each image kept
            // the format it had on disk.
            Assert.Equal(new byte[] { 0x89, 0x50 }, page.Image.Take(2));
            Assert.Equal(new byte[] { 0x49, 0x49 }, ldoc.Node.Pages[1].Image.Take(2));
            Assert.Equal("hello scanned world", page.Text);
            // Rectangles are written as x, y, width, height and read back as left, top, right,
            // bottom: 10,20,40,12 becomes 10,20,50,32.
            Assert.Equal(new[] { "10,20,50,32", "60,20,85,32" }, page.Words.Select(w => string.Join(",", w)));
            // Five annotations were written, but the vector annotation is not among the stored
            // ones. The other four keep their order.
            Assert.Equal(new[] { typeof(L.LFLinkedAnnotationClass), typeof(L.LFStickyNoteClass), typeof(L.LFTextboxAnnotationClass), typeof(L.LFBitmapAnnotationClass) }, page.Annotations.Select(a => a.GetType()));
            // The colour is compared in its OLE form, cast to uint.
            Assert.Equal((uint)ColorTranslator.ToOle(Color.Red), ((L.LFStickyNoteClass)page.Annotations[1]).Color);
            List<L.LFAnnotationBase> added = ldoc.Node.Pages[1].Annotations;
            // The Base64 Data and Icon contents from more.ann are expected back as raw bytes.
            Assert.Equal(new byte[] { 7, 7 }, ((L.LFBitmapAnnotationClass)added[0]).Bitmap);
            var attached = (L.LFAttachmentAnnotationClass)added[1];
            Assert.Equal(new object[] { "a.txt", new byte[] { 5 }, new byte[] { 1, 2, 3 } }, new object[] { attached.Filename, attached.Icon, attached.Content });
            Assert.Equal(cert.Thumbprint, Assert.Single(ldoc.Node.Signatures).Thumbprint);
            // The document must not be left locked after the create, signing included.
            Assert.False(ldoc.IsLocked);
        }
        finally
        {
            // Runs even when an assertion fails, so the certificate and its key container do not
            // pile up.
            RemoveCertificate(cert);
        }
    }

    [Fact]
    public void StoreIntoVersionedDocument()
    {
        DocumentProperties doc = Invoice("Versioned " + Guid.NewGuid().ToString("N"), "\\Archive");
        // Null events here, so only the second call adds to stored.
        DocumentStoreResult<DocumentProperties> first = store.CreateDocument(doc, null, new CreateDocumentOptions(), true, null);
        Assert.True(first.Success);
        // Giving the existing Id makes this create add to the first document instead of making a
        // new one.
        var added = new DocumentProperties { Id = first.Item.Id, Name = doc.Name };
        added.PageStore.Add(new LfPage { ImagePath = Image(ImageFormat.Png) });
        DocumentStoreResult<DocumentProperties> second = store.CreateDocument(added, null, new CreateDocumentOptions(), true, this);

        Assert.True(second.Success);
        Assert.Equal(first.Item.Id, second.Item.Id);
        // Page numbering starts again at 1, because the first document had no pages.
        Assert.Equal(new[] { doc.Name + ":1" }, stored);
        var ldoc = Entry<L.LFDocumentClass>(first.Item.Id);
        // Exactly one version is expected, carrying the resource's versioning comment.
        Assert.Equal(Obnevio.BatchProcessor.Properties.Resources.VersioningComment, Assert.Single(ldoc.Node.Versions).Comment);
        Assert.Equal(1, ldoc.Pages.Count);
        Assert.False(ldoc.IsLocked);
    }

    [Theory]
    [InlineData("Invoice Number", "12345", null)]
    [InlineData("Customer", "", null)]
    [InlineData(null, null, "No such tag")]
    public void RefusedDocumentIsNotKept(string field, string value, string tag)
    {
        DocumentProperties doc = Invoice("Refused", top);
        if (field != null)
            doc.FieldValues[field] = new object[] { value };
        if (tag != null)
            doc.TagValues[tag] = "";
        DocumentStoreResult<DocumentProperties> result = store.CreateDocument(doc, null, new CreateDocumentOptions(), true, this);

        Assert.False(result.Success);
        Assert.NotEmpty(result.Errors);
        Assert.Equal(field == null ? new string[0] : new[] { field }, result.InvalidFields);
        // An unchanged suggestion shows that no entry named Refused was left in the folder.
        Assert.Equal("Refused", store.SuggestName(new FolderProperties { Name = top }, "Refused"));
    }

    [Fact]
    public void StoreLogsInAgainWhenTheSessionIsGone()
    {
        // Snapshot of the sessions that already exist, so only those opened by this test are
        // terminated below.
        var before = L.LfStore.Sessions.Keys.ToList();
        using (IDocumentStore own = new Lfs80ConnectionFactory().CreateDocumentStore(Info))
        {
            Assert.True(own.CreateFolder(new FolderProperties { Name = top }, new CreateFolderOptions()).Success);
            foreach (L.LFConnectionClass session in L.LfStore.Sessions.Where(s => !before.Contains(s.Key)).Select(s => s.Value).ToList())
                session.Terminate();
            // Succeeds only if the store notices the dead session and logs in again.
            Assert.True(own.CreateDocument(Invoice("After", top), null, new CreateDocumentOptions(), true, null).Success);
        }
        // A refused create (9013) logs in again too; the retry creates anew and reports the refusal.
        var reader = new ConnectionInfo("localhost", "Demo", "reader", "read", false);
        // A fresh instance id for the second user's store.
        reader.SetInstanceId(Guid.NewGuid());
        using (IDocumentStore refused = new Lfs80ConnectionFactory().CreateDocumentStore(reader))
            Assert.Equal("Access denied: \\Archive", Assert.Single(refused.CreateDocument(Invoice("Refused", "\\Archive"), null, new CreateDocumentOptions(), true, null).Errors).Message);
    }

    [Fact]
    public void CreateFolderAndSuggestName()
    {
        DocumentStoreResult<FolderProperties> folder = store.CreateFolder(new FolderProperties { Name = top + "\\A\\B" }, new CreateFolderOptions());
        Assert.True(folder.Success);
        // Intermediate folders A and B are created as needed, and the full path is returned.
        Assert.Equal(top + "\\A\\B", folder.Item.Name);
        var created = Entry<L.LFFolderClass>(folder.Item.Id);
        Assert.False(created.IsLocked || created.Node.Parent.IsLocked);
        // A trailing backslash names the same folder, so the same id comes back.
        Assert.Equal(folder.Item.Id, store.CreateFolder(new FolderProperties { Name = top + "\\A\\B\\" }, new CreateFolderOptions()).Item.Id);

        Assert.Equal("Doc", store.SuggestName(folder.Item, "Doc"));
        Assert.True(store.CreateDocument(new DocumentProperties { Name = "Doc" }, folder.Item, new CreateDocumentOptions(), true, null).Success);
        // Cleared so the suggestion sees the Doc just created.
        store.ClearCache();
        Assert.Equal("Doc (2)", store.SuggestName(folder.Item, "Doc"));
        Assert.True(store.CreateDocument(new DocumentProperties { Name = "Doc (2)" }, folder.Item, new CreateDocumentOptions(), true, null).Success);
        // No ClearCache here; the test expects the name just created through the same store to be
        // counted anyway.
        Assert.Equal("Doc (3)", store.SuggestName(folder.Item, "Doc"));
        // A folder that does not exist yet yields the name unchanged.
        Assert.Equal("Doc", store.SuggestName(new FolderProperties { Name = top + "\\New" }, "Doc"));
        // A relative path whose first folder begins with the repository's name is not cut.
        string demo = "Demo " + Guid.NewGuid().ToString("N");
        Assert.True(store.CreateFolder(new FolderProperties { Name = "\\" + demo + "\\Doc" }, new CreateFolderOptions()).Success);
        Assert.Equal("Doc (2)", store.SuggestName(new FolderProperties { Name = demo }, "Doc"));
        // The path lookup that is told to throw on a missing entry throws.
        var connection = new Obnevio.BatchProcessor.ComponentModel.LFSO92.Lfso92Connection(Info);
        Assert.ThrowsAny<System.Runtime.InteropServices.COMException>(() => Obnevio.BatchProcessor.ComponentModel.LFSO92.EntryHelper.GetEntryByPath(connection, top + "\\Missing"));

        // A folder may not take the name of the document Doc.
        Assert.False(store.CreateFolder(new FolderProperties { Name = top + "\\A\\B\\Doc" }, new CreateFolderOptions()).Success);
        // With AutoRename the folder gets the next free suffix, 3, because Doc and Doc (2) are
        // taken.
        Assert.Equal(top + "\\A\\B\\Doc (3)", store.CreateFolder(new FolderProperties { Name = top + "\\A\\B\\Doc" }, new CreateFolderOptions { AutoRename = true }).Item.Name);
    }
}
