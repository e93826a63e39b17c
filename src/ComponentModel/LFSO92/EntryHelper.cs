/* ****************************************************************************
 * EntryHelper:
 * 
 * This helper class is for handling ILFEntry related functions. You can call
 * these helper functions directly by simply passing a connection object and 
 * a full path. 
 * ***************************************************************************/

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using LFSO110Lib;
using Obnevio.BatchProcessor.Utils;
using Obnevio.BatchProcessor.Properties;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    //=========================================================================
    // Class EntryHelper 
    //=========================================================================
    internal static class EntryHelper
    {

        // Fields
        private const char Separator = '\\';
        private const int EntryNotFoundError = 9001;

        // Methods

        /// <summary>
        /// Gets an ILFEntry object by the path.
        /// </summary>
        /// <param name="connection">Current LFConnection object.</param>
        /// <param name="path">The full path.</param>
        /// <returns>An ILFEntry object.</returns>
        public static ILFEntry GetEntryByPath(Lfso92Connection connection, string path)
        {
            //Call main overloaded function
            return GetEntryByPath(connection, path, true);
        }

        /// <summary>
        /// Gets an ILFEntry object by the path.
        /// </summary>
        /// <param name="connection">Current LFConnection object.</param>
        /// <param name="path">The full path.</param>
        /// <param name="throwOnNotFound">When false, an entry that is not found yields a null object reference.</param>
        /// <returns>An ILFEntry object.</returns>
        public static ILFEntry GetEntryByPath(Lfso92Connection connection, string path, bool throwOnNotFound)
        {
            ILFEntry entry = null;
            ILFDatabase database = connection.DatabaseCast<ILFDatabase>();
            path = NormalizePath(path);
            try
            {
                //Check if the path is the root path and take the root folder
                if (path.CompareTo(database.Name) == 0)
                {
                    entry = database.RootFolder;
                }
                //or get the entry with the database name removed
                else
                {
                    //Chech if the path includes the database name
                    if (path.StartsWith(database.Name + Separator))
                    {
                        //Remove the database name and the following '\' 
                        path = path.Remove(0, database.Name.Length + 1);
                    }
                    entry = database.GetEntryByPath(path);
                }
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                bool throwException = true;
                if (LFSOException.IsLFSOException(ce))
                {
                    LFSOException lfsoException = new LFSOException(ce);
                    // Only error 9001 counts as "not found"; any other COM failure, LFSO or not,
                    // is rethrown.
                    throwException = !(lfsoException.ErrorCode == EntryNotFoundError) || throwOnNotFound;
                    // With throwOnNotFound true a missing entry still rethrows, so null comes back
                    // only when the caller asked for it.
                    if (!throwException && !throwOnNotFound)
                    {
                        entry = null; // No error. Entry just doesn't exists.
                    }
                }

                if (throwException)
                {
                    // A bare throw keeps the original COM stack trace.
                    throw ;
                }
            }
            return entry;
        }

        /// <summary>
        /// Creates an object of type ILFEntry from a type of Entry_Type
        /// </summary>
        /// <param name="type">ObneVio.RepositoryAccess.Entry_Type</param>
        /// <returns>LFSO110.ILFDocument, ILFEntry, ILFFolder or IltShortcut</returns>
        public static ILFEntry CreateNewEntry(Entry_Type type)
        {
            switch (type)
            {
                case Entry_Type.LF_ENTRY_DOCUMENT:
                    return new LFDocument();

                case Entry_Type.LF_ENTRY_SHORTCUT:
                    return new LFShortcut();

                case Entry_Type.LF_ENTRY_FOLDER:
                    return new LFFolder();
            }
            throw ER.NewInvalidOperationException(200, type);
        }

        /// <summary>
        /// Creates the specified path in Obnevio. Similar to Directory.CreatePath in System.IO, it will check if a given path maps
        /// to an existing entry and if it doesn't that it will try to create it.
        /// </summary>
        /// <param name="connection">The current connection to Obnevio.</param>
        /// <param name="path">The path that should be created eg. repo\folder1\folder2\folder3</param>
        public static ILFFolder CreatePath(Lfso92Connection connection, string path)
        {
            //Call main overloaded function
            return CreatePath(connection, path, null);
        }

        /// <summary>
        /// Creates the specified path in Obnevio. Similar to Directory.CreatePath in System.IO, it will check if a given path maps
        /// to an existing entry and if it doesn't that it will try to create it.
        /// </summary>
        /// <param name="connection">The current connection to Obnevio.</param>
        /// <param name="path">The path that should be created eg. repo\folder1\folder2\folder3</param>
        /// <param name="services">A service interface that providea custom service provider.</param>
        public static ILFFolder CreatePath(Lfso92Connection connection,
                                                   string path,
                                                   IServiceProvider services)
        {
            ILFEntry entry = null;
            ILFFolder parentFolder = null;
            ILFDatabase database = connection.DatabaseCast<ILFDatabase>();

            // Taken from the raw path before normalizing; GetLastPartofPath skips a single
            // trailing '\' on its own, so "repo\a\b\" still yields "b".
            string last = GetLastPartofPath(path);
            path = NormalizePath(path);
            //If path doesn't include database name, include it
            if (path != database.Name && !path.StartsWith(database.Name + Separator))
            {
                // Qualifies relative paths so the recursion below always walks up through the
                // database name, e.g. "a\b" becomes "repo\a\b".
                path = string.Format("{0}{1}{2}", database.Name, Separator, path);
            }

            //Check if this folder exists.
            entry = GetEntryByPath(connection, path, false);

            if (entry != null)
            {
                // A shortcut to a folder counts as the folder itself. A shortcut to anything else
                // leaves the name taken, and its parent is kept so the folder gets created beside
                // it.
                if (entry.IsShortcut)
                {
                    ILFShortcut shortcut = entry as ILFShortcut;
                    if (shortcut.EntryReferencedType != Entry_Type.LF_ENTRY_FOLDER)
                    {
                        // The parent is already known here, so the recursive CreatePath for the
                        // parent path is skipped.
                        parentFolder = shortcut.ParentFolder;
                        entry = null;
                    }
                    else
                    {
                        entry = shortcut.EntryReferenced;
                    }
                }
                else if (entry.EntryType != Entry_Type.LF_ENTRY_FOLDER)
                {
                    entry = null;
                }
            }

            ILFFolder folder = entry as ILFFolder;
            if (folder != null)
            {
                return folder;
            }
            else
            {
                if (parentFolder == null)
                {
                    // Recursion stops when a parent path resolves to an existing folder; the
                    // database name alone resolves to the root folder in GetEntryByPath.
                    string parentPath = NormalizePath(GetParentPath(path)).Trim();
                    parentFolder = CreatePath(connection, parentPath, services);
                }
                if (parentFolder != null)
                {
                    ILFFolder folderLF = new LFFolder();
                    // autoRename is true, so a clash with a non-folder entry gives a renamed
                    // folder rather than an error.
                    folderLF.Create(last, parentFolder as LFFolder, true);
                    folderLF.UnlockObject();
                    return folderLF;
                }
                else
                {
                    throw ER.NewConnectionException(210, path, connection.Repository.Name);
                }
            }
        }

        /// <summary>
        /// Helper function that standarizes the path. Eliminates repeated '\'
        /// makes sure that path doesn't end in '\'
        /// </summary>
        /// <param name="path">The path that should be normalized.</param>
        /// <returns>The normalized path.</returns>
        private static string NormalizePath(string path)
        {
            StringBuilder input = new StringBuilder(path);
            bool flag = false;
            // Walks right to left and drops a '\' whenever the one to its right was also '\', so
            // runs collapse to one: "a\\\b\\" becomes "a\b\" before the trailing '\' is cut.
            for (int index = input.Length - 1; index >= 0; index--)
            {
                bool flag2 = input[index] == '\\';
                if (flag2 && flag)
                {
                    input.Remove(index, 1);
                }
                else
                {
                    flag = flag2;
                }
            }
            // Only one trailing separator is left after the collapse, so a single removal is
            // enough. An empty string passes through unchanged.
            if ((input.Length > 0) && (input[input.Length - 1] == '\\'))
            {
                input.Remove(input.Length - 1, 1);
            }
            return input.ToString().Trim();
        }

        /// <summary>
        /// Receives the new entry path and returns the lastpart. 
        /// </summary>
        /// <param name="path">Current path</param>
        /// <returns>Will return the lastpart without the separator.</returns>
        private static string GetLastPartofPath(string path)
        {
            int sepIndex = path.LastIndexOf(Separator);
            if (sepIndex == -1)
            {
                return path;
            }
            else if (sepIndex == (path.Length - 1))
            {
                // A single trailing '\' is skipped by searching left of it; "a\b\" gives "b\"
                // here.
                sepIndex = path.LastIndexOf(Separator, sepIndex - 1);
                if (sepIndex == -1)
                {
                    return path;
                }
            }
            string lastPathPart = path.Substring(sepIndex + 1);

            // Reached only for input such as "\\", where nothing but separators follows.
            if (lastPathPart.Length == 0 || lastPathPart.Replace(Separator.ToString(), string.Empty).Length == 0)
            {
                return "\\"; //Root;
            }

            return lastPathPart.Trim();
        }

        /// <summary>
        /// Receives the new entry path and returns the parent path. 
        /// </summary>
        /// <param name="path">Current path</param>
        /// <returns>Will return the parent path without the separator.</returns>
        private static string GetParentPath(string path)
        {
            int sepIndex = path.LastIndexOf(Separator);
            if (sepIndex == -1)
            {
                return path;
            }
            else if (sepIndex == (path.Length - 1))
            {
                sepIndex = path.LastIndexOf(Separator, sepIndex - 1);
                if (sepIndex == -1)
                {
                    return path;
                }
            }

            // "repo\a\b" gives "repo\a"; a path with no '\' comes back whole, which is what the
            // caller's recursion then sees.
            string parentPathPart = path.Substring(0, sepIndex);

            if (parentPathPart.Length == 0 || parentPathPart.Replace(Separator.ToString(), string.Empty).Length == 0)
            {
                return "\\"; //Root;
            }

            return parentPathPart.Trim();
        }

        /// <summary>
        /// Tries to get an entry by a given ID
        /// </summary>
        /// <param name="database">Current ILFDatabase object</param>
        /// <param name="entryId">The entry id</param>
        /// <param name="entry">On success the ILFEntry to get</param>
        /// <returns>True if an entry is found, false otherwise</returns>
        public static bool TryGetEntryById(ILFDatabase database, int entryId, out ILFEntry entry)
        {
            if (database == null)
            {
                throw ER.NewArgumentNullException("database");
            }

            if (entryId <= 0)
            {
                // Ids start at 1, so no other id is sent to the server.
                throw ER.NewArgumentOutOfRangeException("entryId", entryId, Resources.EntryIdOutOfRange);
            }

            entry = null;

            try
            {
                entry = database.GetEntryByID(entryId);
                return true;
            }
            catch (COMException ce)
            {
                if (LFSOException.IsLFSOException(ce))
                {
                    LFSOException lfsoException = new LFSOException(ce);
                    if (lfsoException.ErrorCode == EntryNotFoundError)
                    {
                        return false;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Tries to get an entry by its globaly unique identifier.
        /// </summary>
        /// <param name="database">Current ILFDatabase object</param>
        /// <param name="entryGuid">The entry global unique identifier</param>
        /// <param name="entry">On success the ILFEntry to get</param>
        /// <returns>True if an entry is found, false otherwise</returns>
        public static bool TryGetEntryByGuid(ILFDatabase database, Guid entryGuid, out ILFEntry entry)
        {
            if (database == null)
            {
                throw ER.NewArgumentNullException("database");
            }

            entry = null;
            try
            {
                // The Guid goes to the server in its default "D" text form.
                entry = database.GetEntryByGUID(entryGuid.ToString());
                return true;
            }
            catch (COMException ce)
            {
                if (LFSOException.IsLFSOException(ce))
                {
                    LFSOException lfsoException = new LFSOException(ce);
                    if (lfsoException.ErrorCode == EntryNotFoundError)
                    {
                        return false;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Tries to get an entry by its full path.
        /// </summary>
        /// <param name="database">Current ILFDatabase object</param>
        /// <param name="fullPath">The entry full path</param>
        /// <param name="entry">On success the ILFEntry to get</param>
        /// <returns>True if an entry is found, false otherwise</returns>
        public static bool TryGetEntryByPath(ILFDatabase database, string fullPath, out ILFEntry entry)
        {
            if (database == null)
            {
                throw ER.NewArgumentNullException("database");
            }

            if (fullPath == null)
            {
                throw ER.NewArgumentNullException("fullPath");
            }

            entry = null;
            try
            {
                entry = database.GetEntryByPath(fullPath);
                return true;
            }
            catch (COMException ce)
            {
                if (LFSOException.IsLFSOException(ce))
                {
                    LFSOException lfsoException = new LFSOException(ce);
                    if (lfsoException.ErrorCode == EntryNotFoundError)
                    {
                        return false;
                    }
                }
                throw;
            }
        }
        /// <summary>
        /// This function create a new folder by check if folder path already exists.
        /// </summary>
        /// <param name="iLFFolder">ilfFolder object</param>
        /// <param name="name">The name of the folder to create</param>
        /// <param name="autoRename">The parameter of LFFolder.Create</param>
        public static ILFFolder CreateFolder(ILFFolder iLFFolder, string name, bool autoRename)
        {
            return CreateFolder(iLFFolder, name, autoRename, false);
        }


        private static object folderPathDictionaryLock = new object();

        private static Dictionary<string, object> folderPathLocks = new Dictionary<string, object>();

        /// <summary>
        /// This function create a new folder by check if folder path already exists.
        /// </summary>
        /// <param name="iLFFolder">ilfFolder object</param>
        /// <param name="name">The name of the folder to create</param>
        /// <param name="autoRename">The parameter of LFFolder.Create</param>
        /// <param name="outerCheck">Whether or not to check if the folder already exists before entering the lock.</param>
        public static ILFFolder CreateFolder(ILFFolder iLFFolder, string name, bool autoRename, bool outerCheck)
        {
            if (iLFFolder == null)
            {
                throw ER.NewArgumentNullException("iLFFolder");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw ER.NewArgumentNullException("name");
            }

            string newFolderFullPath;
            // The root's FullPath may already end in '\', so no second separator is added.
            if (iLFFolder.FullPath.EndsWith(Separator.ToString()))
            {
                newFolderFullPath = iLFFolder.FullPath + name;
            }
            else
            {
                newFolderFullPath = iLFFolder.FullPath + "\\" + name;
            }


            ILFEntry iLFEntryJobCoverSheet;
            // An optional lock-free lookup that lets the common "already exists" case skip the
            // locking below.
            if (outerCheck && EntryHelper.TryGetEntryByPath(iLFFolder.Database, newFolderFullPath, out iLFEntryJobCoverSheet))
            {
                ILFShortcut ilfShortcut = iLFEntryJobCoverSheet as ILFShortcut;
                if (ilfShortcut != null)
                {
                    // Follows a shortcut to its target; the type check then decides whether that
                    // target may be reused.
                    iLFEntryJobCoverSheet = ilfShortcut.EntryReferenced as ILFEntry;
                }
                if (iLFEntryJobCoverSheet.EntryType == Entry_Type.LF_ENTRY_FOLDER)
                {
                    return iLFEntryJobCoverSheet as ILFFolder;
                }
            }

            object lockObject = null;

            // The dictionary holds one lock object per full path, so threads creating different
            // folders don't wait on each other while two threads on the same path are serialized.
            lock (folderPathDictionaryLock)
            {
                if (folderPathLocks.ContainsKey(newFolderFullPath))
                {
                    lockObject = folderPathLocks[newFolderFullPath];
                }
                else
                {
                    lockObject = new object();
                    folderPathLocks.Add(newFolderFullPath, lockObject);
                }
            }

            lock (lockObject)
            {

                ILFEntry newEntry;
                // Checked again inside the per-path lock, because another thread may have created
                // the folder while this one waited.
                if (EntryHelper.TryGetEntryByPath(iLFFolder.Database, newFolderFullPath, out newEntry))
                {
                    ILFShortcut ilfShortcut = newEntry as ILFShortcut;
                    if (ilfShortcut != null)
                    {
                        newEntry = ilfShortcut.EntryReferenced as ILFEntry;
                    }
                    if (newEntry.EntryType == Entry_Type.LF_ENTRY_FOLDER)
                    {
                        lock (folderPathDictionaryLock)
                        {
                            // The entry is dropped once the folder exists, so the dictionary
                            // doesn't keep growing. A thread that already took this lock object
                            // still finds the folder on its own recheck.
                            folderPathLocks.Remove(newFolderFullPath);
                        }

                        return newEntry as ILFFolder;
                    }
                }

                ILFFolder newLFFolder = EntryHelper.CreateNewEntry(Entry_Type.LF_ENTRY_FOLDER) as ILFFolder;

                newLFFolder.Create(name, iLFFolder as LFFolder, autoRename);
                // The new folder is unlocked as soon as it is created, so other sessions can use
                // it at once.
                newLFFolder.UnlockObject();
                lock (folderPathDictionaryLock)
                {
                    folderPathLocks.Remove(newFolderFullPath);
                }

                return newLFFolder;
            }
        }
    }
}
