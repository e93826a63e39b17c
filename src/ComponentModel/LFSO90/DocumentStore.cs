/*
 * Stores a document and its metadata in an LFSO repository through one connection. CreateDocument
 * resolves the volume and parent folder, then either creates a new entry or reuses an existing
 * one. It then writes versioning, links, field values, tags, geography data, pages and the
 * electronic file, in that order. Each stage runs in a loop that, on a COMException, may call
 * TryReconnect once for a new login and then repeats the stage. Folder, volume, template and tag
 * lookups go through an LFSOCache that is rebuilt after every reconnect. The stage reached is kept
 * as a flag set and copied into the exception's Data on failure, and a document created during a
 * failed call is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.Properties;
using Obnevio.BatchProcessor.UI;
using Obnevio.Capture.Routing;
using BPINTERFACES81Lib;
using LFSO110Lib;
using Obnevio.ComponentModel;
using Obnevio.Globalization;
using Obnevio.LoginWinFormsUserControl;
using System.Threading;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO90
{
    /// <summary>
    /// Holds the connection, the cache and the silent flag that CreateDocument and its private
    /// helpers share. TryReconnect replaces the connection's session and the cache in place, so
    /// later stages of the same call see the new ones.
    /// </summary>
    internal class DocumentStore : IDocumentStore, IDisposable
    {
        /// <summary>
        /// TryReconnect closes, disposes and reopens this same object rather than replacing it.
        /// Dispose sets it to null, so no member that reads the connection can be used after
        /// Dispose.
        /// </summary>
        private Lfso90Connection internalConnection;
        /// <summary>
        /// Filled only when the constructor is asked to serialize the connection; otherwise it
        /// stays null.
        /// </summary>
        private object serializedConnectionStream;
        /// <summary>
        /// Captured once at construction and used to prefill the login dialog in TryReconnect. It
        /// is not updated when the user picks a different repository in that dialog.
        /// </summary>
        private string repositoryName;
        /// <summary>
        /// Bound to the connection it was built with. TryReconnect builds a new one, so folders,
        /// volumes, templates and tags cached under the old session are not reused after a new
        /// login.
        /// </summary>
        private LFSOCache lfsoCache;
        /// <summary>
        /// Copied from the silent argument of each CreateDocument call and read by TryReconnect.
        /// When true, no login dialog is shown and every COM failure that reaches a retry check is
        /// rethrown.
        /// </summary>
        private bool beSilent;
        /// <summary>
        /// Replaced in folder paths by the current connection's user name before the cache lookup,
        /// e.g. "\Scans\%(Username)" for user "scanner1" becomes "\Scans\scanner1".
        /// </summary>
        private const string UserNameToken = "%(Username)";
        /// <summary>
        /// Static, so a single page range object is shared by every DocumentStore in the process.
        /// Its Range is overwritten by each CreateDocument call that passes a page range.
        /// </summary>
        private static IBPPageRange pageRangeObject;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection">Connection to the LFSO database</param>
        /// <param name="serializeConnection">Indicates if the LFSO connection object should be serialized (for use by export component)</param>
        public DocumentStore(Lfso90Connection connection, bool serializeConnection)
        {
            // The caller's connection is kept, not copied; Dispose on this store disposes it.
            internalConnection = connection;
            // Stored separately so TryReconnect can still prefill the dialog after the connection
            // has been closed and disposed.
            repositoryName = connection.DatabaseName;
            if (serializeConnection)
            {
                // Read from the connection at construction time only; a later reconnect does not
                // refresh it.
                serializedConnectionStream = internalConnection.SerializedConnection;
            }
            // The cache must be created after internalConnection is set because it is built over
            // that connection.
            lfsoCache = new LFSOCache(internalConnection);
        }

        /// <summary>
        /// Closes the internal Lfso90Connection
        /// </summary>
        public void Dispose()
        {
            // Disposes the shared connection object; the caller's reference to it is disposed as
            // well.
            internalConnection.Dispose();
            internalConnection = null;
        }

        /// <summary>
        /// Creates a folder folder
        /// </summary>
        /// <param name="db">LFSO database object</param>
        /// <param name="root">Root of folder tree (required only if folder path includes \\)</param>
        /// <param name="strPath">Path name of the folder from the root folder</param>
        /// <param name="cache">Use the cache</param>
        /// <returns>Last folder in the path</returns>
        private ILFFolder CreateParentFolder(ILFDatabase db, ILFFolder root, string strPath, LFSOCache cache, bool validateExists)
        {
            // Resolves a backslash path to a folder, creating any missing folders along the way.
            // The cache is tried first; on a miss the walk starts at root and looks up each
            // segment by name under the previous folder, creating it when absent. The cache is
            // read here but not filled; CacheParentFolder adds mappings after the document is
            // created.
            ILFFolder foundFolder = null;
            ILFFolder ret;
            try
            {
                // create parent folder
                strPath = strPath.Replace(UserNameToken, db.CurrentConnection.UserName);
                // The lookup key is the path after token replacement, so "%(Username)" paths are
                // cached per user name.
                ILFFolder cachedFolder = cache.LookupFolder(strPath);
                if (cachedFolder != null)
                {
                    return cachedFolder;
                }
            }
            catch (COMException exc)
            {
                // Only LFSO error 9001 is tolerated here and falls through to the folder walk. Any
                // other LFSO error, and any COM error that is not an LFSO error, is rethrown.
                if (LFSOException.IsLFSOException(exc))
                {
                    LFSOException lfsoExc = new LFSOException(exc);
                    if (lfsoExc.ErrorCode != 9001)
                    {
                        throw exc;
                    }
                    else if (!TokenParser.HasTokens(strPath) && validateExists)
                    {
                        throw StorageException.CreateError(StorageException.ErrorType.ValidateFolderFailed, strPath);
                    }
                }
                else
                {
                    throw exc;
                }
            }

            if (root == null)
            {
                // A null root makes the walk start at the database root folder; both callers in
                // this file pass null.
                root = db.RootFolder;
            }

            // Drops the first character, the leading backslash of the root, e.g. "\Scans\2"
            // becomes "Scans\2" and splits into "Scans" and "2".
            strPath = strPath.Substring(1);  // since Root folder is "\\"
            string[] folders = strPath.Split('\\');

            foundFolder = null;
            ret = root;

            foreach (string folderName in folders)
            {
                // Segments are trimmed, so " Scans " and "Scans" resolve to the same folder;
                // segments that are empty after trimming are skipped.
                string curFolderName = folderName.Trim();

                if (curFolderName.Length == 0) // this can happen if the path is "\\xxx" instead of "xxx"
                {
                    continue;
                }

                try
                {
                    // Looks the segment up only under the folder reached so far, so equal names in
                    // other branches do not match.
                    foundFolder = db.GetEntryByNameAndParent(curFolderName, ret as LFFolder) as ILFFolder;
                    if (foundFolder == null)
                    {
                        foundFolder = new LFFolder();
                        // A missing folder is created under the current folder and unlocked at
                        // once so other callers can use it.
                        foundFolder.Create(curFolderName, (LFFolder)ret, true);
                        foundFolder.UnlockObject();
                    }
                }
                catch (COMException exc)
                {
                    if (LFSOException.IsLFSOException(exc))
                    {
                        LFSOException lfsoExc = new LFSOException(exc);
                        // Error 9001 from the lookup is treated like a missing folder, but Create
                        // is called with false as its last argument instead of true.
                        if (lfsoExc.ErrorCode == 9001)
                        {
                            foundFolder = new LFFolder();
                            foundFolder.Create(curFolderName, (LFFolder)ret, false);
                            foundFolder.UnlockObject();
                        }
                        else
                        {
                            // Any other LFSO error from the lookup or creation leaves the walk and
                            // reaches the caller.
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

                // Descends one level; if every segment was empty, the root itself is returned.
                ret = foundFolder;
            }

            return ret;
        }

        /// <summary>
        /// Part of IDocumentStore; this store keeps its cache until a reconnect rebuilds it, so
        /// there is nothing to clear here.
        /// </summary>
        public void ClearCache()
        {
            // not relevant for this driver
            return;
        }

        /// <summary>
        /// Create a folder on the document store
        /// </summary>
        /// <param name="folder">The path of the folder to create</param>
        /// <returns>Result of the operation - including information about the destination folder</returns>
        public DocumentStoreResult<FolderProperties> CreateFolder(
            FolderProperties folder, CreateFolderOptions options)
        {
            // unused, no code changes required to compile
            return null;
        }

        /// <summary>
        /// Created from its ProgID on first use. If the ProgID is not registered, GetTypeFromProgID
        /// returns null and CreateInstance throws, which happens inside CreateDocument's page
        /// stage.
        /// </summary>
        private static IBPPageRange PageRangeObject
        {
            get
            {
                if (pageRangeObject == null)
                {
                    pageRangeObject = (IBPPageRange)Activator.CreateInstance(Type.GetTypeFromProgID("BPObjects81.BPPageRange"));
                }
                return pageRangeObject;
            }
        }

        /// <summary>
        /// Creates a new document on the DocumentStore
        /// </summary>
        /// <param name="document">The document metadata. The filename + extension can be the filepath of the Electronic file.</param>
        /// <param name="parentFolder">The path of the parent folder to create the document in. This parameter can be null, in which case the parent folder from the document properties is used</param>
        /// <param name="options">Options for creating the document</param>
        /// <returns>Result of the operation - including information about the created document.</returns>
        public DocumentStoreResult<DocumentProperties> CreateDocument(
            DocumentProperties document,
            FolderProperties parentFolder,
            CreateDocumentOptions options,
            UpdatePageOptions pageOptions,
            MetadataUpdateOptions metaOptions,
            bool silent,
            OnPageStoredEventHandler OnPageStored)
        {
            // CreateDocument returns this result on success and on failure from Stage2 onward.
            // Exceptions in the first stage (volume, parent folder, old document lookup) are
            // thrown to the caller instead. Later failures set Success to false and add the
            // exception to Errors.
            DocumentStoreResult<DocumentProperties> result = new DocumentStoreResult<DocumentProperties>();

            ILFDatabase db = null;
            ILFVolume vol = null;
            ILFFolder parent = null;
            ILFDocument newDocument = null;
            ILFDocument oldDocument = null;

            // Stored on the instance because TryReconnect reads it without taking it as a
            // parameter.
            beSilent = silent;
            // Each stage loop permits a single reconnect. retry is reset to false before each
            // stage, and a second COM failure in the same stage is rethrown.
            bool retry = false;
            // True once a new entry exists. Later stages write to newDocument when it is set and
            // to oldDocument when it is not, and only a document created here is deleted on
            // failure.
            bool createdDoc = false;
            // Only reported in the exception data, to tell whether the old document's lock came
            // from this call.
            bool wasLockedThisRun = false;
            // Chooses between the two versioning paths below and is passed on to VersionDocument.
            bool isFifteen = false;

            // Main stages are assigned and sub-steps are OR'ed in and cleared around each call. On
            // error, the flag string names the stage and any sub-step still in progress, e.g.
            // Stage2 with CreateNewDoc.
            CreationStage currentStage = CreationStage.NotStarted;

            // Copied locally because the page loop switches it to Append after it creates a page.
            UpdatePageOptions.MergeAction pageMergeAction = pageOptions.PagesMergeAction;

            // Runs at most twice: once normally and once more after a successful reconnect.
            do
            {
                try
                {
                    // Fetched on every pass so the repeated pass uses the database of the reopened
                    // connection.
                    db = internalConnection.Database as ILFDatabase;
                    result.Server = internalConnection.CachedServerName;
                    result.UserSID = internalConnection.CachedUserSID;
                    result.UserName = internalConnection.CachedUserName;

                    // Takes the first "digits.digit.digit" match, removes the dots and compares
                    // the result as an integer. For example "10.0.2" becomes 1002 and sets
                    // isFifteen, while "8.2.1" becomes 821 and leaves it false. No match leaves it
                    // false.
                    string strVersion = RegExUtility.Extract(db.Server.Version, @"\d+\.\d\.\d", false);
                    if (!string.IsNullOrEmpty(strVersion))
                    {
                        strVersion = strVersion.Replace(".", "");
                        if (!string.IsNullOrEmpty(strVersion))
                        {
                            int intVersion = 0;
                            if (int.TryParse(strVersion, out intVersion))
                            {
                                if (intVersion >= 830)
                                {
                                    isFifteen = true;
                                }
                            }
                        }
                    }

                    currentStage = CreationStage.Stage1;
                    if (document.Volume != null && document.Volume.Name != null)
                    {
                        // A volume is looked up only when it has a name, its Id is not -2 and the
                        // name is not the default folder volume resource; otherwise vol stays null
                        // and Create receives null.
                        if (document.Volume.Id != -2 && document.Volume.Name != Resources.DefaultFolderVolume)
                        {
                            currentStage |= CreationStage.LookupVolume;
                            vol = lfsoCache.LookupVolume(document.Volume.Name);
                            currentStage &= ~CreationStage.LookupVolume;
                        }
                    }
                    currentStage |= CreationStage.ParentFolder;
                    // An explicit parentFolder takes precedence over the document's own folder. A
                    // document folder of "\" or null means the root folder without a walk.
                    if (parentFolder != null)
                    {
                        parent = CreateParentFolder(db, null, parentFolder.Name, lfsoCache, options.VerifyFolderExists);
                    }
                    else if (document.ParentFolder != null && document.ParentFolder.Name != "\\")
                    {
                        parent = CreateParentFolder(db, null, document.ParentFolder.Name, lfsoCache, options.VerifyFolderExists);
                    }
                    else
                    {
                        parent = db.RootFolder;
                    }
                    currentStage &= ~CreationStage.ParentFolder;

                    // The old document is fetched by Id only when the Id is positive, existing
                    // documents are not being replaced, and versioning or linking is requested.
                    // With ReplaceExisting, the old document is found later through the name
                    // collision in Stage2.
                    if (document.Id > 0 && !options.ReplaceExisting)
                    {
                        if (options.VersionMergedDocuments || options.Link != 0)
                        {
                            currentStage |= CreationStage.FindOldDoc;
                            oldDocument = db.GetEntryByID(document.Id) as ILFDocument;
                            currentStage &= ~CreationStage.FindOldDoc;
                        }
                    }
                }
                catch (COMException exc)
                {
                    // First COM failure: ask for a new login. On success the whole block runs
                    // again, including the volume and folder lookups against the new cache.
                    if (!retry)
                    {
                        currentStage |= CreationStage.TryReconnect;
                        bool ok = TryReconnect(exc);
                        currentStage &= ~CreationStage.TryReconnect;
                        if (!ok)
                        {
                            throw;
                        }
                        retry = true;
                        currentStage |= CreationStage.Retry;
                        db = internalConnection.Database as ILFDatabase;
                    }
                    else
                    {
                        throw;
                    }
                    // Jumps to the loop test, which is now true, so the block repeats.
                    continue;
                }
                break;
            } while (retry);

            // Reset so the next stage gets its own reconnect attempt.
            retry = false;

            // From here on, every exception is caught below, recorded in the result and followed
            // by deletion of a newly created document.
            try
            {
                // Stays -1 until an entry is created or locked. After a reconnect in the page and
                // file stages, a value above -1 is used to reload the document by ID.
                int newID = -1;
                // Set when the wanted name belongs to an entry that is not a document. It is then
                // passed to Create on the next pass when ReplaceExisting is on.
                bool autoRename = false;

                do //retry
                {
                    try
                    {
                        currentStage = CreationStage.Stage2;
                        if (!retry)
                        {
                            // caching cannot be done in a retry block in case "\" is one of the filepaths in a batch - otherwise we get an error type 9001 (name not found - invalid token)
                            // we don't want to cache "\", as that would screw up the fullpath if there is another folder in the batch
                            CacheParentFolder(parentFolder, parent, lfsoCache);
                        }
                        // The lock path is taken only on a repeated pass after the collision
                        // handler found an existing document. The first pass always tries to
                        // create a new entry.
                        if (options.ReplaceExisting && retry && oldDocument != null)
                        {
                            // newID takes the existing document's ID, so a later reload by newID
                            // fetches that document.
                            newID = oldDocument.ID;

                            currentStage |= CreationStage.LockOldDoc;

                            // lock the _old_ document
                            oldDocument.LockObject(Lock_Type.LOCK_OBJECT_EXCLUSIVE);
                            // The parent is taken from the existing document so the result reports
                            // the folder it really lives in.
                            parent = oldDocument.ParentFolder;

                            currentStage &= ~CreationStage.LockOldDoc;

                            // Recorded only for the diagnostics written to exception data.
                            wasLockedThisRun = true;
                        }
                        else
                        {
                            currentStage |= CreationStage.CreateNewDoc;

                            // create the new document
                            newDocument = new LFDocument();
                            // With ReplaceExisting, the last argument is the local autoRename,
                            // which is false unless the name collided with a non-document entry.
                            // Otherwise the caller's AutoRename option is passed.
                            newDocument.Create(document.Name, parent as LFFolder, vol as LFVolume, options.ReplaceExisting ? autoRename : options.AutoRename);
                            newID = newDocument.ID;
                            createdDoc = true;

                            currentStage &= ~CreationStage.CreateNewDoc;
                        }

                        // Built from whichever folder holds the document: the resolved parent, or
                        // the old document's folder on the lock path.
                        EntryProperties parentFolderProps = new EntryProperties();
                        parentFolderProps.EntryGuid = parent.EntryGUID;
                        parentFolderProps.EntryType = EntryType.Folder;
                        parentFolderProps.Id = parent.ID;
                        parentFolderProps.Name = parent.Name;
                        parentFolderProps.Path = parent.FullPath;
                        result.ParentFolder = parentFolderProps;
                        break;
                    }
                    catch (COMException exc)
                    {
                        LFSOException lfsoExc = null;
                        if (LFSOException.IsLFSOException(exc))
                        {
                            lfsoExc = new LFSOException(exc);
                        }

                        if (lfsoExc != null)
                        {
                            // Name collision handling: error 9002, or 9013 when replacing, looks
                            // up the entry holding the name. A non-document sets autoRename for
                            // the next Create call, and a document becomes oldDocument so a
                            // replacing pass can lock it.
                            if (lfsoExc.ErrorCode == 9002
                                || (lfsoExc.ErrorCode == 9013 && options.ReplaceExisting))
                            {
                                ILFEntry entry = (ILFEntry)db.GetEntryByNameAndParent(document.Name, parent as LFFolder);
                                if (entry.EntryType != Entry_Type.ENTRY_TYPE_DOCUMENT)
                                {
                                    autoRename = true;
                                }
                                else
                                {
                                    oldDocument = entry as ILFDocument;
                                }

                                currentStage |= CreationStage.Retry;
                                retry = true;
                                // Continues before the reconnect check, so a name collision does
                                // not use up the single reconnect allowed for this stage.
                                continue;
                            }
                        }

                        // Any other error gets one reconnect. After it, the volume is fetched
                        // again from the rebuilt cache before the stage repeats.
                        if (!retry)
                        {
                            currentStage |= CreationStage.TryReconnect;
                            bool ok = TryReconnect(exc);
                            currentStage &= ~CreationStage.TryReconnect;
                            if (!ok)
                            {
                                throw;
                            }
                            retry = true;
                            currentStage |= CreationStage.Retry;
                            db = internalConnection.Database as ILFDatabase;

                            // re-aquire folder and volume
                            if (document.Volume != null && document.Volume.Name != null)
                            {
                                if (document.Volume.Id != -2 && document.Volume.Name != Resources.DefaultFolderVolume)
                                {
                                    currentStage |= CreationStage.LookupVolume;
                                    vol = lfsoCache.LookupVolume(document.Volume.Name);
                                    currentStage &= ~CreationStage.LookupVolume;
                                }
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                while (retry);

                // Versioning runs when merged documents are to be versioned and an old document
                // exists, or when the old document is already under version control.
                if ((options.VersionMergedDocuments && oldDocument != null)
                || (oldDocument != null && oldDocument.VersionControlInfo.IsVersionControlled))   // In this case we are doing a replace export on a versioned document
                {
                    retry = false;
                    do
                    {
                        // Older servers without replace. When isFifteen is true and a document was
                        // created, or isFifteen is false with ReplaceExisting, neither branch runs
                        // and the loop ends at once because retry is false.
                        if (!isFifteen && !options.ReplaceExisting)
                        {
                            if (createdDoc)
                            {
                                currentStage = CreationStage.VersionStage;
                                LFVersionData newVersionData = newDocument.VersionData;
                                try
                                {
                                    db = internalConnection.Database as ILFDatabase;

                                    LFVersionGroup group;
                                    ILFVersionData oldVersionData = oldDocument.VersionData;
                                    int version;
                                    // An unversioned old document starts a new group and the new
                                    // document becomes version 2. Otherwise the new document
                                    // follows the group's latest, e.g. latest 3 gives version 4.
                                    if (oldVersionData.Version == 0)
                                    {
                                        group = oldVersionData.AddToNewVersionGroup();
                                        version = 2;
                                    }
                                    else
                                    {
                                        group = oldVersionData.VersionGroup;
                                        version = group.LatestVersionNumber + 1;
                                    }

                                    // The version data must be locked exclusively before its
                                    // fields can be changed and written with Update.
                                    newVersionData.LockObject(Lock_Type.LOCK_OBJECT_EXCLUSIVE);
                                    newVersionData.Version = version;
                                    newVersionData.VersionGroup = group;
                                    newVersionData.Update();

                                    // Tells the caller how the old document relates to the result:
                                    // here as an earlier version.
                                    result.AdditionalItemType = "VERSION";

                                    break;
                                }
                                catch (COMException exc)
                                {
                                    if (!retry)
                                    {
                                        currentStage |= CreationStage.TryReconnect;
                                        bool ok = TryReconnect(exc);
                                        currentStage &= ~CreationStage.TryReconnect;
                                        if (!ok)
                                        {
                                            throw;
                                        }
                                        retry = true;
                                        currentStage |= CreationStage.Retry;
                                        db = internalConnection.Database as ILFDatabase;
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                                // Reached only after a failed attempt that led to a reconnect,
                                // because success breaks out above; the lock is released before
                                // the stage repeats.
                                if (newVersionData != null)
                                {
                                    newVersionData.UnlockObject();
                                }
                            }
                            else
                            {
                                // No new entry: only an unversioned old document is changed,
                                // becoming version 1 of a new group. An already versioned document
                                // is left as it is.
                                currentStage = CreationStage.VersionStage;
                                ILFVersionData oldVersionData = null;
                                try
                                {
                                    db = internalConnection.Database as ILFDatabase;
                                    oldVersionData = oldDocument.VersionData;
                                    if (oldVersionData.Version == 0)
                                    {
                                        LFVersionGroup group = oldVersionData.AddToNewVersionGroup();
                                        oldVersionData.LockObject(Lock_Type.LOCK_OBJECT_EXCLUSIVE);
                                        oldVersionData.Version = 1;
                                        oldVersionData.VersionGroup = group;
                                        oldVersionData.Update();

                                        result.AdditionalItemType = "VERSION";
                                    }

                                    break;
                                }
                                catch (COMException exc)
                                {
                                    if (!retry)
                                    {
                                        currentStage |= CreationStage.TryReconnect;
                                        bool ok = TryReconnect(exc);
                                        currentStage &= ~CreationStage.TryReconnect;
                                        if (!ok)
                                        {
                                            throw;
                                        }
                                        retry = true;
                                        currentStage |= CreationStage.Retry;
                                        db = internalConnection.Database as ILFDatabase;
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                                if (oldVersionData != null)
                                {
                                    oldVersionData.UnlockObject();
                                }
                            }
                        }
                        else if (!createdDoc && isFifteen)
                        {
                            // Newer servers reusing the old document: an unversioned document is
                            // put under version control with the comment, and a versioned one only
                            // gets its comment updated.
                            if (!oldDocument.VersionControlInfo.IsVersionControlled)
                            {
                                VersionDocument(oldDocument, true, document.Comment);
                            }
                            else
                            {
                                oldDocument.Comment = document.Comment;
                                oldDocument.Update();
                            }
                            break;
                        }

                    } while (retry);
                }

                // A link is made only from a newly created document to an old one, without
                // replacing. The link type comes from options.Link as an ID, and the old document
                // is passed first.
                if ((options.Link != 0) && (createdDoc) && !options.ReplaceExisting && oldDocument != null)
                {
                    retry = false;
                    currentStage = CreationStage.LinkStage;
                    do
                    {
                        try
                        {
                            db = internalConnection.Database as ILFDatabase;

                            LFLinkType linkType = db.GetLinkTypeByID(options.Link);

                            LFEntryLink link = new LFEntryLink();
                            link.Create(oldDocument as ILFEntry, newDocument as ILFEntry, linkType);
                            result.AdditionalItemType = "LINK";

                            break;
                        }
                        catch (COMException exc)
                        {
                            if (!retry)
                            {
                                currentStage |= CreationStage.TryReconnect;
                                bool ok = TryReconnect(exc);
                                currentStage &= ~CreationStage.TryReconnect;
                                if (!ok)
                                {
                                    throw;
                                }
                                retry = true;
                                currentStage |= CreationStage.Retry;
                                db = internalConnection.Database as ILFDatabase;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (retry);
                }

                // Field stage. Stage3a updates the reused old document, and Stage3b fills the
                // newly created one.
                retry = false;
                if (!createdDoc) // old document
                {
                    retry = false;
                    currentStage = CreationStage.Stage3a;
                    do
                    {
                        try
                        {
                            // Decides whether the template changes. It does when a non-empty
                            // requested template differs from the old one by name, ignoring case,
                            // or when the old document has none and one is requested.
                            bool needsNewTemp = false;
                            ILFFieldData fieldData = oldDocument.FieldData;
                            ILFTemplate oldTemplate = oldDocument.Template;
                            FieldValueStore valueStore = new FieldValueStore(true);

                            if (oldTemplate != null)
                            {
                                string oldTempName = oldTemplate.Name;
                                if (!document.Template.IsEmptyTemplate && oldTempName.ToLowerInvariant() != document.Template.Name.ToLowerInvariant())
                                {
                                    needsNewTemp = true;
                                }
                            }
                            else
                            {
                                needsNewTemp = !document.Template.IsEmptyTemplate;
                            }

                            if (needsNewTemp)
                            {
                                // The template is switched unless PreserveTemplate is set and an
                                // old template exists.
                                if (!metaOptions.PreserveTemplate || oldTemplate == null)
                                {
                                    // Get all the independent fields and add them
                                    if (metaOptions.AddIndependentFields && oldTemplate != null)
                                    {
                                        // COM collections here are 1-based, hence the loop from 1
                                        // to Count inclusive.
                                        for (int i = 1; i <= oldTemplate.Count; i++)
                                        {
                                            ILFTemplateField tField = oldTemplate.get_Item(i) as ILFTemplateField;

                                            string tFieldName = tField.Name;
                                            bool strictFound = false;
                                            foreach (FieldProperties fieldProp in document.AdditionalFields)
                                            {
                                                if (fieldProp.Name.ToLowerInvariant() == tFieldName.ToLowerInvariant())
                                                {
                                                    strictFound = true;
                                                    break;
                                                }
                                            }

                                            // Old-template fields not named in AdditionalFields or
                                            // in the incoming field values are carried over into
                                            // valueStore with their current values. Their
                                            // effective rights are copied into the document's
                                            // field security so SetFields' rights check later sees
                                            // them.
                                            if (!strictFound && !document.FieldValues.FieldNames.Contains(tFieldName.ToLowerInvariant()))
                                            {
                                                object fieldObj = fieldData.get_Field(tFieldName);

                                                if (fieldObj is Array)
                                                {
                                                    Field_Type type = fieldData.get_FieldType(tFieldName);
                                                    // Unicode array values are wrapped as one element;
                                                    // other arrays are cast to object[] as they are.
                                                    if (fieldObj != null && type == Field_Type.LFSO_FIELD_UNICODE)
                                                    {
                                                        valueStore[tFieldName] = new object[] { fieldObj };
                                                    }
                                                    else
                                                    {
                                                        valueStore[tFieldName] = (object[])fieldObj;
                                                    }
                                                }
                                                else
                                                {
                                                    valueStore[tFieldName] = new object[] { fieldObj };
                                                }

                                                LFEffectiveRights lfEffectiveRights = tField.EffectiveRights;
                                                FieldSecurity fieldSecurityRights = 0;
                                                if (lfEffectiveRights.get_HasRight(Access_Right.LFSO_RIGHT_READ))
                                                {
                                                    fieldSecurityRights |= FieldSecurity.Read;
                                                }
                                                if (lfEffectiveRights.get_HasRight(Access_Right.LFSO_RIGHT_EDIT))
                                                {
                                                    fieldSecurityRights |= FieldSecurity.Edit;
                                                }
                                                if (lfEffectiveRights.get_HasRight(Access_Right.LFSO_RIGHT_MODIFY))
                                                {
                                                    fieldSecurityRights |= FieldSecurity.Modify;
                                                }
                                                document.FieldValues.SetFieldSecurity(tFieldName, fieldSecurityRights);
                                            }
                                        }
                                    }

                                    ILFTemplate newTemplate = lfsoCache.LookupTemplate(document.Template.Name);
                                    // Assigns the new template and writes the incoming field
                                    // values with the caller's metadata options, comparing against
                                    // the old template.
                                    SetFields(document, false, oldTemplate, newTemplate, document.FieldValues, fieldData, metaOptions, result);

                                    fieldData = null;
                                    // Re-read after SetFields so the second SetFields below works
                                    // on data that includes the new template.
                                    fieldData = oldDocument.FieldData;
                                }
                                else
                                {
                                    // The old template is kept: incoming field names that are not
                                    // among its fields are gathered as independent fields. The
                                    // check is by exact name.
                                    if (metaOptions.AddIndependentFields)
                                    {
                                        List<string> tempFields = new List<string>();
                                        for (int i = 1; i <= oldTemplate.Count; i++)
                                        {
                                            ILFTemplateField tField = oldTemplate.get_Item(i) as ILFTemplateField;
                                            tempFields.Add(tField.Name);
                                        }

                                        foreach (string fieldName in document.FieldValues.FieldNames)
                                        {
                                            if (!tempFields.Contains(fieldName))
                                            {
                                                object fieldObj = document.FieldValues[fieldName];
                                                if (fieldObj is Array)
                                                {
                                                    valueStore[fieldName] = (object[])fieldObj;
                                                }
                                                else
                                                {
                                                    valueStore[fieldName] = new object[] { fieldObj };
                                                }
                                            }
                                        }
                                    }
                                }

                                // Additional fields are added to valueStore, which is then written
                                // without a template change. After a template switch, valueStore
                                // also holds the carried-over old fields.
                                if (metaOptions.AddIndependentFields)
                                {
                                    foreach (FieldProperties prop in document.AdditionalFields)
                                    {
                                        object fieldObj = document.FieldValues[prop.Name];
                                        if (fieldObj is Array)
                                        {
                                            valueStore[prop.Name] = (object[])fieldObj;
                                        }
                                        else
                                        {
                                            valueStore[prop.Name] = new object[] { fieldObj };
                                        }
                                    }

                                    SetFields(document, false, null, null, valueStore, fieldData, metaOptions, result);
                                }
                            }
                            else
                            {
                                // Same template: incoming values and additional fields are merged
                                // into one store and written with the old template, so SetFields
                                // can apply its keep-or-overwrite rules.
                                foreach (string fieldName in document.FieldValues.FieldNames)
                                {
                                    object fieldObj = document.FieldValues[fieldName];
                                    if (fieldObj is Array)
                                    {
                                        valueStore[fieldName] = (object[])fieldObj;
                                    }
                                    else
                                    {
                                        valueStore[fieldName] = new object[] { fieldObj };
                                    }
                                }
                                foreach (FieldProperties prop in document.AdditionalFields)
                                {
                                    object fieldObj = document.FieldValues[prop.Name];
                                    if (fieldObj is Array)
                                    {
                                        valueStore[prop.Name] = (object[])fieldObj;
                                    }
                                    else
                                    {
                                        valueStore[prop.Name] = new object[] { fieldObj };
                                    }
                                }
                                SetFields(document, false, oldTemplate, null, valueStore, fieldData, metaOptions, result);
                            }
                            break;
                        }
                        catch (COMException exc)
                        {
                            if (!retry)
                            {
                                currentStage |= CreationStage.TryReconnect;
                                bool ok = TryReconnect(exc);
                                currentStage &= ~CreationStage.TryReconnect;
                                if (!ok)
                                {
                                    throw;
                                }
                                retry = true;
                                currentStage |= CreationStage.Retry;
                                db = internalConnection.Database as ILFDatabase;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (retry);
                }
                else
                {
                    retry = false;
                    currentStage = CreationStage.Stage3b;
                    do
                    {
                        try
                        {
                            // Nothing is written to a new document that has no field values, no
                            // template and no additional fields.
                            if (document.FieldValues.FieldCount > 0 || (!document.Template.IsEmptyTemplate) || document.AdditionalFields.Count > 0)
                            {
                                string tempName = document.Template.Name;

                                ILFFieldData fieldData = newDocument.FieldData;

                                ILFTemplate tempTemplate = null;
                                // The template is looked up only when it is non-empty and named;
                                // otherwise SetFields leaves the document's template alone.
                                if ((!document.Template.IsEmptyTemplate) && !string.IsNullOrEmpty(document.Template.Name))
                                {
                                    tempTemplate = lfsoCache.LookupTemplate(document.Template.Name);
                                }

                                currentStage |= CreationStage.SettingFields;
                                // Passing true for a new document with null metadata options means
                                // every non-empty incoming value the document may edit is written,
                                // with no keep-or-overwrite rules.
                                SetFields(document, true, null, tempTemplate, document.FieldValues, fieldData, null, result);
                                currentStage &= ~CreationStage.SettingFields;
                            }
                            break;
                        }
                        catch (COMException exc)
                        {
                            if (!retry)
                            {
                                currentStage |= CreationStage.TryReconnect;
                                bool ok = TryReconnect(exc);
                                currentStage &= ~CreationStage.TryReconnect;
                                if (!ok)
                                {
                                    throw;
                                }
                                retry = true;
                                currentStage |= CreationStage.Retry;
                                db = internalConnection.Database as ILFDatabase;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (retry);
                }

                retry = false;
                // Geography data is written only when a data file path is given; it goes to the
                // new document if one was created, else to the old one.
                if (!string.IsNullOrEmpty(document.GeoDataFile))
                {
                    do
                    {
                        try
                        {
                            bool hasGeoDataAbility = true;
                            ILFDocument tempDoc = (createdDoc) ? newDocument : oldDocument;
                            try
                            {
                                // Reading the property is a probe only. One specific error code
                                // means the entry cannot take geography data and the stage is
                                // skipped; other errors from the probe are swallowed.
                                object dummch = tempDoc.GeographyData;
                            }
                            catch (COMException exc)
                            {
                                if (exc.ErrorCode == -2146893811)
                                {
                                    hasGeoDataAbility = false;
                                }
                            }

                            if (!hasGeoDataAbility)
                            {
                                break;
                            }

                            LFEntryGeography tempGeo = new LFEntryGeography();
                            // The whole file is read into memory. File errors are not
                            // COMExceptions, so they skip the reconnect and go to the outer catch.
                            tempGeo.GeoObject = File.ReadAllBytes(document.GeoDataFile);
                            tempGeo.Text = document.GeoText;
                            tempDoc.GeographyData = tempGeo;
                            tempDoc.UpdateGeographyData();
                        }
                        catch (COMException exc)
                        {
                            if (!retry)
                            {
                                currentStage |= CreationStage.TryReconnect;
                                bool ok = TryReconnect(exc);
                                currentStage &= ~CreationStage.TryReconnect;
                                if (!ok)
                                {
                                    throw;
                                }
                                retry = true;
                                currentStage |= CreationStage.Retry;
                                db = internalConnection.Database as ILFDatabase;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (retry);
                }
                retry = false;

                // Tag stage: the target document's tags are made to match document.TagValues.
                do // retry
                {
                    currentStage = CreationStage.Stage4;
                    try
                    {
                        bool update = false;
                        ILFTagData tags = null;
                        if (createdDoc)
                        {
                            tags = newDocument.TagData;
                        }
                        else
                        {
                            tags = oldDocument.TagData;
                        }

                        if (!createdDoc)
                        {
                            // For a reused document, tags whose ID matches no requested tag,
                            // resolved through the cache, are collected first and removed
                            // afterwards, so removing does not shift the indexes being read.
                            List<ILFTag> deletableTags = new List<ILFTag>();
                            for (int i = 1; i <= tags.Count; i++)
                            {
                                bool match = false;
                                ILFTag tagCompare = tags.get_Item(i);

                                foreach (TagProperties tProp in document.TagValues.Tags)
                                {
                                    if (lfsoCache.LookupTag(tProp.Name).ID == tagCompare.ID)
                                    {
                                        match = true;
                                        break;
                                    }
                                }

                                if (!match)
                                {
                                    deletableTags.Add(tagCompare);
                                }
                            }

                            if (deletableTags.Count > 0)
                            {
                                foreach (ILFTag tag in deletableTags)
                                {
                                    tags.RemoveTag(tag as LFTag);
                                }
                                update = true;
                            }
                        }

                        // Each requested tag is either found by ID, in which case its notes are
                        // set, or added with its notes, which marks the tag data for Update.
                        foreach (TagProperties propTag in document.TagValues.Tags)
                        {
                            ILFTag tag = lfsoCache.LookupTag(propTag.Name);

                            bool alreadyExists = false;

                            for (int i = 1; i <= tags.Count; i++)
                            {
                                LFTag tempTag = tags.get_Item(i);

                                if (tag.ID == tempTag.ID)
                                {
                                    alreadyExists = true;
                                    tags.set_Notes(tempTag, document.TagValues[propTag]);
                                    break;
                                }
                            }

                            if (!alreadyExists)
                            {
                                tags.AddTag(tag as LFTag, document.TagValues[propTag]);
                                update = true;
                            }
                        }

                        if (update)
                        {
                            tags.Update();
                        }

                        break;
                    }
                    catch (COMException exc)
                    {
                        if (!retry)
                        {
                            currentStage |= CreationStage.TryReconnect;
                            bool ok = TryReconnect(exc);
                            currentStage &= ~CreationStage.TryReconnect;
                            if (!ok)
                            {
                                throw;
                            }
                            retry = true;
                            currentStage |= CreationStage.Retry;
                            db = internalConnection.Database as ILFDatabase;
                        }
                        else
                        {
                            throw;
                        }
                    }
                } while (retry);

                // Pages are always written to a new document. An existing document gets them only
                // when StorePages is set with image or text storing.
                if (document.PageStore.Count > 0)
                {
                    if (createdDoc || ((!createdDoc) && pageOptions.StorePages && (pageOptions.StorePageImage || pageOptions.StorePageText)))
                    {
                        currentStage = CreationStage.Stage5;
                        ILFDocumentPages pages = null;
                        if (createdDoc)
                        {
                            pages = newDocument.Pages;
                        }
                        else
                        {
                            pages = oldDocument.Pages;
                        }

                        PageStore docPages = document.PageStore;
                        int startInt = 0;
                        // Stays null for new documents and for merge actions other than Replace
                        // and Append.
                        int? oldPageCount = null;
                        if (!createdDoc)
                        {
                            // Replace and Append record the old page count. Append starts
                            // numbering after it, e.g. 5 existing pages plus 3 incoming gives
                            // pages 6 to 8.
                            if (pageMergeAction == UpdatePageOptions.MergeAction.Replace || pageMergeAction == UpdatePageOptions.MergeAction.Append)
                            {
                                oldPageCount = pages.Count;
                                if (pageMergeAction == UpdatePageOptions.MergeAction.Append)
                                {
                                    startInt = oldPageCount.Value;
                                }
                            }
                        }

                        // The range is matched against the 1-based position among the incoming
                        // pages, not the position in the stored document.
                        bool hasPageRange = !string.IsNullOrEmpty(pageOptions.PageRange);
                        if (hasPageRange)
                        {
                            PageRangeObject.Range = pageOptions.PageRange;
                        }

                        // i is the zero-based target position; the incoming page index is i -
                        // startInt.
                        for (int i = startInt; i < startInt + docPages.Count; i++)
                        {
                            retry = false;
                            bool changedPages = false;

                            LfPage page = docPages[i - startInt];

                            // A new document takes every page. For an existing one, a page must be
                            // in range; with image storing off it needs a text file, with text
                            // storing off it needs an image file, and with both on it needs at
                            // least one of them.
                            if (createdDoc || ((!hasPageRange || PageRangeObject.InRange(i - startInt + 1)) && (pageOptions.StorePageImage || (!string.IsNullOrEmpty(page.TextPath))) && (pageOptions.StorePageText || (!string.IsNullOrEmpty(page.ImagePath))) && (!pageOptions.StorePageImage || !pageOptions.StorePageText || (!string.IsNullOrEmpty(page.ImagePath)) || (!string.IsNullOrEmpty(page.TextPath)))))
                            {
                                // Replace stops at the first page past the old count, e.g. 4 old
                                // pages and 6 incoming replaces pages 1 to 4 and stores neither 5
                                // nor 6.
                                if (pageMergeAction == UpdatePageOptions.MergeAction.Replace && oldPageCount.HasValue)
                                {
                                    if (i + 1 > oldPageCount)
                                    {
                                        break;
                                    }
                                }

                                do // retry
                                {
                                    currentStage |= CreationStage.PageStage;
                                    try
                                    {
                                        ILFPage documentPage = null;
                                        if (pageMergeAction != UpdatePageOptions.MergeAction.Replace || createdDoc || (oldPageCount.HasValue && (i + 1 > oldPageCount)))
                                        {
                                            // Pages are created at 1-based position i + 1. The
                                            // merge action then becomes Append, so the
                                            // Replace-only clearing branches below no longer apply
                                            // for the rest of the loop.
                                            documentPage = pages.CreateNewPage(i + 1);
                                            pageMergeAction = UpdatePageOptions.MergeAction.Append;
                                        }
                                        else
                                        {
                                            documentPage = pages[i + 1];
                                        }

                                        if (!string.IsNullOrEmpty(page.ImagePath))
                                        {
                                            currentStage |= CreationStage.Image;
                                            // The image is written for a new document, when
                                            // StorePages is off, or when image storing is on.
                                            if (!pageOptions.StorePages || pageOptions.StorePageImage || createdDoc)
                                            {
                                                ILFImage image = documentPage.Image;
                                                LFImageWriteStream writeStream = image.WriteStream;
                                                writeStream.Import(page.ImagePath);
                                                writeStream.Close();

                                                // When pages are being stored, a rotated existing
                                                // image is reset to no rotation.
                                                if (pageOptions.StorePages && image.Rotation != 0)
                                                {
                                                    image.Rotation = 0;
                                                }

                                                image.Update();
                                            }
                                            currentStage &= ~CreationStage.Image;
                                        }

                                        if (!string.IsNullOrEmpty(page.TextPath))
                                        {
                                            currentStage |= CreationStage.Text;
                                            // Same rule as for images, using text storing instead.
                                            if (!pageOptions.StorePages || pageOptions.StorePageText || createdDoc)
                                            {
                                                FileInfo info = new FileInfo(page.TextPath);
                                                ILFTextWriteStream writeStream = ((ILFText)documentPage.Text).WriteStream;
                                                if (info.Exists)
                                                {
                                                    // An empty text file is written as a single zero
                                                    // byte and then rewritten with an empty buffer, each
                                                    // with its own Open and Close.
                                                    if (info.Length == 0)
                                                    {
                                                        writeStream.Open(1);
                                                        writeStream.Write(new byte[1]);
                                                        writeStream.Close();
                                                        writeStream.Open(1);
                                                        writeStream.Write(new byte[0]);
                                                        writeStream.Close();
                                                    }
                                                    else
                                                    {
                                                        writeStream.Import(page.TextPath);

                                                        // save location data
                                                        if (!string.IsNullOrEmpty(page.LocationsPath))
                                                        {
                                                            currentStage |= CreationStage.Loc;
                                                            ILFWordLocations wordLocs = documentPage.WordLocations;

                                                            //seems very inefficient to have to read/write word by word but it appears to be required by LFSO
                                                            using (FileStream stream = new FileStream(page.LocationsPath, FileMode.Open))
                                                            {
                                                                // Existing word locations are cleared and saved
                                                                // first, so the appended ones replace rather than
                                                                // extend them.
                                                                if (wordLocs.AllLocations != null && wordLocs.AllLocations.Length > 0)
                                                                {
                                                                    wordLocs.AllLocations = new LFRectStruct[0];
                                                                    wordLocs.Update();
                                                                }

                                                                // Each 8-byte record holds four little-endian 16-bit
                                                                // values: left, top, width and height. For example
                                                                // bytes 10,0,20,0,5,0,8,0 give Left 10, Top 20,
                                                                // Right 15 and Bottom 28.
                                                                long efficientLength = stream.Length;
                                                                byte[] buffer = new byte[8];
                                                                for (long currOffset = 0; currOffset < efficientLength; currOffset += 8)
                                                                {
                                                                    //convert location data into byte data and save to LFSO (8 bytes for every word in the text file)
                                                                    stream.Read(buffer, 0, 8); //always going to be 8 byte
                                                                    LFRectangle loc = new LFRectangle();
                                                                    loc.Left = buffer[0] + buffer[1] * 256;
                                                                    loc.Top = buffer[2] + buffer[3] * 256;
                                                                    loc.Right = loc.Left + (buffer[4] + buffer[5] * 256);
                                                                    loc.Bottom = loc.Top + (buffer[6] + buffer[7] * 256);
                                                                    wordLocs.AppendLocation(loc);
                                                                }
                                                                wordLocs.Update();
                                                            }
                                                        }
                                                        else if (pageOptions.StorePages && !createdDoc)
                                                        {
                                                            currentStage |= CreationStage.Loc;
                                                            // delete word locations
                                                            ILFWordLocations wordLocs = documentPage.WordLocations;
                                                            wordLocs.AllLocations = new LFRectStruct[0];
                                                            wordLocs.Update();
                                                        }
                                                        currentStage &= ~CreationStage.Loc;
                                                    }
                                                }
                                            }
                                        }
                                        else if (pageOptions.StorePages && !createdDoc && pageMergeAction == UpdatePageOptions.MergeAction.Replace)
                                        {
                                            currentStage |= CreationStage.Text;
                                            ((ILFText)documentPage.Text).DeleteAllWords();
                                            changedPages = true;
                                        }
                                        currentStage &= ~CreationStage.Text;
                                        if (!string.IsNullOrEmpty(page.AnnotationPath))
                                        {
                                            currentStage |= CreationStage.Ann;
                                            if (!pageOptions.StorePages || pageOptions.StoreAnnotations || createdDoc)
                                            {
                                                // Annotations are read from the file and added to
                                                // the page; any added annotation marks the page for
                                                // Update.
                                                AnnotationSerializer deSerializer = new AnnotationSerializer(page.AnnotationPath);
                                                List<Annotation> annList = deSerializer.Annotations;
                                                AnnotationUtility transformer = new AnnotationUtility(annList);
                                                transformer.AddAnnotationsToPage(documentPage, false);

                                                changedPages |= annList.Count > 0;
                                                if (!createdDoc)
                                                {
                                                    if (pageOptions.StorePages)
                                                    {
                                                        // delete old (deleted anns) ... order of serialize, then deserialize, then app checking is important, because we may "re-serialize".. and we don't want it deleting the serialized ones
                                                        foreach (Annotation_Type type in Enum.GetValues(typeof(Annotation_Type)))
                                                        {
                                                            int currentANCount = documentPage.get_AnnotationCount(type);
                                                            List<ILFAnnotation> anToRemove = new List<ILFAnnotation>();
                                                            for (int j = 1; j <= currentANCount; j++)
                                                            {
                                                                changedPages = true;
                                                                ILFAnnotation currAn = (ILFAnnotation)(documentPage.get_Annotation(type, j));

                                                                bool hasMatch = false;
                                                                if (currAn.ID == 0) // there is a limit of 50 page anns, so we must check only the current "batch" we added
                                                                {
                                                                    hasMatch = true;
                                                                }
                                                                else
                                                                {
                                                                    foreach (Annotation bpAnn in annList)
                                                                    {
                                                                        if (currAn.ID == bpAnn.Id)
                                                                        {
                                                                            hasMatch = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                }

                                                                if (!hasMatch)
                                                                {
                                                                    anToRemove.Add(currAn);
                                                                }
                                                            }

                                                            foreach (ILFAnnotation currAn in anToRemove)
                                                            {
                                                                documentPage.RemoveAnnotation(currAn);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (pageOptions.StorePages && !createdDoc && pageMergeAction == UpdatePageOptions.MergeAction.Replace)
                                        {
                                            currentStage |= CreationStage.Ann;
                                            foreach (Annotation_Type type in Enum.GetValues(typeof(Annotation_Type)))
                                            {
                                                int currentANCount = documentPage.get_AnnotationCount(type);
                                                List<ILFAnnotation> anToRemove = new List<ILFAnnotation>();
                                                for (int j = 1; j <= currentANCount; j++)
                                                {
                                                    changedPages = true;
                                                    ILFAnnotation currAn = (ILFAnnotation)(documentPage.get_Annotation(type, j));

                                                    anToRemove.Add(currAn);
                                                }

                                                foreach (ILFAnnotation currAn in anToRemove)
                                                {
                                                    documentPage.RemoveAnnotation(currAn);
                                                }
                                            }
                                        }
                                        currentStage &= ~CreationStage.Ann;
                                        // Images and text have their own Update and Close above;
                                        // the page itself is saved only when its text or
                                        // annotations changed.
                                        if (changedPages)
                                        {
                                            currentStage |= CreationStage.PageUpdate;
                                            documentPage.Update();
                                            currentStage &= CreationStage.PageStage;
                                        }
                                        break;
                                    }
                                    catch (COMException exc)
                                    {
                                        if (!retry)
                                        {
                                            currentStage |= CreationStage.TryReconnect;
                                            bool ok = TryReconnect(exc);
                                            currentStage &= ~CreationStage.TryReconnect;
                                            if (!ok)
                                            {
                                                throw;
                                            }
                                            retry = true;
                                            currentStage |= CreationStage.Retry;
                                            db = internalConnection.Database as ILFDatabase;
                                            // After a reconnect the page collection belongs to the
                                            // old session, so when newID is set the document is
                                            // reloaded by ID and its pages are read again.
                                            if (newID > -1)
                                            {
                                                newDocument = db.GetEntryByID(newID) as ILFDocument;
                                                pages = newDocument.Pages;
                                            }
                                        }
                                        else
                                        {
                                            throw;
                                        }
                                    }
                                } while (retry);

                                // Called once per page that passed the filter, with its 1-based
                                // position; skipped pages do not raise it.
                                if (OnPageStored != null)
                                {
                                    OnPageStored(document.Name, i + 1);
                                }
                            }
                        }
                    }
                }

                // The electronic file is imported only into a new document. The extension is taken
                // from the last '.', including the dot, e.g. "scan.pdf" gives ".pdf".
                if (document.ElectronicFile.Length > 0 && createdDoc)
                {
                    retry = false;
                    currentStage = CreationStage.Stage6;
                    string ext = null;
                    int extInd = document.ElectronicFile.LastIndexOf('.');
                    if (extInd != -1)
                    {
                        ext = document.ElectronicFile.Substring(extInd);
                    }

                    do
                    {
                        try
                        {
                            ILFElectFile tfile = null;
                            if (createdDoc)
                            {
                                tfile = newDocument.ElectFile;
                            }
                            else
                            {
                                tfile = oldDocument.ElectFile;
                            }

                            tfile.WriteStream.Import(document.ElectronicFile);

                            if (ext != null)
                            {
                                tfile.Extension = ext;
                            }

                            tfile.Update();
                            break;
                        }
                        catch (COMException exc)
                        {
                            if (!retry)
                            {
                                currentStage |= CreationStage.TryReconnect;
                                bool ok = TryReconnect(exc);
                                currentStage &= ~CreationStage.TryReconnect;
                                if (!ok)
                                {
                                    throw;
                                }
                                retry = true;
                                currentStage |= CreationStage.Retry;
                                db = internalConnection.Database as ILFDatabase;
                                // The document object from the old session is replaced by one
                                // fetched again by ID before the import is repeated.
                                if (newID > -1)
                                {
                                    newDocument = db.GetEntryByID(newID) as ILFDocument;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (retry);
                }

                // Versioning of new documents happens last, after pages and file are written,
                // through the same helper used for reused documents.
                if (options.VersionNewDocuments && createdDoc)
                {
                    VersionDocument(newDocument, isFifteen, document.Comment);
                    result.AdditionalItemType = "VERSION";
                }

                currentStage = CreationStage.ResultStage;

                result.Success = true;
                result.CreatedNew = createdDoc;
                result.Item = new DocumentProperties();
                // The result describes the document actually written: the new one if created, else
                // the reused one.
                result.Item.Id = (createdDoc) ? newDocument.ID : oldDocument.ID;
                result.Item.EntryGuid = (createdDoc) ? newDocument.EntryGUID : oldDocument.EntryGUID;
                result.Item.Name = (createdDoc) ? newDocument.Name : oldDocument.Name;
                result.Item.Path = (createdDoc) ? newDocument.FullPath : oldDocument.FullPath;
                // This is the count of incoming pages, not of pages that passed the filter.
                result.Item.PageStore.StoredPageCount = document.PageStore.Count;
                result.Item.Template = document.Template;
                result.Item.Volume = document.Volume;
                result.Item.Repository = this.internalConnection.DatabaseName;

                // When both exist, the old document is reported beside the new one, matching the
                // VERSION or LINK type set above.
                if (createdDoc && (oldDocument != null))
                {
                    result.AdditionalItem = new DocumentProperties();
                    result.AdditionalItem.Id = oldDocument.ID;
                    result.AdditionalItem.EntryGuid = oldDocument.EntryGUID;
                    result.AdditionalItem.Name = oldDocument.Name;
                    result.AdditionalItem.Path = oldDocument.FullPath;
                    result.AdditionalItem.Repository = result.Item.Repository;
                }
            }
            catch (Exception exc)
            {
                // Diagnostics go into exc.Data. Each group of property reads has an empty catch so
                // a failing read cannot replace the original exception.
                currentStage |= CreationStage.ErrorStage;

                exc.Data["Stage"] = currentStage.ToString();
                if (oldDocument != null)
                {
                    try
                    {
                        exc.Data["OldDocId"] = oldDocument.ID.ToString();
                        exc.Data["OldDocPath"] = oldDocument.FullPath;
                        exc.Data["OldDocType"] = oldDocument.EntryType.ToString();
                        bool locked = oldDocument.IsLocked;
                        exc.Data["OldDocLocked"] = locked.ToString();
                        if (locked)
                        {
                            exc.Data["OldDocLockType"] = oldDocument.LockType.ToString();
                            exc.Data["OldDocWasLockedThisRun"] = wasLockedThisRun.ToString();
                        }
                    }
                    catch { }
                }

                if (newDocument != null)
                {
                    try
                    {
                        exc.Data["NewDocId"] = newDocument.ID.ToString();
                        exc.Data["NewDocPath"] = newDocument.FullPath;
                        exc.Data["NewDocType"] = newDocument.EntryType.ToString();
                        bool locked = newDocument.IsLocked;
                        exc.Data["NewDocLocked"] = locked.ToString();
                        if (locked)
                        {
                            exc.Data["NewDocLockType"] = newDocument.LockType.ToString();
                        }
                    }
                    catch { }
                }

                if (exc is LFSOException)
                {
                    LFSOException lfsoExc = (LFSOException)exc;
                    // For an HTTP server error 9045, the repository's open connections are listed
                    // with login time, application and ID.
                    if (lfsoExc.HttpServError && lfsoExc.ErrorCode == 9045)
                    {
                        StringBuilder sb = new StringBuilder();
                        try
                        {
                            foreach (ILFConnection conn in internalConnection.Repository.GetAllConnections())
                            {
                                sb.AppendLine($"{conn.LoginTime} {conn.ApplicationName}({conn.ID})");
                            }
                        }
                        catch (Exception e)
                        {
                            sb.AppendLine(e.Message);
                        }
                        
                        exc.Data["Conns"] = sb.ToString();
                    }

                }

                // delete new doc, if we can
                try
                {
                    // Only a document created in this call is deleted; a reused old document is
                    // left in place.
                    if (newDocument != null && createdDoc)
                    {
                        newDocument.Delete();
                    }
                }
                catch { }      // error ok
                // Failure is reported through the result, not thrown, for everything caught above.
                result.Success = false;
                result.Errors.Add(exc);
            }

            // COM objects are disposed on success and on failure. Errors here are added to Errors
            // but do not change Success.
            currentStage = CreationStage.CleanupStage;
            try
            {
                if (newDocument != null)
                {
                    newDocument.Dispose();
                }
            }
            catch (Exception exc)
            {
                exc.Data["Stage"] = currentStage.ToString();
                result.Errors.Add(exc);
            }

            try
            {
                if (oldDocument != null)
                {
                    oldDocument.Dispose();
                }
            }
            catch (Exception exc)
            {
                exc.Data["Stage"] = currentStage.ToString();
                result.Errors.Add(exc);
            }

            return result;
        }

        private void VersionDocument(ILFDocument document, bool usesNewVersioning, string comment)
        {
            // Newer servers: the comment is written only when not blank, and the document is put
            // under version control unless it already is.
            if (usesNewVersioning)
            {
                if (!string.IsNullOrWhiteSpace(comment))
                {
                    document.Comment = comment;
                    document.Update();
                }

                if (!document.VersionControlInfo.IsVersionControlled)
                {
                    document.VersionControlInfo.PutUnderVersionControl();
                }
            }
            else
            {
                // Older servers: the document's version data is locked and placed in a new version
                // group.
                LFVersionData newVD = document.VersionData;
                newVD.LockObject(Lock_Type.LOCK_OBJECT_EXCLUSIVE);
                newVD.AddToNewVersionGroup();
                newVD.Update();
            }
        }

        private void SetFields(DocumentProperties document, bool createdDoc, ILFTemplate oldTemplate, ILFTemplate newTemplate, IDictionary<string, object[]> fields, ILFFieldData fieldData, MetadataUpdateOptions metaOptions, DocumentStoreResult<DocumentProperties> result)
        {
            // Writes field values into fieldData and saves them. For an existing document, each
            // field's stored value, options and rights decide between skip, overwrite, keep or
            // append. Appends are gathered and applied after the loop, and Update failures are
            // recorded in result and rethrown.
            bool preserveIndFields = false;
            HashSet<string> exceptionFields = new HashSet<string>();

            // see if we have to worry about keeping indp fields
            if (metaOptions != null && !createdDoc)
            {
                // Independent fields are preserved only when an old template exists and either the
                // single-value or the multi-value option is KeepOldValue.
                preserveIndFields = ((oldTemplate != null) && (metaOptions.FieldOptions == MetadataUpdateOptions.FieldOverwriteOptions.KeepOldValue || metaOptions.MVFieldOptions == MetadataUpdateOptions.FieldOverwriteOptions.KeepOldValue));

                // Field exceptions set to KeepOldValue are stored in lower case so they match
                // regardless of case.
                foreach (KeyValuePair<string, MetadataUpdateOptions.FieldOverwriteOptions> pair in metaOptions.FieldExceptions)
                {
                    if (pair.Value == MetadataUpdateOptions.FieldOverwriteOptions.KeepOldValue)
                    {
                        exceptionFields.Add(pair.Key.ToLowerInvariant());
                    }
                }
            }

            if (newTemplate != null)
            {
                // Set before any value is written, so the field types and rights checked below
                // come from the new template.
                fieldData.Template = newTemplate as LFTemplate;
            }

            Dictionary<string, List<object>> fieldsToAppend = new Dictionary<string, List<object>>();
            foreach (string fieldName in fields.Keys)
            {
                bool fieldExists = false;
                bool isMVField = false;
                FieldSecurity rightsRequired = FieldSecurity.Edit;
                MetadataUpdateOptions.FieldOverwriteOptions foundMetaOption = MetadataUpdateOptions.FieldOverwriteOptions.KeepOldValue;
                // For an existing document, a field counts as existing if it holds a non-empty
                // value, or, when values are preserved, if the old template defines it. A read
                // failure counts as not existing.
                if (!createdDoc)
                {
                    fieldExists = false;
                    try
                    {
                        fieldExists = !FieldValueUtility.IsEmpty(fieldData.get_Field(fieldName));
                    }
                    catch
                    {
                        //continue
                    }

                    if (!fieldExists)
                    {
                        if ((preserveIndFields || exceptionFields.Contains((fieldName.ToLowerInvariant()))))
                        {
                            try
                            {
                                fieldExists = (oldTemplate.get_ItemByName(fieldName) is ILFTemplateField);
                            }
                            catch
                            {
                                fieldExists = false;
                            }
                        }
                    }

                    // An existing field needs Modify rather than Edit. Its option is taken from
                    // the multi-value or the single-value setting, then replaced by a per-field
                    // exception if one is given under the exact name.
                    if (fieldExists && metaOptions != null)
                    {
                        rightsRequired = FieldSecurity.Modify;
                        if (((ILFTemplateField)fieldData.get_FieldObject(fieldName)).MultiValued)
                        {
                            foundMetaOption = metaOptions.MVFieldOptions;
                            isMVField = true;
                        }
                        else
                        {
                            foundMetaOption = metaOptions.FieldOptions;
                        }

                        if (metaOptions.FieldExceptions.ContainsKey(fieldName))
                        {
                            metaOptions.FieldExceptions.TryGetValue(fieldName, out foundMetaOption);
                        }
                    }
                }

                if (fieldExists && metaOptions != null)
                {
                    switch (foundMetaOption)
                    {
                        case MetadataUpdateOptions.FieldOverwriteOptions.Overwrite:
                        case MetadataUpdateOptions.FieldOverwriteOptions.OverwriteOnlyNewValueNotEmpty:
                            // Empty incoming value: a single-valued field is cleared only when
                            // FieldOptions is Overwrite, and a multi-valued one only when
                            // MVFieldOptions is Overwrite. In every other case the stored value
                            // stays, e.g. a single-valued field under
                            // OverwriteOnlyNewValueNotEmpty.
                            if (FieldValueUtility.IsEmpty(fields[fieldName]))
                            {
                                // delete the values if we are overwriting.. or in MV case.. we have the option set
                                if (metaOptions.FieldOptions != MetadataUpdateOptions.FieldOverwriteOptions.Overwrite || isMVField)
                                {
                                    if (!(metaOptions.MVFieldOptions == MetadataUpdateOptions.FieldOverwriteOptions.Overwrite & isMVField))
                                    {
                                        continue;
                                    }
                                }

                                fieldData.set_Field(fieldName, null);
                            }
                            else
                            {
                                SetFieldValueToLFSO(fieldData, fieldName, fields[fieldName]);
                            }
                            break;
                        case MetadataUpdateOptions.FieldOverwriteOptions.KeepOldValueIfNotEmpty:
                            // The value is written only when the stored value is empty, the new
                            // one is not, and the field has Modify right.
                            if (FieldValueUtility.IsEmpty(fieldData.get_Field(fieldName)) && !(FieldValueUtility.IsEmpty(fields[fieldName])) && document.FieldValues.HasFieldRight(fieldName, FieldSecurity.Modify))
                            {
                                SetFieldValueToLFSO(fieldData, fieldName, fields[fieldName]);
                            }
                            break;
                        case MetadataUpdateOptions.FieldOverwriteOptions.Append:
                            // Appends are collected here and applied after every field has been
                            // handled.
                            if (document.FieldValues.HasFieldRight(fieldName, rightsRequired) && !(FieldValueUtility.IsEmpty(fields[fieldName])))
                            {
                                fieldsToAppend.Add(fieldName, new List<object>(fields[fieldName]));
                            }
                            break;
                    }
                }
                else
                {
                    // New documents and non-existing fields: written when non-empty and the
                    // required right, Edit by default, is held.
                    if (document.FieldValues.HasFieldRight(fieldName, rightsRequired) && !(FieldValueUtility.IsEmpty(fields[fieldName])))
                    {
                        SetFieldValueToLFSO(fieldData, fieldName, fields[fieldName]);
                    }
                }
            }

            if (fieldsToAppend.Count > 0)
            {
                // Group these by their member fields so appending behaves the same way it would if they were
                // passed as one array of values.
                Dictionary<string, List<object>> expandedMvFieldNames = MVFieldGroupHelper.BuildExpandedFieldNameMap(fieldData);
                foreach (KeyValuePair<string, List<object>> pair in expandedMvFieldNames)
                {

                    if (fieldsToAppend.ContainsKey(pair.Key))
                    {
                        pair.Value.AddRange(fieldsToAppend[pair.Key]);
                        fieldsToAppend.Remove(pair.Key);
                        SetFieldValueToLFSO(fieldData, pair.Key, pair.Value.ToArray());
                    }
                }

                foreach (KeyValuePair<string, List<object>> pair in fieldsToAppend)
                {
                    fieldData.AppendValue(pair.Key, pair.Value.ToArray());
                }
            }

            ILFErrorObjects badFields = null;
            try
            {
                // allow for errors
                fieldData.Update();
            }
            catch (COMException exc)
            {
                // Any COM failure marks the result failed. Error 9066 is recorded as it is;
                // otherwise each bad field is listed with the first incoming value in the message.
                // The exception is then rethrown for the stage's reconnect logic.
                result.Success = false;
                LFSOException lfsoExc = null;
                if (LFSOException.IsLFSOException(exc))
                {
                    lfsoExc = new LFSOException(exc);
                }
                if (lfsoExc != null && lfsoExc.ErrorCode == 9066)
                {
                    result.Errors.Add(lfsoExc);
                }
                else
                {
                    badFields = fieldData.BadFieldValues;
                    foreach (ILFErrorObject obj in badFields)
                    {
                        result.InvalidFields.Add(obj.ObjectName);
                        string fieldValue = document.FieldValues[obj.ObjectName][0].ToString();
                        COMException newExc = new COMException(string.Format(Resources.InvalidFieldValue, fieldValue, obj.ObjectName, document.Name), obj.ErrorCode);
                        result.Errors.Add(newExc);
                    }
                }
                throw exc;
            }
            catch (ArgumentException argExc)
            {
                // An argument error is reported the same way as bad field values and rethrown; it
                // is not a COMException, so it skips the reconnect and reaches the outer catch.
                badFields = fieldData.BadFieldValues;
                foreach (ILFErrorObject obj in badFields)
                {
                    result.InvalidFields.Add(obj.ObjectName);
                    string fieldValue = document.FieldValues[obj.ObjectName][0].ToString();
                    COMException newExc = new COMException(string.Format(Resources.InvalidFieldValue, fieldValue, obj.ObjectName, document.Name), obj.ErrorCode);
                    result.Errors.Add(newExc);
                }

                throw argExc;
            }
        }

        private static void SetFieldValueToLFSO(ILFFieldData fieldData, string fieldName, object[] fieldDataArray)
        {
            // A null input array stays null and is passed on as it is.
            object[] cleanFields = null;

            if (fieldDataArray != null)
            {
                Field_Type fieldType = fieldData.get_FieldType(fieldName);
                // Date, time and date-time values that parse as strings are converted to DateTime;
                // anything else, including non-strings, is passed through as given.
                if (fieldType == Field_Type.LFSO_FIELD_DATE
                    || fieldType == Field_Type.LFSO_FIELD_TIME
                    || fieldType == Field_Type.LFSO_FIELD_DATETIME)
                {
                    object[] dateTimeValues = fieldDataArray;
                    cleanFields = new object[dateTimeValues.Length];
                    int i = 0;
                    foreach (object dateTimeValue in dateTimeValues)
                    {
                        if (LfCalendar.TryParseDateTime(dateTimeValue as string, System.Globalization.DateTimeStyles.None, out DateTime dateTime))
                        {
                            cleanFields[i] = dateTime;
                        }
                        else
                        {
                            cleanFields[i] = dateTimeValue;
                        }
                        i++;
                    }
                }
                else
                {
                    cleanFields = fieldDataArray;
                }
            }

            // Expanded multi-value groups are handled by the helper first. Only when it does not
            // take the field is the value set directly: the first element for a non-empty
            // single-valued Unicode field, the whole array otherwise.
            if (!MVFieldGroupHelper.SetExpandedFieldValues(fieldName, cleanFields, fieldData))
            {
                if (fieldData.get_FieldType(fieldName) == Field_Type.LFSO_FIELD_UNICODE
                    && !FieldValueUtility.IsEmpty(cleanFields)
                    && !((ILFTemplateField)fieldData.get_FieldObject(fieldName)).MultiValued)
                {
                    fieldData.set_Field(fieldName, cleanFields[0]);
                }
                else
                {
                    // field is multivalue, so this call will succeed with an empty array. 
                    fieldData.set_Field(fieldName, cleanFields);
                }
            }
        }

        private static void CacheParentFolder(FolderProperties parentFolder, ILFFolder folder, LFSOCache cache)
        {
            try
            {
                // The passed in parent folder might have tokens, or \  - so add both parentfolder being passed, and its new actual location
                if (parentFolder != null && string.Compare(parentFolder.Name, folder.FullPath, true) != 0)
                {
                    if (TokenParser.RetrieveTokens(parentFolder.Name).Count == 0)
                    {
                        cache.AddFolderMapping(parentFolder.Name, folder);
                    }
                }
                // The real full path is always added, even when it equals the requested name.
                cache.AddFolderMapping(folder.FullPath, folder);
            }
            catch
            {
                // There are times when we can not cache the folder (not enough rights) we shouldn't fail
            }
        }

        /// <summary>
        /// Try to re-establish connection if old one is invalid
        /// </summary>
        /// <param name="exc">COMException describing the failure</param>
        /// <returns>Whether or not the reconnection succeeded</returns>
        private bool TryReconnect(COMException exc)
        {
            // A login dialog is shown only when not silent and the error is recognised as a lost
            // connection; every other case returns false so the caller rethrows.
            if (!beSilent
                && IsInvalidConnection(exc))
            {
                try
                {
                    LoginDialog dialog = new LoginDialog();
                    dialog.Repository = repositoryName;

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // The last argument is true when the dialog's user name is empty.
                        ConnectionInfo info = new ConnectionInfo(string.Empty, dialog.Repository, dialog.User, dialog.Password, dialog.User == string.Empty);
                        // The managed thread ID is set as the connection's instance ID.
                        info.SetInstanceId(Thread.CurrentThread.ManagedThreadId.ToString());
                        internalConnection.Close();
                        internalConnection.Dispose();
                        // The same connection object is closed, disposed and reopened, so every
                        // holder of it sees the new session.
                        internalConnection.Open(info);

                        // A fresh cache over the reopened connection, since objects cached in the
                        // old session belong to it.
                        lfsoCache = new LFSOCache(internalConnection);
                        return true;
                    }
                }
                catch (Exception) { return false; }
            }
            return false;
        }

        /// <summary>
        /// Check if exception is result of outdate connection information
        /// </summary>
        /// <param name="exc">COMException describing the failure</param>
        /// <returns>Whether or not the connection is invalid</returns>
        private bool IsInvalidConnection(COMException exc)
        {
            // A lost connection is recognised by LFSO error 790, or by HRESULT -2147220987 when
            // the exception is not an LFSO error.
            if (LFSOException.IsLFSOException(exc))
            {
                LFSOException lfsoExc = new LFSOException(exc);
                if (lfsoExc.ErrorCode == 790)
                {
                    return true;
                }
            }
            else if (exc.ErrorCode == -2147220987)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Suggest a new name element
        /// </summary>
        /// <param name="folder">The parent folder</param>
        /// <param name="documentName">The name element to fix</param>
        /// <returns></returns>
        public string SuggestName(FolderProperties folder, string documentName)
        {
            // Returns the same constant whatever folder and name are passed.
            return "NewName";
        }

        /// <summary>
        /// Each value is a separate power of two, so stages and sub-steps combine. ToString on a
        /// combination lists every set name, e.g. Stage2 with CreateNewDoc and Retry gives a string
        /// naming all three.
        /// </summary>
        [Flags]
        private enum CreationStage
        {
            NotStarted = 0,
            Stage1 = 1,
            Stage2 = 2,
            VersionStage = 4,
            LinkStage = 8,
            Stage3a = 16,
            Stage3b = 32,
            Stage4 = 64,
            Stage5 = 128,
            PageStage = 256,
            Stage6 = 512,
            ResultStage = 1024,
            ErrorStage = 2048,
            CleanupStage = 4096,
            Template = 8192,
            TryReconnect = 16384,
            Retry = 32768,
            LookupVolume = 65536,
            ParentFolder = 131072,
            FindOldDoc = 262144,
            LockOldDoc = 524288,
            CreateNewDoc = 1048576,
            SettingFields = 2097152,
            PageUpdate = 4194304,
            Image = 16777216,
            Text = 33554432,
            Loc = 67108864,
            Ann = 134217728
        }
    }
}
