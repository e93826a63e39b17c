/*
 * Runs xUnit tests against the Demo repository on localhost as the users admin, reader, scanner
 * and nobody. They cover trustee attributes, metadata lists and their progress events, full
 * templates, dependent pick lists, in-place correction of stale references, entry locks, folder
 * browsing, the repository calendar and masked-field validation. Each test opens its own providers
 * through the Info, Provider and Trustees helpers and disposes them in using blocks. xUnit makes a
 * new class instance per test and calls Dispose after it, which closes the connection registered
 * under Guid.Empty. Tests that change the thread's culture or an environment variable put the old
 * value back in a finally block, so later tests on the thread see the defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;
using Obnevio.ComponentModel;
using Xunit;

public class MetadataTests : IDisposable
{
    /// <summary>
    /// Called by xUnit after each test; closing the connection registered under Guid.Empty means
    /// the next test opens its own.
    /// </summary>
    public void Dispose()
    {
        ConnectionManager.CloseConnection(Guid.Empty);
    }

    /// <summary>
    /// Builds the ConnectionInfo every helper uses: server localhost, repository Demo, the given
    /// credentials and false as the last argument; with no arguments it logs in as admin.
    /// </summary>
    internal static ConnectionInfo Info(string user = "admin", string password = "admin")
    {
        return new ConnectionInfo("localhost", "Demo", user, password, false);
    }

    /// <summary>
    /// Internal so RepositoryInfoTests can reuse it; each call makes a new factory and a new
    /// provider, which the caller disposes.
    /// </summary>
    internal static IRepositoryInfoProvider Provider(string user = "admin", string password = "admin")
    {
        return new Lfs80ConnectionFactory().CreateRepositoryInformationProvider(Info(user, password));
    }

    /// <summary>
    /// Same pattern as Provider, but for trustee data; the caller owns and disposes the result.
    /// </summary>
    static ITrusteeInfoProvider Trustees(string user = "admin", string password = "admin")
    {
        return new Lfs80ConnectionFactory().CreateTrusteeInfoProvider(Info(user, password));
    }

    /// <summary>
    /// Reads the numeric error code of a failed call by wrapping the exception in LFSOException;
    /// the argument must be a COMException or the cast throws InvalidCastException.
    /// </summary>
    static int Code(Exception ex)
    {
        return new LFSOException((COMException)ex).ErrorCode;
    }

    [Fact]
    public void TrusteeAttributesAreReadSetAndWrittenBack()
    {
        // The first session reads and writes, and Update must run before its using block ends for
        // the later sessions to see the new values.
        using (ITrusteeInfoProvider admin = Trustees())
        {
            // Group order is checked too, since Assert.Equal compares the sequences element by
            // element.
            Assert.Equal(new[] { "Scanners", "Reviewers" }, admin.Groups);
            Assert.Equal("admin@example.com", admin.GetAttribute("Email"));
            Assert.Equal("42", admin.GetAttribute("WorkflowId"));
            // Asking for "email" in lower case returns the key as stored, "Email", so attribute
            // names are matched without regard to case.
            Assert.Equal(new[] { "Email" }, admin.GetAttributes(new[] { "email" }).Keys);
            admin.SetAttribute("Phone", "555");
            admin.SetGroupAttribute("Scanners", "Phone", "100");
            admin.Update();
        }
        using (ITrusteeInfoProvider admin = Trustees())
        using (ITrusteeInfoProvider scanner = Trustees("scanner", "scan"))
        {
            // Fresh sessions read back both values: the admin's own Phone and, through a
            // lower-case group name with null as the second argument, the group's Phone of 100.
            Assert.Equal("555", admin.GetAttribute("Phone"));
            Assert.Equal("100", admin.GetGroupAttributes("scanners", null)["Phone"]);
            // The scanner user never had Phone set directly, yet it reads 100, the value written
            // on the Scanners group.
            Assert.Equal("100", scanner.GetAttribute("Phone"));
        }
    }

    [Fact]
    public void UnreadableTrusteesGiveTheirErrors()
    {
        // An unknown group name must fail with a message ending in 0205.
        using (ITrusteeInfoProvider admin = Trustees())
            Assert.EndsWith("0205", Assert.ThrowsAny<Exception>(() => admin.GetGroupAttribute("Nobody", "Email")).Message);
        // ToList forces any deferred enumeration of Groups to run inside the lambda, so ThrowsAny
        // catches the error, whose message must end in 0206.
        using (ITrusteeInfoProvider nobody = Trustees("nobody", "nobody"))
            Assert.EndsWith("0206", Assert.ThrowsAny<Exception>(() => nobody.Groups.ToList()).Message);
    }

    [Fact]
    public void MetadataIsListedWithProgress()
    {
        using (IRepositoryInfoProvider provider = Provider())
        {
            var events = new List<string>();
            // The provider is cast to IConnectionProgress to listen to its events; the cast throws
            // if the provider does not implement it.
            var progress = (IConnectionProgress)provider;
            progress.Started += (done, total, message) => events.Add("Started");
            progress.Update += (done, total, message) => events.Add("Update");
            progress.Ended += (sender, e) => events.Add("Ended");

            // Each list is compared in order, so the repository's listing order is part of what is
            // checked.
            Assert.Equal(new[] { "DEFAULT", "ARCHIVE" }, provider.Volumes.Select(v => v.Name));
            Assert.Equal(new[] { "Invoice", "Address", "General" }, provider.Templates.Select(t => t.Name));
            Assert.Equal(new[] { "Reviewed", "Confidential", "Urgent" }, provider.Tags.Select(t => t.Name));
            Assert.Equal(18, provider.Fields.Count());
            Assert.Equal(new[] { "Original", "Invoice" }, provider.LinkTypes.Select(l => l.SourceName));
            Assert.Equal(new[] { "APPROVED", "REJECTED" }, provider.Stamps.Select(s => s.Name));
            // Colours are compared through ToArgb, and FromArgb with three arguments sets alpha to
            // 255, so the REJECTED stamp's top-left pixel must be opaque with red 200, green 0 and
            // blue 0.
            Assert.Equal(System.Drawing.Color.FromArgb(200, 0, 0).ToArgb(), provider.RetrieveFullStamp("REJECTED").CreateBitmap().GetPixel(0, 0).ToArgb());
            // A stamp can also be fetched by its numeric id; id 1 is APPROVED.
            Assert.Equal("APPROVED", provider.RetrieveFullStamp(1).Name);
            Assert.Equal("Demo", provider.RepositoryName);

            // Between them, the listings above must produce three Started and three Ended events.
            Assert.Equal(3, events.Count(e => e == "Started"));
            Assert.Equal(3, events.Count(e => e == "Ended"));
            // Update events must total 13: the three groups 1 + 2, 1 + 3 and 1 + 3 give 3, 4 and
            // 4.
            Assert.Equal((1 + 2) + (1 + 3) + (1 + 3), events.Count(e => e == "Update"));
        }
    }

    [Theory]
    [InlineData("reader", "read", "en-US", "DEFAULT", "Invoice|Address|General", "Reviewed|Confidential|Urgent")]
    [InlineData("scanner", "scan", "de-DE", "DEFAULT|ARCHIVE", "Rechnung|Address|General", "Reviewed|Urgent")]
    public void ListsFollowRightsAndLanguage(string user, string password, string uiCulture, string volumes, string templates, string tags)
    {
        // The UI culture is saved first so the finally block can restore it even when an assertion
        // fails.
        CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
        Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
        try
        {
            // The rows expect reader under en-US to see only DEFAULT and all three tags, and
            // scanner under de-DE to see both volumes, no Confidential tag and the Invoice
            // template shown as Rechnung.
            using (IRepositoryInfoProvider provider = Provider(user, password))
            {
                Assert.Equal(volumes, string.Join("|", provider.Volumes.Select(v => v.Name)));
                // DisplayName is joined here because it is the value expected to follow the UI
                // culture, as Rechnung in the de-DE row shows.
                Assert.Equal(templates, string.Join("|", provider.Templates.Select(t => t.DisplayName)));
                Assert.Equal(tags, string.Join("|", provider.Tags.Select(t => t.Name)));
            }
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = saved;
        }
    }

    [Fact]
    public void UnknownStampsGiveNullByNameAndEmptyById()
    {
        using (IRepositoryInfoProvider provider = Provider())
        {
            // Asked by name, an unknown stamp yields null; asked by id, it yields an object whose
            // Name is null, so callers must check the two cases differently.
            Assert.Null(provider.RetrieveFullStamp("Missing"));
            Assert.Null(provider.RetrieveFullStamp(99).Name);
        }
    }

    [Fact]
    public void FullTemplateHasFieldsRightsListsAndDefaults()
    {
        using (IRepositoryInfoProvider provider = Provider("reader", "read"))
        {
            // The template is retrieved as reader, so the FieldSecurity flags checked below are
            // this user's rights; only Id and Name are set on the template passed in.
            TemplateProperties invoice = provider.RetrieveFullTemplate(new TemplateProperties { Id = 1, Name = "Invoice" }, true, true);
            Assert.Equal("Invoice", invoice.Name);
            // Count is the number of fields in the full template, 10 for Invoice.
            Assert.Equal(10, invoice.Count);
            Assert.True(invoice.GetFieldByName("Customer").IsRequired);
            Assert.Equal(new[] { "Open", "Paid", "Void" }, invoice.GetFieldByName("Status").ListValues);
            Assert.Equal("Line Items", invoice.GetFieldByName("Item").GroupName);
            // The whole flag value is compared, so Customer must carry exactly these three flags
            // and no others.
            Assert.Equal(FieldSecurity.Creatable | FieldSecurity.Visible | FieldSecurity.Editable, invoice.GetFieldByName("Customer").FieldSecurity);
            // Amount lacks Editable for this user while Customer has it, so rights are held per
            // field.
            Assert.False(invoice.GetFieldByName("Amount").FieldSecurity.HasFlag(FieldSecurity.Editable));

            TemplateProperties general = provider.RetrieveFullTemplate(new TemplateProperties { Id = 3, Name = "General" }, true, true);
            Assert.Equal("General", general.Name);
            // The default value keeps its %(username) token unexpanded in the template.
            Assert.Equal("%(username)", general.GetFieldByName("Subject").DefaultValue);

            // An unknown template id must throw a COMException whose code, read through Code, is
            // 9015.
            Exception ex = Assert.ThrowsAny<COMException>(() => provider.RetrieveFullTemplate(new TemplateProperties { Id = 99, Name = "Missing" }, true, true));
            Assert.Equal(9015, Code(ex));
        }
    }

    [Fact]
    public void DependentPickListsFollowTheDynamicFieldRule()
    {
        // Run as scanner on the Address template, whose Country, State and City fields form a
        // chain of dependent lists.
        using (IRepositoryInfoProvider provider = Provider("scanner", "scan"))
        {
            TemplateProperties address = provider.RetrieveFullTemplate(new TemplateProperties { Id = 2, Name = "Address" }, true, true);
            FieldProperties country = address.GetFieldByName("Country"), state = address.GetFieldByName("State"), city = address.GetFieldByName("City");
            Assert.Equal(new[] { "USA", "Canada" }, country.ListValues);
            // Country is the parent form field; State is both a form field and restricted.
            Assert.True(country.IsParentFormField && state.IsFormField && state.IsRestricted);

            // values holds the current field values; Country is set to USA before the provider is
            // asked which fields depend on it.
            var values = new FieldValueStore();
            values["Country"] = new object[] { "USA" };
            // Changing Country returns the ids of the fields to refresh, State and then City, in
            // that order.
            Assert.Equal(new[] { state.Id, city.Id }, provider.UpdateFormFields(address, values, country, new object[] { "USA" }, 0, false));
            // Updating State with a null value and true as the last argument fills its ListValues
            // from the chosen country, writing the list into the state object itself.
            provider.UpdateFormFields(address, values, state, new object[] { null }, 0, true);
            Assert.Equal(new[] { "Washington", "Oregon" }, state.ListValues);

            // A token such as %(username) as the Country value yields no dependent fields to
            // refresh.
            Assert.Empty(provider.UpdateFormFields(address, values, country, new object[] { "%(username)" }, 0, false));
        }
    }

    [Fact]
    public void UpdatesRefreshReferencesAndReadEntryMetadata()
    {
        using (IRepositoryInfoProvider provider = Provider())
        {
            // Each update gets a reference with a stale name or id; the provider corrects the
            // object in place and reports which part changed.
            var volume = new VolumeProperties { Id = 2, Name = "Old" };
            Assert.Equal(UpdateResults.NameChanged, provider.UpdateVolume(volume).Results);
            Assert.Equal("ARCHIVE", volume.Name);
            var template = new TemplateProperties { Name = "Address" };
            // A template with only a name (Id 0) is found by that name, reported as IdChanged, and
            // given Id 2.
            Assert.Equal(UpdateResults.IdChanged, provider.UpdateTemplate(template).Results);
            Assert.Equal(2, template.Id);
            var field = new FieldProperties { Id = 3, Name = "Old" };
            Assert.True(provider.UpdateField(field).Success);
            Assert.Equal("Customer", field.Name);

            var tag = new TagProperties { Id = 3, Name = "Old" };
            Assert.Equal(UpdateResults.NameChanged, provider.UpdateTag(tag).Results);
            Assert.Equal("Urgent", tag.Name);
            // With the id now wrong but the name right, the tag is found by name and its id is put
            // back to 3.
            tag.Id = 9;
            Assert.Equal(UpdateResults.IdChanged, provider.UpdateTag(tag).Results);
            Assert.Equal(3, tag.Id);

            // Id 9999 does not exist, but the path finds the entry, so the result has IdChanged
            // and not DoesNotExist.
            var entry = new EntryProperties { Id = 9999, Path = @"\Inbox\Welcome" };
            UpdateResult<EntryProperties> updated = provider.UpdateEntry(entry, UpdateEntryFlags.All);
            Assert.True(updated.Success);
            Assert.True(updated.Results.HasFlag(UpdateResults.IdChanged) && !updated.Results.HasFlag(UpdateResults.DoesNotExist));
            // After the update, Path holds the containing folder with a trailing backslash, not
            // the entry's own path.
            Assert.Equal(@"\Inbox\", entry.Path);
            Assert.Equal("General", entry.Template.Name);
            Assert.Equal("DEFAULT", entry.Volume.Name);
            // UpdateEntryFlags.All also fills the field values, each an object array, and the tag
            // values with their comments.
            Assert.Equal(new object[] { "Welcome to the repository" }, entry.FieldValues["Subject"]);
            Assert.Equal("Seeded", entry.TagValues["Reviewed"]);

            // With no id, only a path and the default flags, \Inbox\Invoices resolves to a folder
            // entry whose Path reads \Scans\.
            var shortcut = new EntryProperties { Path = @"\Inbox\Invoices" };
            provider.UpdateEntry(shortcut, UpdateEntryFlags.Default);
            Assert.Equal(@"\Scans\", shortcut.Path);
            Assert.Equal(EntryType.Folder, shortcut.EntryType);
        }
    }

    [Fact]
    public void UnknownIdsAreFlaggedDoesNotExist()
    {
        using (IRepositoryInfoProvider provider = Provider())
        {
            // An id that matches nothing, paired with a name that matches nothing, reports exactly
            // DoesNotExist.
            Assert.Equal(UpdateResults.DoesNotExist, provider.UpdateVolume(new VolumeProperties { Id = 99, Name = "Gone" }).Results);
            Assert.Equal(UpdateResults.DoesNotExist, provider.UpdateTemplate(new TemplateProperties { Id = 99, Name = "Gone" }).Results);
            Assert.Equal(UpdateResults.DoesNotExist, provider.UpdateField(new FieldProperties { Id = 99, Name = "Gone" }).Results);
            Assert.Equal(UpdateResults.DoesNotExist, provider.UpdateTag(new TagProperties { Id = 99, Name = "Gone" }).Results);
            // An entry with an unknown id and no path to fall back on gets the DoesNotExist flag.
            Assert.True(provider.UpdateEntry(new EntryProperties { Id = 9999 }, UpdateEntryFlags.All).Results.HasFlag(UpdateResults.DoesNotExist));
        }
    }

    [Fact]
    public void LockEntryHoldsTheEntryUntilDisposed()
    {
        var inbox = new EntryProperties { Path = @"\Inbox" };
        using (IRepositoryInfoProvider admin = Provider())
        using (IRepositoryInfoProvider scanner = Provider("scanner", "scan"))
        {
            // admin holds the lock on \Inbox while scanner, in a separate session, tries to take
            // it.
            using (EntryLock held = admin.LockEntry(inbox))
            {
                Assert.True(held.IsLocked);
                // A second lock on an entry that is already held must fail with error code 9045.
                Assert.Equal(9045, Code(Assert.ThrowsAny<COMException>(() => scanner.LockEntry(inbox))));
            }
            // Once the held lock is disposed, scanner can take the lock; disposing it at once
            // leaves the entry free again.
            scanner.LockEntry(inbox).Dispose();
        }
    }

    [Fact]
    public void BrowseForFolderReturnsTheChosenPath()
    {
        // The test expects BrowseForFolder to return the path named in LFSO_FOLDER_BROWSER_SELECT;
        // the finally block clears the variable so no later test inherits the preset choice.
        Environment.SetEnvironmentVariable("LFSO_FOLDER_BROWSER_SELECT", @"\Scans\Invoices");
        try
        {
            using (IRepositoryInfoProvider provider = Provider())
            {
                Assert.Equal(@"\Scans\Invoices", provider.BrowseForFolder(null));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("LFSO_FOLDER_BROWSER_SELECT", null);
        }
    }

    [Fact]
    public void CalendarFollowsTheRepositoryLocale()
    {
        // The thread culture is set to en-US, so the day.month.year formats expected below must
        // come from the repository and not from the thread.
        CultureInfo saved = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        try
        {
            using (var connection = new Lfso92Connection(Info("reader", "read")))
            {
                var calendar = new Lfso90Calendar((LFSO110Lib.LFDatabase)connection.Database);
                var date = new DateTime(2024, 3, 15, 14, 30, 0);
                // The calendar writes the day first with dots, and a 24-hour time without seconds.
                Assert.Equal("15.03.2024", calendar.GetDateAsString(date));
                Assert.Equal("15.03.2024 14:30", calendar.GetDateTimeAsString(date));
                // The mask escapes each dot with a backslash, so the dots are literal characters
                // in the mask.
                Assert.Equal(@"00\.00\.0000", calendar.GetDateMask());
                // The same US-style string comes back unchanged for de-DE but is reordered to
                // day/month/year for fr-FR.
                Assert.Equal("3/15/2024", calendar.ConvertDateString("3/15/2024", "gregorian", "de-DE", null));
                Assert.Equal("15/03/2024", calendar.ConvertDateString("3/15/2024", "gregorian", "fr-FR", null));
            }
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = saved;
        }
    }

    [Theory]
    [InlineData(FieldType.MaskedText, "555-1234", true)]
    [InlineData(FieldType.AliasedText, "5551234", false)]
    [InlineData(FieldType.String, "5551234", true)]
    public void MaskedFieldsAreValidated(FieldType type, string value, bool valid)
    {
        // Every row uses the same regex and size 8, the length of 555-1234; only the field type
        // and the value change.
        var field = new FieldProperties { Type = type, Regex = @"\d{3}-\d{4}", Size = 8 };
        // The non-matching 5551234 fails as AliasedText yet passes as String, so the result
        // depends on the field type; 555-1234 passes as MaskedText.
        Assert.Equal(valid, ConnectionManager.CreateDefaultVersionFieldFactory().ValidateMaskedField(field, value));
    }
}
