/*
 * Stores documents and folders in a repository through a COM library, giving each managed thread
 * its own connection and lookup cache. The store keeps one shared connection and its serialized
 * form; GetConnection clones a per-thread connection from that form, or from the connection info
 * when it is null, and pairs it with an LFSOCache that GetCache later returns for the same thread.
 * CreateDocument runs in phases: resolve the target, create the entry, write fields, sync tags,
 * import pages, then sign. Each network phase sits in a loop that allows one reconnect through
 * TryReconnect. TryReconnect asks the user to log in again for login or connection errors, then
 * clears every thread's cache so that later calls build fresh connections.
 */
using Obnevio.BatchProcessor.Utils;
using LFSO110Lib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Represents a document store where documents can be placed and can be managed.
    /// </summary>
    internal class DocumentStore : IDocumentStore, IDisposable
    {
        /// <summary>
        /// The shared connection whose ConnectionInfo feeds the login dialog in TryReconnect; it is
        /// disposed and reopened there, but per-thread work uses the clones from GetConnection.
        /// </summary>
        private Lfso92Connection internalConnection = null;
        /// <summary>
        /// Each managed thread ID maps to one LFSOCache and so to one connection. GetCache relies
        /// on GetConnection having filled the entry for the calling thread. Threads share it, so it
        /// is read and written under a lock on itself.
        /// </summary>
        private Dictionary<int, LFSOCache> lfsoCache = new Dictionary<int, LFSOCache>();
        /// <summary>
        /// Connection settings cloned by GetConnection when no serialized connection is held;
        /// TryReconnect replaces them with the settings from the login dialog.
        /// </summary>
        private ConnectionInfo connectionInfo;
        /// <summary>
        /// Serialized form of the shared connection, from which GetConnection clones per-thread COM
        /// connections. TryReconnect sets it to null before reopening, so if the reopen fails,
        /// GetConnection falls back to cloning connectionInfo.
        /// </summary>
        private object serializedConnectionStream;
        private string repositoryName;
        /// <summary>
        /// COM class instantiated for each new document; CreateDocument sets it to LFDocumentClass
        /// on first use when it is still null.
        /// </summary>
        private Type lfsoDocType;

        /// <summary>
        /// Constructs a new Document store.
        /// </summary>
        /// <param name="connection">A connection to a Obnevio gateway.</param>
        public DocumentStore(Lfso92Connection connection)
        {
            try
            {
                this.internalConnection = connection;
                this.connectionInfo = connection.ConnectionInfo;
                this.repositoryName = connection.DatabaseName;
                this.serializedConnectionStream = this.internalConnection.SerializedConnection;
            }
            catch (Exception ex)
            {
                // A login or connection error prompts the user to log in again. TryReconnect
                // rethrows any other error, and a cancelled login rethrows this one.
                if (!TryReconnect(ex))
                    throw;
            }
        }

        /// <summary>
        /// Constructs a new Document store.
        /// </summary>
        /// <param name="connection">A connection to a Obnevio gateway.</param>
        /// <param name="repository">The name of the repository this document store should operate on.</param>
        public DocumentStore(Lfso92Connection connection, string repository)
        {
            try
            {
                this.internalConnection = connection;
                this.connectionInfo = connection.ConnectionInfo;
                this.repositoryName = connection.DatabaseName;
                this.serializedConnectionStream = this.internalConnection.SerializedConnection;
            }
            catch (Exception ex)
            {
                // The caller's repository name is kept only when reading the connection fails; a
                // successful TryReconnect overwrites it with the repository from the new login.
                repositoryName = repository;
                if (!TryReconnect(ex))
                    throw;
            }
        }

        /// <summary>
        /// Dispose of any internally allocated objects.
        /// </summary>
        public void Dispose()
        {
            // Disposes every thread's connection before dropping the shared reference, so that
            // per-thread clones do not outlive the store.
            ClearCache();
            internalConnection = null;
        }

        /// <summary>
        /// Returns the cache that GetConnection stored for the calling thread. Calling it on a
        /// thread that has not yet called GetConnection, or after ClearCache, finds no entry and
        /// the dictionary indexer throws.
        /// </summary>
        private LFSOCache GetCache()
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            lock (lfsoCache)
            {
                return lfsoCache[threadId];
            }
        }

        /// <summary>
        /// Lazily builds one connection per managed thread and stores it with a new LFSOCache under
        /// the thread ID; later calls on the same thread return that same connection until
        /// ClearCache empties the map.
        /// </summary>
        private ILFConnection GetConnection()
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            lock (lfsoCache)
            {
                if (!lfsoCache.ContainsKey(threadId))
                {
                    // With no serialized connection, a new connection is opened from a copy of the
                    // settings. The copy gets a fresh instance ID so it is not treated as the same
                    // instance as the shared connection.
                    if (serializedConnectionStream == null)
                    {
                        ConnectionInfo newConnectionInfo = (ConnectionInfo) this.connectionInfo.Clone();
                        newConnectionInfo.SetInstanceId(Guid.NewGuid());
                        Lfso92Connection newConn = new Lfso92Connection(newConnectionInfo);
                        lfsoCache[threadId] = new LFSOCache(newConn);
                    }
                    else
                    {
                        // Otherwise a bare COM connection object is created and cloned from the
                        // serialized session, which reuses the shared connection's login without a
                        // new sign-in.
                        ILFConnection newConn = Activator.CreateInstance(typeof(LFConnectionClass)) as ILFConnection;
                        newConn.CloneFromSerializedConnection(serializedConnectionStream);
                        lfsoCache[threadId] = new LFSOCache(newConn);
                    }
                }
                return lfsoCache[threadId].GetConnection();
            }
        }

        /// <summary>
        /// Returns the folder for a backslash-separated path, creating any missing folders on the
        /// way. It tries the thread cache first and re-fetches a hit by ID through db, so the
        /// returned object belongs to the current database. strPath must be non-empty, because its
        /// first character is read.
        /// </summary>
        private ILFFolder CreateParentFolder(ILFDatabase db, ILFFolder root, string strPath)
        {
            try
            {
                ILFFolder cachedFolder = GetCache().LookupFolder(strPath);
                if (cachedFolder != null)
                {
                    cachedFolder = (ILFFolder)db.GetEntryByID(cachedFolder.ID);
                    return cachedFolder;
                }
            }
            catch (System.Runtime.InteropServices.COMException LFSOex)
            {
                // Only error code 9001 from the cache lookup is tolerated, and the code then walks
                // the path as if there were no cache hit. Any other error, including
                // non-repository COM errors, is rethrown.
                if (LFSOException.IsLFSOException(LFSOex))
                {
                    LFSOException lfsoEx = new LFSOException(LFSOex);
                    if (lfsoEx.ErrorCode != 9001)
                    {
                        throw LFSOex;
                    }
                }
                else
                {
                    throw LFSOex;
                }
            }

            if (root == null)
            {
                root = db.RootFolder;
            }

            // A leading backslash is stripped so the split does not start with an empty name,
            // although empty names are skipped anyway.
            if (strPath[0] == '\\')
            {
                strPath = strPath.Substring(1);
            }

            // Example: "\Inbox\\Batch" becomes "Inbox\\Batch" and splits into "Inbox", "",
            // "Batch". The empty segment is skipped, so Inbox is found or created under root, then
            // Batch under Inbox.
            string[] arrFolders = strPath.Split(new char[] { '\\' });
            ILFFolder folder = null;
            ILFFolder prevFolder = root;
            foreach (string name in arrFolders)
            {
                if (name.Length != 0)
                {
                    try
                    {
                        // Each segment is looked up under the previous folder. A null result means
                        // the folder is absent, so it is created with the third Create argument
                        // set to true and then unlocked.
                        folder = db.GetEntryByNameAndParent(name, prevFolder as LFFolder) as ILFFolder;
                        if (folder == null)
                        {
                            folder = new LFSO110Lib.LFFolderClass();
                            folder.Create(name, prevFolder as LFSO110Lib.LFFolder, true);
                            folder.UnlockObject();
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException LFSOex)
                    {
                        if (LFSOException.IsLFSOException(LFSOex))
                        {
                            LFSOException lfsoEx = new LFSOException(LFSOex);
                            // If the lookup itself fails with code 9001, the folder is created
                            // with the third Create argument set to false instead. Other errors
                            // stop the walk and propagate.
                            if (lfsoEx.ErrorCode == 9001)
                            {
                                folder = new LFSO110Lib.LFFolderClass();
                                folder.Create(name, prevFolder as LFSO110Lib.LFFolder, false);
                                folder.UnlockObject();
                            }
                            else
                            {
                                throw LFSOex;
                            }
                        }
                        else
                        {
                            throw LFSOex;
                        }
                    }
                    prevFolder = folder;
                }
            }
            // Returns the last folder reached, or root when the path has no non-empty segments,
            // such as "\".
            return prevFolder;
        }

        /// <summary>
        /// Clears all the in-memory cache objects.
        /// </summary>
        public void ClearCache()
        {
            // Disposes each per-thread connection that implements IDisposable, then empties the
            // map, so the next GetConnection on any thread builds a new connection and a new,
            // empty cache.
            lock (lfsoCache)
            {
                foreach (LFSOCache cache in lfsoCache.Values)
                {
                    var disposableConn = cache.GetConnection() as IDisposable;
                    if (disposableConn != null)
                    {
                        disposableConn.Dispose();
                    }
                }
                lfsoCache.Clear();
            }
        }

        /// <summary>
        /// Creates a new folder at the given location.
        /// </summary>
        /// <param name="folder">The properties of the folder to create.</param>
        /// <param name="options">The options that should be used when creating the folder.</param>
        /// <returns></returns>
        public DocumentStoreResult<FolderProperties> CreateFolder(FolderProperties folder, CreateFolderOptions options)
        {
            // Failures never escape this method; they are returned in result.Errors with Success
            // set to false.
            DocumentStoreResult<FolderProperties> result = new DocumentStoreResult<FolderProperties>();
            try
            {
                // The parent path is created or reused; the last folder is reused when it exists,
                // otherwise created, renamed when its name is taken and the options allow it.
                Lfso92Connection connection = new Lfso92Connection(this.connectionInfo, GetConnection());
                // Example: "\A\B\" trims to "\A\B", sep is 2, the parent path is "\A" and the leaf
                // is "B". For "\B" or "B", sep is 0 or -1, so the parent is the root folder.
                string path = folder.Name.TrimEnd('\\');
                int sep = path.LastIndexOf('\\');
                ILFFolder parent = (sep <= 0) ? (ILFFolder)connection.Repository.RootFolder : EntryHelper.CreatePath(connection, path.Substring(0, sep));
                ILFFolder created = EntryHelper.CreateFolder(parent, path.Substring(sep + 1), options.AutoRename);

                result.Item = new FolderProperties();
                result.Item.Id = created.ID;
                // The returned name is the folder's real full path, which may differ from the
                // request when the leaf was renamed.
                result.Item.Name = created.FullPath;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Errors.Add(ex);
            }
            return result;
        }

        /// <summary>
        /// Creates a new document at the given location.
        /// </summary>
        /// <param name="document">The properties of the document to create.</param>
        /// <param name="parentFolder">The name of the folder to create this document in. If null, use the name specified in "document" parameter.</param>
        /// <param name="options">The options that should be used when creating the document.</param>
        /// <param name="silent">Not used.</param>
        /// <param name="storeEvents">Implementation of IDocumentStoreEvents.</param>
        /// <returns></returns>
        public DocumentStoreResult<DocumentProperties> CreateDocument(DocumentProperties document, FolderProperties parentFolder, CreateDocumentOptions options, bool silent, IDocumentStoreEvents storeEvents)
        {
            // The first phase throws its failures to the caller, because it runs before the try
            // that fills the result. All later phases record their failures in the result instead.
            // Each phase allows at most one reconnect; a second failure in the same phase is
            // rethrown.
            DocumentStoreResult<DocumentProperties> result = new DocumentStoreResult<DocumentProperties>();
            ILFConnection connection = GetConnection();

            ILFDatabase db = null;
            ILFVolume vol = null;
            ILFFolder parent = null;
            ILFDocument ldoc = null;

            if (lfsoDocType == null)
            {
                lfsoDocType = typeof(LFDocumentClass);
            }

            LFSOCache cache = GetCache();
            bool retry = false;

            // The flag stays true on the create path, where document.Id is zero or less. It turns
            // false only after an existing entry has been fetched and checked out. The field rules
            // below and the versioning comment depend on this value.
            bool fExisting = true;

            do
            {
                try
                {
                    db = connection.Database;
                    // A zero or negative Id means a new document, so only the volume and parent
                    // folder are resolved here. A positive Id loads that entry and locks it for
                    // checkout instead.
                    if (document.Id <= 0)
                    {
                        // No volume is looked up, and vol stays null, when the volume is missing
                        // or unnamed, when its Id is -2, or when its name equals the
                        // default-volume resource string.
                        if (document.Volume != null && document.Volume.Name != null && document.Volume.Id != -2 && document.Volume.Name != Properties.Resources.DefaultFolderVolume)
                        {
                            vol = cache.LookupVolume(document.Volume.Name);
                        }

                        // Parent precedence: the parentFolder argument, then the document's own
                        // parent folder unless it is "\", then the repository root.
                        if (parentFolder != null)
                        {
                            parent = CreateParentFolder(db, null, parentFolder.Name);
                        }
                        else if (document.ParentFolder != null && document.ParentFolder.Name != "\\")
                        {
                            parent = CreateParentFolder(db, null, document.ParentFolder.Name);
                        }
                        else    // Default to the root folder if nothing else is specified.
                        {
                            parent = db.RootFolder;
                        }
                    }
                    else
                    {
                        ldoc = db.GetEntryByID(document.Id) as ILFDocument;
                        ldoc.LockObject(Lock_Type.Lock_CheckOut);
                        fExisting = false;
                    }

                    break;
                }
                catch (Exception ex)
                {
                    // TryReconnect rethrows any error that is not a login or connection error, so
                    // only those errors reach the retry branch.
                    if (!retry)
                    {
                        if (TryReconnect(ex))
                        {
                            retry = true;
                            // The reconnect cleared every thread's cache, so a fresh connection and
                            // cache are fetched for the retry.
                            connection = GetConnection();
                            cache = GetCache();
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            while (retry);


            // Each phase resets the flag, so every phase gets its own single reconnect attempt.
            retry = false;

            try
            // Because this is outside the do-while loop we have to catch exceptions here too.
            {
                // Stays -1 on the existing-document path. Later retry blocks re-fetch ldoc by ID
                // only when docId is above -1, which means only for documents created in this
                // call.
                int docId = -1;
                do
                {
                    try
                    {
                        if (ldoc == null)
                        {
                            ldoc = Activator.CreateInstance(lfsoDocType) as ILFDocument;
                            // The requested and actual parent paths are recorded in the thread
                            // cache before Create, so later documents bound for the same folder
                            // skip the path walk.
                            CacheParentFolder(parentFolder, parent, cache);
                            // AutoRename lets the repository pick a free name when document.Name
                            // is already taken in the parent.
                            ldoc.Create(document.Name, parent as LFFolder, vol as LFVolume, options.AutoRename);
                            docId = ldoc.ID;
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (!retry)
                        {
                            if (TryReconnect(ex))
                            {
                                retry = true;
                                connection = GetConnection();
                                cache = GetCache();
                                db = connection.Database;
                                // The instance made on the failed attempt was never created, so
                                // the retry makes a new one.
                                ldoc = null;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                while (retry);

                retry = false;

                do
                {
                    try
                    {
                        // FIELD SET
                        // Get field data.
                        FieldValueStore fieldValueStore = document.FieldValues;
                        // Field data is touched only when there are values to write or a real
                        // template is named; a document with neither keeps its current fields.
                        if (fieldValueStore.FieldCount > 0 || (!fieldValueStore.TemplateProperties.IsEmptyTemplate))
                        {
                            ILFFieldData fieldData = ldoc.FieldData;

                            if (!fieldValueStore.TemplateProperties.IsEmptyTemplate) // Let the user specify an "empty" template, i.e no template.
                            // Determine what template to apply.
                            {
                                string template = fieldValueStore.TemplateProperties.Name;
                                // The template is switched only when none is set or its name
                                // differs case-insensitively, so an existing document keeps its
                                // template when the names match.
                                if (fieldData.Template == null || String.Compare((fieldData.Template as ILFTemplate).Name, template, true) != 0)
                                {
                                    ILFTemplate namedt = cache.LookupTemplate(template);
                                    fieldData.Template = namedt as LFTemplate;
                                }
                            }

                            foreach (string fieldName in document.FieldValues.FieldNames)
                            {
                                ILFEffectiveRights fieldRights = cache.LookupField(fieldName).EffectiveRights;

                                // On the create path a field is skipped without read rights; on
                                // the existing-document path it is skipped without write rights.
                                // Rights come from the cached template field for this thread.
                                if (fExisting && !fieldRights.get_HasRight(Access_Right.FAR_READ))
                                {
                                    continue;
                                }

                                if (!fExisting && !fieldRights.get_HasRight(Access_Right.FAR_WRITE))
                                {
                                    continue;
                                }

                                object[] vals = document.FieldValues[fieldName];

                                // On the existing-document path, a field is written when it
                                // currently holds a value or the new value is non-empty, so an
                                // empty value can clear an existing one. On the create path only
                                // non-empty values are written.
                                if (!fExisting)
                                {
                                    if (!string.IsNullOrEmpty(fieldData.get_FieldAsString(fieldName)) || !IsEmpty(vals))
                                    {
                                        SetField(fieldData, fieldName, vals);
                                    }
                                }
                                else if (!IsEmpty(vals))
                                {
                                    SetField(fieldData, fieldName, vals);
                                }
                            }
                            try
                            {
                                // All field changes are committed in one Update call; a rejection
                                // is reported per field below.
                                fieldData.Update();
                            }
                            catch (System.Runtime.InteropServices.COMException ex)
                            {
                                result.Success = false;

                                // Each rejected field is added to InvalidFields, with an error
                                // built from its first supplied value (or an empty string) and the
                                // document name. The exception is then rethrown, so the document
                                // is treated as failed.
                                foreach (ILFErrorObject err in fieldData.BadFieldValues)
                                {
                                    result.InvalidFields.Add(err.ObjectName);

                                    object[] vals = document.FieldValues[err.ObjectName];
                                    string val = (vals != null) ? vals[0].ToString() : string.Empty;

                                    System.Runtime.InteropServices.COMException error = new System.Runtime.InteropServices.COMException(
                                                string.Format(BatchProcessor.Properties.Resources.InvalidFieldValue, val, err.ObjectName, document.Name),
                                                err.ErrorCode
                                                );
                                    result.Errors.Add(error);
                                }

                                // A rejected value is not a connection error, so TryReconnect
                                // rethrows it and the outer catch marks the result failed and
                                // removes a newly created document.
                                throw ex;
                            }
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (!retry)
                        {
                            if (TryReconnect(ex))
                            {
                                retry = true;
                                connection = GetConnection();
                                cache = GetCache();
                                db = connection.Database;
                                if (docId > -1)
                                {
                                    ldoc = db.GetEntryByID(docId) as ILFDocument;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                while (retry);

                retry = false;

                do
                {
                    try
                    {
                        // TAG SET
                        List<ILFTag> existingTags = new List<ILFTag>();
                        // Tag indexes are 1-based. Tags on the document but not in
                        // document.TagValues are collected first and removed afterwards, so
                        // removal does not shift the indexes being scanned.
                        ILFTagData tagData = ldoc.TagData;

                        for (int i = 1; i <= tagData.Count; i++)
                        {
                            bool exists = false;
                            ILFTag lt = tagData.get_Item(i);
                            foreach (string tagPath in document.TagValues.TagNames)
                            {
                                if (cache.LookupTag(tagPath).ID == lt.ID)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists)
                            {
                                existingTags.Add(lt);
                            }
                        }

                        foreach (ILFTag removeMe in existingTags)
                        {
                            tagData.RemoveTag(removeMe as LFTag);
                        }

                        // Each requested tag already on the document gets its notes replaced; any
                        // other is added with its notes. Example: the document has A and B and the
                        // request is B and C, so A is removed, B's notes are updated and C is
                        // added.
                        foreach (string tagPath in document.TagValues.TagNames)
                        {
                            ILFTag tag = cache.LookupTag(tagPath);
                            bool exists = false;
                            for (int i = 1; i <= tagData.Count; i++)
                            {
                                ILFTag lt = tagData.get_Item(i);
                                if (tag.ID == lt.ID)
                                {
                                    exists = true;
                                    tagData.set_Notes(lt as LFTag, document.TagValues[tagPath]);
                                    break;
                                }
                            }
                            if (!exists)
                            {
                                tagData.AddTag(tag as LFTag, document.TagValues[tagPath]);
                            }
                        }
                        // The tag changes are committed together in one Update.
                        tagData.Update();
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (!retry)
                        {
                            if (TryReconnect(ex))
                            {
                                retry = true;
                                connection = GetConnection();
                                cache = GetCache();
                                db = connection.Database;
                                if (docId > -1)
                                {
                                    ldoc = db.GetEntryByID(docId) as ILFDocument;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                while (retry);
                

                // PAGE STORE CREATE
                if (document.PageStore.Count > 0)
                {
                    ILFDocumentPages lfpages = ldoc.Pages;
                    PageStore pages = document.PageStore;

                    // New documents start at page 0 and get pages 1 to n. For an existing
                    // document, PageNumber -1 appends after the current pages; any other value
                    // inserts from that position. Example: 3 existing pages and 2 new ones with
                    // PageNumber -1 give pages 4 and 5.
                    int pageStart = 0;
                    if (document.Id > 0)
                    {
                        if (document.PageNumber == -1)
                        {
                            pageStart = lfpages.Count;
                        }
                        else
                        {
                            pageStart = document.PageNumber;
                        }
                    }

                    for (int i = pageStart; i < pageStart + pages.Count; i++)
                    {
                        retry = false;
                        // The first attempt creates page i + 1. A retry after a reconnect opens
                        // that page by number instead, because it may already have been created
                        // before the failure.
                        bool fCreateNew = false;
                        LfPage lfpage = pages[i - pageStart];
                        do
                        {
                            try
                            {
                                ILFPage ldocPage = null;
                                if (!fCreateNew)
                                {
                                    ldocPage = lfpages.CreateNewPage(i + 1);
                                    fCreateNew = true;
                                }
                                else
                                {
                                    ldocPage = lfpages[i + 1];
                                }

                                // The image, text, word locations and annotations are each
                                // optional and are imported only when their path is set.
                                if (!string.IsNullOrEmpty(lfpage.ImagePath))
                                {
                                    ((ILFImageWriteStream)((ILFImage)ldocPage.Image).WriteStream).Import(lfpage.ImagePath);
                                }

                                if (!string.IsNullOrEmpty(lfpage.TextPath))
                                {
                                    FileInfo ti = new FileInfo(lfpage.TextPath);
                                    ILFTextWriteStream textStream = ((ILFText)ldocPage.Text).WriteStream;
                                    // A text path whose file is missing is skipped without error.
                                    // Word locations are read only after text was imported, since
                                    // they are handled inside this branch.
                                    if (ti.Exists)
                                    {
                                        textStream.Import(lfpage.TextPath);
                                        // WORD LOCATIONS IMPORT
                                        if (!string.IsNullOrEmpty(lfpage.LocationsPath))
                                        {
                                            ILFWordLocations textLocations = ldocPage.WordLocations;

                                            using (FileStream LocationFileStream = new FileStream(lfpage.LocationsPath, FileMode.Open))
                                            {
                                                long numBytes = LocationFileStream.Length;
                                                byte[] block = new byte[8];
                                                // Each 8-byte record holds four little-endian 16-bit
                                                // values: left, top, right and bottom, as
                                                // LocationFileSerializer writes them.
                                                for (long readpos = 0; readpos < numBytes; readpos += 8)
                                                {
                                                    LocationFileStream.Read(block, 0, 8);
                                                    LFRectangle newLocation = new LFRectangle();
                                                    // Example: the bytes 0x10 and 0x01 give 16 + 1 * 256
                                                    // = 272 for Left. The loop assumes the file length
                                                    // is a multiple of 8.
                                                    newLocation.Left = block[0] + (block[1] * 256);
                                                    newLocation.Top = block[2] + (block[3] * 256);
                                                    newLocation.Right = block[4] + (block[5] * 256);
                                                    newLocation.Bottom = block[6] + (block[7] * 256);
                                                    textLocations.AppendLocation(newLocation);
                                                }

                                                // The appended rectangles are committed once, after
                                                // the whole file has been read.
                                                textLocations.Update();
                                            }
                                        }
                                    }
                                }

                                if (!string.IsNullOrEmpty(lfpage.AnnotationPath))
                                {
                                    AnnotationUtility util = new AnnotationUtility(lfpage.AnnotationPath);
                                    util.AddAnnotationsToPage(ldocPage);
                                }

                                break;
                            }
                            catch (Exception ex)
                            {
                                if (!retry)
                                {
                                    if (TryReconnect(ex))
                                    {
                                        retry = true;
                                        connection = GetConnection();
                                        db = connection.Database;
                                        if (docId > -1)
                                        {
                                            ldoc = db.GetEntryByID(docId) as ILFDocument;
                                            lfpages = ldoc.Pages;
                                        }
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                        while (retry);

                        // Fired once per stored page with the 1-based page number, after the
                        // page's retry loop has finished.
                        if (storeEvents != null)
                        {
                            storeEvents.FireOnPageStored(document.Name, i + 1);
                        }
                    }
                }

                // Only on the existing-document path: a version-controlled document gets the
                // versioning comment saved with its update.
                if (!fExisting)
                {
                    if (ldoc.VersionControlInfo != null && (ldoc.VersionControlInfo as ILFVersionControlInfo).IsVersionControlled)
                    {
                        ldoc.Comment = Obnevio.BatchProcessor.Properties.Resources.VersioningComment;
                        ldoc.Update();
                    }
                }

                //SIGN DOCUMENT
                try
                {
                    // Signing failures are added to result.Errors but do not clear Success, so the
                    // document stays stored and counts as created.
                    if (document.Signature != null)
                    {
                        SignatureProperties sigProps = document.Signature;
                        string thumbprint = sigProps.Thumbprint;
                        byte[] image = sigProps.Image;
                        string reason = sigProps.Reason;
                        // The signing reason is capped at 800 characters.
                        if (!string.IsNullOrEmpty(reason) && reason.Length > 800)
                        {
                            reason = reason.Substring(0, 800);
                        }

                        // The key pair comes from the current user's certificate store through the
                        // cache; each thumbprint is loaded once per thread cache.
                        LFSigningKeyPair keyPair = GetCache().GetKeyPair(thumbprint);

                        if (document.Id > 0)
                        {
                            LFDocumentSignatureCollection dsc = ldoc.GetSignatures() as LFDocumentSignatureCollection;
                            if (!string.IsNullOrEmpty(thumbprint))
                            {
                                // Before an existing document is re-signed, every signature with
                                // the same certificate thumbprint, compared case-insensitively, is
                                // deleted. The loop runs from the highest index down so deletions
                                // do not shift signatures not yet visited.
                                for (int i = dsc.Count; i >= 1; --i)
                                {
                                    LFDocumentSignature docSig = dsc[i] as LFDocumentSignature;
                                    if (String.Equals(docSig.SigningCertificateThumbprint, thumbprint, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        docSig.Delete(true);
                                    }
                                }
                            }
                        }

                        // RSA-SHA1 is used unless the key format is DSA, compared
                        // case-insensitively.
                        string type = "RSA-SHA1";
                        if (keyPair.KeyFormat.Equals("DSA", StringComparison.InvariantCultureIgnoreCase))
                        {
                            type = "DSA-SHA1";
                        }

                        ldoc.SignDocument(type, keyPair, null, image, sigProps.ImageMimeType, reason, null);
                    }
                }
                catch (Exception ex)
                {
                    result.Errors.Add(ex);
                }

                result.Item = new DocumentProperties();
                result.Item.Id = ldoc.ID;
                result.Item.Name = ldoc.Name;
                result.Success = true;
            }
            catch (Exception ex)
            {
                try
                {
                    // A document created by this call is deleted on failure so no partial entry
                    // remains; an existing document is never deleted. Errors from the delete are
                    // ignored so the original error is the one reported.
                    if (ldoc != null && document.Id <= 0)
                    {
                        ldoc.Delete();
                    }
                }
                catch
                {
                }
                result.Success = false;
                result.Errors.Add(ex);
            }

            ldoc.Dispose();
            return result;
        }

        /// <summary>
        /// Best effort: errors are swallowed, since a failed cache entry only means the next lookup
        /// walks the path again. The folder's real full path is always mapped. The requested name
        /// is also mapped when it differs case-insensitively and contains no tokens.
        /// </summary>
        private static void CacheParentFolder(FolderProperties parentFolder, ILFFolder folder, LFSOCache cache)
        {
            try
            {
                if (parentFolder != null && String.Compare(parentFolder.Name, folder.FullPath, true) != 0)
                {
                    if (TokenParser.RetrieveTokens(parentFolder.Name).Count == 0)
                    {
                        cache.AddFolderMapping(parentFolder.Name, folder);
                    }
                }
                cache.AddFolderMapping(folder.FullPath, folder);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Date, time and timestamp values are parsed from strings with the current culture; values
        /// that do not parse are passed on unchanged. The multi-value group helper is tried first,
        /// and set_Field is used only when the helper returns false.
        /// </summary>
        private void SetField(ILFFieldData fieldData, string fieldName, object[] vals)
        {
            Field_Type fieldType = fieldData.get_FieldType(fieldName);

            object[] value = null;
            if (fieldType == Field_Type.FT_DATE || fieldType == Field_Type.FT_TIME || fieldType == Field_Type.FT_TIMESTAMP)
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                object[] result = new object[vals.Length];
                int j = 0;

                foreach (object obj in vals)
                {
                    DateTime dt;
                    if (DateTimeUtility.TryParse(obj as string, culture, DateTimeStyles.None, out dt))
                    {
                        result[j] = dt;
                    }
                    else
                    {
                        result[j] = obj;
                    }

                    j++;
                }
                value = result;
            }
            else
            {
                value = vals;
            }

            if (!MVFieldGroupHelper.SetExpandedFieldValues(fieldName, value, fieldData))
            {
                fieldData.set_Field(fieldName, value);
            }
        }

        /// <summary>
        /// Sorts failures into those that a new login may cure (BadLogin, BadConnection) and all
        /// others.
        /// </summary>
        enum ConnectionErrorType
        {
            BadConnection,
            BadLogin,
            Other
        }

        /// <summary>
        /// Returns true after a new login has reopened the shared connection, and false when the
        /// user cancels or the dialog yields no settings. Errors of type Other are rethrown, so
        /// callers retry only on true. Bad credentials show an error and reopen the dialog until
        /// success or cancel.
        /// </summary>
        private bool TryReconnect(Exception exc)
        {
            if (GetErrorType(exc) != ConnectionErrorType.Other)
            {
                ConnectionInfo newConnInfo;
                while (true)
                {
                    newConnInfo = null;
                    if (!LoginHelper.ShowLoginDialog(internalConnection.ConnectionInfo, out newConnInfo))
                        return false;

                    try
                    {
                        if (newConnInfo != null)
                        {
                            newConnInfo.SetInstanceId(Guid.NewGuid());
                            newConnInfo.AppName = "Obnevio Scanning 10.3";
                            // The order matters: the serialized stream is nulled and every
                            // thread's cache is cleared before the shared connection is reopened.
                            // If the reopen fails, GetConnection then clones from the new settings
                            // rather than the old session.
                            this.connectionInfo = newConnInfo;
                            this.serializedConnectionStream = null;
                            ClearCache();
                            internalConnection.Dispose();
                            internalConnection.Open(newConnInfo);
                            // The fresh serialized session replaces the old one, so connections
                            // built afterwards by GetConnection share the new login.
                            this.serializedConnectionStream = this.internalConnection.SerializedConnection;
                            this.repositoryName = newConnInfo.Repository;
                            return true;
                        }
                        else
                            return false;

                    }
                    catch (Exception ex2)
                    {
                        // Only a bad login loops back to the dialog; any other reopen failure is
                        // thrown to the caller of TryReconnect.
                        if (GetErrorType(ex2) == ConnectionErrorType.BadLogin)
                        {
                            Obnevio.UI.RtlMessageBox.ShowError(null, ex2.Message, "Obnevio Scanning 10.3");
                            continue;
                        }
                        else
                            throw ex2;
                    }
                }
            }
            else
            {
                throw exc;
            }
        }

        /// <summary>
        /// Accepts an LFSOException directly, or a COMException that LFSOException recognizes, and
        /// classifies it by error code. Codes 9010 and 9013 mean BadLogin, 790 means BadConnection,
        /// and every other exception is Other.
        /// </summary>
        private ConnectionErrorType GetErrorType(Exception exc)
        {
            LFSOException lfsoException = null;
            if (exc is LFSOException)
            {
                lfsoException = exc as LFSOException;
            }
            else if (exc is System.Runtime.InteropServices.COMException)
            {
                System.Runtime.InteropServices.COMException comException = exc as System.Runtime.InteropServices.COMException;
                if (comException != null && LFSOException.IsLFSOException(comException))
                {
                    lfsoException = new LFSOException(comException);
                }
            }

            if (lfsoException == null)
            {
                return ConnectionErrorType.Other;
            }

            if (lfsoException.ErrorCode == 9010 || lfsoException.ErrorCode == 9013)
            {
                return ConnectionErrorType.BadLogin;
            }

            if (lfsoException.ErrorCode == 790)
            {
                return ConnectionErrorType.BadConnection;
            }

            return ConnectionErrorType.Other;
        }

        /// <summary>
        /// Suggests a valid name to use when creating a document within a folder.
        /// </summary>
        /// <param name="folder">The target folder to place the new document.</param>
        /// <param name="documentName">Desire name of the new document.</param>
        /// <returns></returns>
        public string SuggestName(FolderProperties folder, string documentName)
        {
            // A folder that does not exist yet holds nothing, so any name is free there. Taken
            // names get the repository's own rename form: "Name (2)", "Name (3)", ...
            Lfso92Connection connection = new Lfso92Connection(this.connectionInfo, GetConnection());
            // A folder that is missing is not created; parent is then null and the loop does not
            // run.
            ILFFolder parent = EntryHelper.GetEntryByPath(connection, (folder == null) ? "\\" : folder.Name, false) as ILFFolder;
            string name = documentName;
            ILFEntry entry;
            // Example: with "Report" and "Report (2)" already in the folder, the loop tests
            // "Report", then "Report (2)", and returns "Report (3)". The path is built from the
            // parent's full path without its trailing backslash, so the root gives "\Report".
            for (int i = 2; parent != null && EntryHelper.TryGetEntryByPath(connection.Repository, parent.FullPath.TrimEnd('\\') + "\\" + name, out entry); i++)
            {
                name = documentName + " (" + i + ")";
            }
            return name;
        }

        /// <summary>
        /// Treats null, an empty string, an empty array, and a one-element array holding null or an
        /// empty string as empty. {"", ""} counts as non-empty because it has two elements.
        /// </summary>
        private static bool IsEmpty(object value)
        {
            if (value == null || value is string && (string)value == string.Empty)
            {
                return true;
            }
            if (value is Array)
            {
                Array ar = value as Array;
                if (ar.Length == 0 || (ar.Length == 1 && ar.GetValue(0) == null) || (ar.Length == 1 && ar.GetValue(0) is string && (string)ar.GetValue(0) == string.Empty))
                {
                    return true;
                }
            }
            return false;
        }

    }

}
