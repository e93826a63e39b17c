/*
 * Tests how RepositoryInfo caches repository lookups and how it archives templates, fields and
 * stamps, using a subclass that counts each provider it creates. Comparing the Providers field
 * before and after a call shows whether that call reached the repository. The archive is written
 * to XML, read into a second instance, and then used to restore and prune items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using Xunit;

public class RepositoryInfoTests : IDisposable
{
    // The host's subclass: each provider is a new session of the admin user.
    class DemoRepositoryInfo : RepositoryInfo
    {
        /// <summary>
        /// Incremented on each CreateProvider call; the tests compare it to count trips to the
        /// repository.
        /// </summary>
        public int Providers;

        protected override IRepositoryInfoProvider CreateProvider()
        {
            Providers++;
            return MetadataTests.Provider();
        }

        protected override DateTime LastMigrationTime
        {
            get { return DateTime.MinValue; }
        }
    }

    public void Dispose()
    {
        // Closes the connection under Guid.Empty after each test, as MetadataTests does.
        ConnectionManager.CloseConnection(Guid.Empty);
    }

    [Fact]
    public void LookupsAreCachedUntilRefreshed()
    {
        var info = new DemoRepositoryInfo();
        Assert.Equal(3, info.GetAllTemplates().Count());
        Assert.Equal(2, info.GetWriteableVolumes().Count());
        Assert.Equal(18, info.GetAllFields().Count());
        Assert.Equal(4, info.GetLinkTypes(true, false).Count());
        Assert.Equal(2, info.GetPublicStampList().Count());
        Assert.Equal("Urgent", info.GetTag(3).Name);
        Assert.Equal(10, info.GetTemplateWithFields(info.GetAllTemplates().First()).Count);
        Assert.Equal("APPROVED", info.GetPublicStamp(1).Name);
        // Eight lookups above, one new provider for each.
        Assert.Equal(8, info.Providers);

        info.GetAllTemplates();
        info.GetLinkTypes();
        info.GetTag("urgent");
        info.GetTemplateWithFields(new TemplateProperties { Id = 1, Name = "Invoice" });
        // The repeats are served from the cache: the tag by a lower-case name, and the template
        // through a new object with the same id and name.
        Assert.Equal(8, info.Providers);

        info.GetAllTemplates(true);
        info.ClearShortTermCache();
        info.GetWriteableVolumes();
        // GetAllTemplates(true) forces a reload, and ClearShortTermCache makes the next volume
        // lookup reload too, which adds two providers.
        Assert.Equal(10, info.Providers);
    }

    [Fact]
    public void ArchiveSurvivesXmlAndRestoresAndPrunes()
    {
        var info = new DemoRepositoryInfo();
        // Invoice and General are archived; Address is left out.
        foreach (TemplateProperties template in info.GetAllTemplates().Where(t => t.Name != "Address"))
            info.ArchiveTemplate(template);
        info.ArchiveAdditionalFields(info.GetAllFields().Where(f => f.Name == "Subject" || f.Name == "Country"));
        info.RequestLongTermStamp(new StampProperties(1, "APPROVED"), true);
        info.GetTags(false);

        var text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text))
            info.WriteXml(writer, null);
        var copy = new DemoRepositoryInfo();
        using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
        {
            reader.MoveToContent();
            copy.ReadXml(reader, new Version(1, 0), null);
        }
        Assert.Equal(10, copy.GetTemplate("invoice").Count);
        Assert.Equal("Subject", copy.GetField(17).Name);
        Assert.Equal("APPROVED", copy.RequestLongTermStamp(1).Name);
        Assert.Equal(3, copy.Tags.Count());
        // Every lookup above on the copy was answered from the archive, including the lower-case
        // template name.
        Assert.Equal(0, copy.Providers);
        // A stamp that was not archived is still returned by RequestLongTermStamp with true as the
        // second argument.
        Assert.Equal("REJECTED", copy.RequestLongTermStamp(new StampProperties(2, "REJECTED"), true).Name);

        // The repository's template has one field the archive lacks: it comes back orphaned.
        copy.GetTemplate("Invoice").Fields.RemoveAt(0);
        var current = new TemplateProperties { Id = 1, Name = "Invoice", Fields = info.GetTemplateWithFields(new TemplateProperties { Id = 1, Name = "Invoice" }).Fields };
        IList<FieldProperties> orphans;
        // The archived Invoice now has 9 of the 10 fields; current is cut down to those 9, and the
        // one field missing from the archive, Invoice Number, is the only orphan.
        Assert.False(copy.RestoreFromArchive(current, out orphans));
        Assert.Equal("Invoice Number", orphans.Single().Name);
        Assert.Equal(9, current.Count);

        // A migrated archived template without fields or original item is found and completed.
        copy.GetTemplate("Invoice").Fields.Clear();
        copy.GetTemplate("Invoice").IsMigrated = true;
        Assert.False(copy.RestoreFromArchive(current, out orphans));
        Assert.Empty(orphans);
        Assert.Equal(10, current.Count);

        // Tracking starts before the in-use notices; RemoveUnusedItems then drops every long-term
        // template and field that was not named, leaving Invoice and Country.
        copy.TrackUnusedItems();
        copy.NotifyItemIsInUse(copy.GetTemplate("Invoice"));
        copy.NotifyItemIsInUse(copy.GetField("Country"));
        copy.RemoveUnusedItems();
        Assert.Equal(new[] { "Invoice" }, copy.LongTermTemplates.Select(t => t.Name));
        Assert.Equal(new[] { "Country" }, copy.LongTermFields.Select(f => f.Name));
    }
}
