using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using LFSO110Lib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO90
{
    /// <summary>
    /// Utility class for working with the LFSO entry objects.
    /// </summary>
    static class EntryHelper
    {
        // Lock for populating the folder path locks dictionary
        static object folderPathDictionaryLock = new object();
        // A lock for each folder path being created
        static Dictionary<string, object> folderPathLocks = new Dictionary<string, object>();

        const char Separator = '\\';
        const int EntryNotFoundError = 9001;

        #region Methods
        /// <summary>
        /// Retrieves the entry denoted by the specified path.
        /// </summary>
        /// <param name="connection">The connection on which to retrieve the element.</param>
        /// <param name="path">The path to the entry.</param>
        /// <returns>The entry found at the path.</returns>
        public static ILFEntry GetEntryByPath(Lfso90Connection connection, string path)
        {
            return GetEntryByPath(connection, path, true);
        }

        /// <summary>
        /// Retrieves the entry denoted by the specified path.
        /// </summary>
        /// <param name="connection">The connection on which to retrieve the element.</param>
        /// <param name="path">The path to the entry.</param>
        /// <param name="throwOnNotFound">If <i>true</i> an exception is thrown when the entry does not exist; otherwise <i>null</i> is returned.</param>
        /// <returns>The entry found at the path.</returns>
        public static ILFEntry GetEntryByPath(Lfso90Connection connection, string path, bool throwOnNotFound)
        {
            ILFEntry entry = null;
            ILFDatabase database = connection.DatabaseCast<ILFDatabase>();
            path = NormalizePath(path);
            try
            {
                // A path equal to the database name denotes the root folder, which is read
                // directly rather than looked up by path.
                if (path.CompareTo(database.Name) == 0)
                {
                    entry = (ILFEntry)database.RootFolder;
                }
                else
                {
                    // Strips the database name and the separator after it, e.g. "Repo\A\B" becomes
                    // "A\B", because the lookup expects a path relative to the database.
                    if (path.StartsWith(database.Name + Separator))
                        path = path.Remove(0, database.Name.Length + 1);
                    entry = (ILFEntry)database.GetEntryByPath(path);
                }
            }
            catch (COMException ex)
            {
                bool rethrow = true;
                if (LFSOException.IsLFSOException(ex))
                {
                    LFSOException lfsoException = new LFSOException(ex);
                    // Only error 9001 (entry not found) can be swallowed, and only when
                    // throwOnNotFound is false; every other COM or LFSO error is rethrown.
                    rethrow = !(lfsoException.ErrorCode == EntryNotFoundError) || throwOnNotFound;
                    if (!rethrow && !throwOnNotFound)
                        entry = null;
                }
                if (rethrow)
                    throw;
            }
            return entry;
        }

        /// <summary>
        /// Creates a new, unsaved entry object of the given type.
        /// </summary>
        /// <param name="type">The type of entry to create.</param>
        /// <returns>The new entry object.</returns>
        public static ILFEntry CreateNewEntry(Entry_Type type)
        {
            switch (type)
            {
                case Entry_Type.ET_DOCUMENT:
                    return new LFDocumentClass();
                case Entry_Type.ET_SHORTCUT:
                    return new LFShortcutClass();
                case Entry_Type.ET_FOLDER:
                    return new LFFolderClass();
                default:
                    // Only documents, shortcuts and folders can be created; any other type throws.
                    throw ER.NewInvalidOperationException(200, new object[] { type });
            }
        }

        /// <summary>
        /// Creates the folder path if it does not already exist.
        /// </summary>
        /// <param name="connection">The connection on which this method will attempt to create the folder.</param>
        /// <param name="path">The path of the folder.</param>
        /// <returns>
        /// The LFSO90 instance of ILFFolder.
        /// </returns>
        public static ILFFolder CreatePath(Lfso90Connection connection, string path)
        {
            return CreatePath(connection, path, null);
        }

        /// <summary>
        /// Creates the folder path if it does not already exist.
        /// </summary>
        /// <param name="connection">The connection on which this method will attempt to create the folder.</param>
        /// <param name="path">The path of the folder.</param>
        /// <param name="services">Services used during the creation of the path</param>
        /// <returns>
        /// The LFSO90 instance of ILFFolder.
        /// </returns>
        public static ILFFolder CreatePath(Lfso90Connection connection, string path, IServiceProvider services)
        {
            ILFEntry entry = null;
            ILFFolder parentFolder = null;
            ILFDatabase database = connection.DatabaseCast<ILFDatabase>();

            // Taken from the raw path before normalizing; GetLastPartofPath copes with a trailing
            // separator itself.
            string lastPath = GetLastPartofPath(path);
            path = NormalizePath(path);
            // The path is made absolute with the database name so that the recursion on the parent
            // ends at the database name, which resolves to the root folder.
            if (path != database.Name && !path.StartsWith(database.Name + Separator))
                path = string.Format("{0}{1}{2}", database.Name, Separator, path);
            entry = GetEntryByPath(connection, path, false);
            if (entry != null)
            {
                // A shortcut to a folder is followed. A shortcut to anything else makes the new
                // folder go under the shortcut's parent instead of recursing up the path.
                if (entry.IsShortcut)
                {
                    ILFShortcut shortcut = entry as ILFShortcut;
                    // The shortcut does not point to a folder, so create a folder under the parent folder of the shortcut
                    if (shortcut.EntryReferencedType != Entry_Type.ET_FOLDER)
                    {
                        parentFolder = shortcut.ParentFolder;
                        entry = null;
                    }
                    else
                        entry = shortcut.EntryReferenced as ILFEntry;
                }
                else if (entry.EntryType != Entry_Type.ET_FOLDER) // It's not a folder; we can't create a folder here
                    entry = null;
            }

            ILFFolder folder = entry as ILFFolder;
            if (folder != null)
                return folder;

            // Recursion climbs one level per call until an existing folder is found, then each
            // missing level is created on the way back down.
            if (parentFolder == null)
            {
                //Get the top most parent path that exists, then create the child paths
                string parentPath = NormalizePath(GetParentPath(path)).Trim();
                parentFolder = CreatePath(connection, parentPath, services);
            }

            if (parentFolder != null)
            {
                LFFolder lfFolder = (LFFolder)CreateNewEntry(Entry_Type.ET_FOLDER);
                (lfFolder as ILFFolder).Create(lastPath, parentFolder as LFFolder, true/*autoname*/);
                (lfFolder as ILFFolder).UnlockObject();
                return lfFolder;
            }
            else
                throw ER.NewConnectionException(
                                                210,
                                                new object[] { path, connection.Repository.Name }
                                               );
        }

        private static string NormalizePath(string path)
        {
            StringBuilder builder = new StringBuilder(path);
            bool skip = false;
            // Walks from the end and drops a separator when the one after it was also a separator,
            // so runs collapse to one, e.g. "A\\\B" becomes "A\B".
            for (int i = (builder.Length - 1); i >= 0; --i)
            {
                bool sep = (builder[i] == Separator);
                if (sep && skip)
                    builder.Remove(i, 1); // must remove one char because of extra slash
                else
                    skip = sep;
            }
            // A single trailing separator is removed, e.g. "A\B\" becomes "A\B".
            if (builder.Length > 0 && builder[builder.Length - 1] == Separator)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString().Trim();
        }

        private static string GetLastPartofPath(string path)
        {
            int slash = path.LastIndexOf(Separator);
            if (slash == -1)
            {
                return path; // Provided path was simple...
            }
            // With a trailing separator the search moves to the previous one, so "A\B\" yields
            // "B\" before trimming, and the trim drops that separator.
            if (slash == (path.Length - 1))
            { // The slash was the last character in the chain
                slash = path.LastIndexOf(Separator, slash - 1);
                if (slash == -1)
                    return path; // There were multiple slashes in the path, but the result is still the entire path...
            }

            // For the proper segment
            string folderName = path.Substring(slash + 1);
            // If the string is completely empty OR the string consisted of nothing by slashes...
            if (folderName.Length == 0 || folderName.Replace(Separator.ToString(), string.Empty).Length == 0)
            {
                // Return root.
                return "\\";
            }
            else {
                // Otherwise return the string (remove any errant whitespace)
                return folderName.TrimEnd(Separator).Trim();
            }
        }

        private static string GetParentPath(string path)
        {
            int slash = path.LastIndexOf(Separator);
            if (slash == -1)
            { // No parents have been provided
                // A path with no separator is returned unchanged as its own parent.
                return path;
            }
            if (slash == (path.Length - 1))
            { // The slash was the last character in the chain
                slash = path.LastIndexOf(Separator, slash - 1);
                if (slash == -1)
                    return path; // There were multiple slashes in the path, but the result is still the entire path...
            }
            // Parent is the prefix
            string folderName = path.Substring(0, slash);
            // If the string is completely empty OR the string consisted of nothing by slashes...
            if (folderName.Length == 0 || folderName.Replace(Separator.ToString(), string.Empty).Length == 0)
            {
                // Return root.
                return "\\";
            }
            else
            {
                // Otherwise return the string (remove any errant whitespace)
                return folderName.Trim();
            }
        }
        #endregion Methods

        /// <summary>
        /// Tries to retrieve an entry by its id.
        /// </summary>
        /// <returns><i>true</i> if the entry was found; otherwise <i>false</i>.</returns>
        public static bool TryGetEntryById(ILFDatabase database, int entryId, out ILFEntry entry)
        {
            if (database == null)
                throw ER.NewArgumentNullException("database");
            if (entryId <= 0)
                throw ER.NewArgumentOutOfRangeException("entryId", entryId, Properties.Resources.EntryIdOutOfRange);

            entry = null;
            try
            {
                entry = (ILFEntry)database.GetEntryByID(entryId);
                return true;
            }
            catch (COMException ex)
            {
                // Not found gives false; any other error is rethrown.
                if (LFSOException.IsLFSOException(ex) && new LFSOException(ex).ErrorCode == EntryNotFoundError)
                    return false;
                throw;
            }
        }

        /// <summary>
        /// Tries to retrieve an entry by its GUID.
        /// </summary>
        /// <returns><i>true</i> if the entry was found; otherwise <i>false</i>.</returns>
        public static bool TryGetEntryByGuid(ILFDatabase database, Guid entryGuid, out ILFEntry entry)
        {
            if (database == null)
                throw ER.NewArgumentNullException("database");

            entry = null;
            try
            {
                // The GUID is passed in its default string form.
                entry = (ILFEntry)database.GetEntryByGUID(entryGuid.ToString());
                return true;
            }
            catch (COMException ex)
            {
                if (LFSOException.IsLFSOException(ex) && new LFSOException(ex).ErrorCode == EntryNotFoundError)
                    return false;
                throw;
            }
        }

        /// <summary>
        /// Tries to retrieve an entry by its full path.
        /// </summary>
        /// <returns><i>true</i> if the entry was found; otherwise <i>false</i>.</returns>
        public static bool TryGetEntryByPath(ILFDatabase database, string fullPath, out ILFEntry entry)
        {
            if (database == null)
                throw ER.NewArgumentNullException("database");
            if (fullPath == null)
                throw ER.NewArgumentNullException("fullPath");

            entry = null;
            try
            {
                // The path is used as given, without normalizing or stripping the database name as
                // GetEntryByPath does.
                entry = (ILFEntry)database.GetEntryByPath(fullPath);
                return true;
            }
            catch (COMException ex)
            {
                if (LFSOException.IsLFSOException(ex) && new LFSOException(ex).ErrorCode == EntryNotFoundError)
                    return false;
                throw;
            }
        }

        /// <returns>
        /// The LFSO90 representation of the created folder.
        /// </returns>
        public static ILFFolder CreateFolder(ILFFolder iLFFolder, string name, bool autoRename)
        {
            return CreateFolder(iLFFolder, name, autoRename, false);
        }

        /// <returns>
        /// The LFSO90 representation of the created folder.
        /// </returns>
        public static ILFFolder CreateFolder(ILFFolder iLFFolder, string name, bool autoRename, bool outerCheck)
        {
            if (iLFFolder == null)
                throw ER.NewArgumentNullException("iLFFolder");
            if (string.IsNullOrEmpty(name))
                throw ER.NewArgumentNullException("name");

            // Verify that another thread hasn't created this folder while we were enqueuing
            var parentFullPath = iLFFolder.FullPath;
            string folderFullPath;
            // Avoids a doubled separator when the parent path already ends in one, e.g. a root
            // ending in a backslash plus "A" gives one backslash before "A", not two. The key must
            // match the form used by other threads for the same folder.
            if (parentFullPath.EndsWith(Separator.ToString()))
                folderFullPath = iLFFolder.FullPath + name;
            else
                folderFullPath = iLFFolder.FullPath + Separator + name;

            // Optional check before taking any lock, so an existing folder is returned without
            // touching the shared dictionary. The check inside the lock still runs if this one
            // finds nothing.
            if(outerCheck)
            {
                if (EntryHelper.TryGetEntryByPath(iLFFolder.Database as ILFDatabase, folderFullPath, out ILFEntry lfEntry))
                {
                    // If the found entry was a shortcut, we want to get the EntryReferenced
                    if (lfEntry is ILFShortcut lfShortcut)
                        lfEntry = lfShortcut.EntryReferenced as ILFEntry;

                    // If it's a folder, return it
                    if (lfEntry.EntryType == Entry_Type.ET_FOLDER)
                        return lfEntry as ILFFolder;
                }
            }

            // Getting the folder path lock needs to be synchronized
            object folderPathLock = null;
            // The dictionary is shared by all threads, so looking up or adding a path's lock
            // object must happen under this lock to give every racing thread the same object.
            lock (folderPathDictionaryLock)
            {
                if (folderPathLocks.ContainsKey(folderFullPath))
                    folderPathLock = folderPathLocks[folderFullPath];
                else
                {
                    folderPathLock = new object();
                    folderPathLocks.Add(folderFullPath, folderPathLock);
                }
            }

            // Per-path lock: threads creating different folders run in parallel, while threads
            // racing on the same full path serialize here. The existence check inside the lock
            // means only the first thread creates the folder and later ones find it.
            lock (folderPathLock)
            {
                // Re-check under the path lock: another thread may have created the folder between
                // the outer check and acquiring the lock. A shortcut to a folder counts as the
                // folder.
                if (EntryHelper.TryGetEntryByPath(iLFFolder.Database as ILFDatabase, folderFullPath, out ILFEntry lfEntry))
                {
                    // If the found entry was a shortcut, we want to get the EntryReferenced
                    if (lfEntry is ILFShortcut lfShortcut)
                        lfEntry = lfShortcut.EntryReferenced as ILFEntry;

                    // If it's a folder, return it
                    if (lfEntry.EntryType == Entry_Type.ET_FOLDER)
                    {
                        // remove the path lock
                        lock (folderPathDictionaryLock)
                        {
                            // The entry is removed once the folder exists, so the dictionary does
                            // not grow with every path ever created. A thread that already holds
                            // the old lock object still finishes correctly, because it re-checks
                            // the repository before creating.
                            folderPathLocks.Remove(folderFullPath);
                        }

                        return lfEntry as ILFFolder;
                    }
                }

                ILFFolder newFolder = (ILFFolder)CreateNewEntry(Entry_Type.ET_FOLDER);
                newFolder.Create(name, iLFFolder as LFFolder, autoRename);

                // The created folder is unlocked here, as in CreatePath.
                newFolder.UnlockObject();

                // remove the path lock
                lock (folderPathDictionaryLock)
                {
                    folderPathLocks.Remove(folderFullPath);
                }

                return newFolder;
            }
        }
    }
}
