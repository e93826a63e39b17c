// Logs in to the repository server, lists its templates and stores one document: an image page with
// its text, in a folder path, with a template, a field value and a tag.
using System;
using System.IO;
using System.Linq;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;

static class Program
{
    const string Server = "localhost", Repository = "Demo", User = "admin", Password = "admin";

    static int Main(string[] args)
    {
        // Six arguments are required, and the fifth must hold "=" so that it can be split into a
        // field name and a value.
        if (args.Length != 6 || !args[4].Contains("="))
        {
            Console.Error.WriteLine("Usage: StoreDocument <image file> <text file> <folder path> <template> <field>=<value> <tag>");
            // Exit codes: 0 when stored, 1 when login, template lookup or storing fails, and 2 for
            // wrong usage.
            return 2;
        }
        try
        {
            // The split is at the first "=", so "Status=a=b" gives field "Status" and value "a=b".
            // The value may be empty.
            return Store(args[0], args[1], args[2], args[3], args[4].Substring(0, args[4].IndexOf('=')), args[4].Substring(args[4].IndexOf('=') + 1), args[5]);
        }
        finally
        {
            // Runs on every return and on every exception that leaves Store.
            ConnectionManager.ShutDown();
        }
    }

    static int Store(string image, string text, string folder, string template, string field, string value, string tag)
    {
        // A null factory is taken as a failed connection and ends with exit code 1 without a
        // message.
        IConnectionFactory factory = ConnectionManager.CreateConnection(new Lfs80ConnectionFactory(), Server, Repository, User, Password, false);
        if (factory == null)
        {
            return 1;
        }
        var info = new ConnectionInfo(Server, Repository, User, Password, false);

        var document = new DocumentProperties { Name = Path.GetFileNameWithoutExtension(image), ParentFolder = new FolderProperties { Name = folder } };
        using (IRepositoryInfoProvider provider = factory.CreateRepositoryInformationProvider(info))
        {
            Console.WriteLine("Templates of " + provider.RepositoryName + ":");
            foreach (TemplateProperties t in provider.Templates)
            {
                Console.WriteLine("  " + t.Name);
            }
            // The template name is compared without case, and the first match is used.
            document.FieldValues.TemplateProperties = provider.Templates.FirstOrDefault(t => string.Equals(t.Name, template, StringComparison.OrdinalIgnoreCase));
            if (document.FieldValues.TemplateProperties == null)
            {
                Console.Error.WriteLine("No template named " + template);
                return 1;
            }
        }
        document.FieldValues[field] = new object[] { value };
        // The tag is set with an empty value.
        document.TagValues[tag] = string.Empty;
        // Full paths are taken now, so relative arguments resolve against the current directory.
        document.PageStore.Add(new LfPage { ImagePath = Path.GetFullPath(image), TextPath = Path.GetFullPath(text) });

        using (IDocumentStore store = factory.CreateDocumentStore(info))
        {
            DocumentStoreResult<DocumentProperties> result = store.CreateDocument(document, null, new CreateDocumentOptions { AutoRename = true }, true, null);
            if (result.Success)
            {
                // TrimEnd avoids a doubled separator: "\A\" and "Doc" print as "\A\Doc".
                Console.WriteLine("Stored " + folder.TrimEnd('\\') + "\\" + result.Item.Name + " (entry " + result.Item.Id + ")");
            }
            // Errors and invalid fields are printed whether or not the document was stored.
            foreach (Exception error in result.Errors)
            {
                Console.Error.WriteLine("Error: " + error.Message);
            }
            foreach (string invalid in result.InvalidFields)
            {
                Console.Error.WriteLine("Invalid field: " + invalid);
            }
            return result.Success ? 0 : 1;
        }
    }
}
