/*
 * Keeps name-to-object lookups against the database of one connection, so each volume, template,
 * field, tag or folder name is fetched at most once while it stays cached. Each Lookup method
 * checks its own dictionary, asks the database on a miss, stores the result and returns the stored
 * entry. Folder entries can also be added by AddFolderMapping, which shares folderCache with
 * LookupFolder.
 */
using System.Collections.Generic;


namespace Obnevio.BatchProcessor.ComponentModel.LFSO90
{
    internal class LFSOCache
    {
        /// <summary>
        /// Keys use the default ordinal comparison, so names that differ only by case are fetched
        /// and cached as separate entries.
        /// </summary>
        Dictionary<string, LFSO110Lib.ILFVolume> volumeCache = new Dictionary<string,LFSO110Lib.ILFVolume>();
        Dictionary<string, LFSO110Lib.ILFTemplate> templateCache = new Dictionary<string, LFSO110Lib.ILFTemplate>();
        Dictionary<string, LFSO110Lib.ILFTemplateField> fieldCache = new Dictionary<string, LFSO110Lib.ILFTemplateField>();
        Dictionary<string, LFSO110Lib.ILFFolder> folderCache = new Dictionary<string, LFSO110Lib.ILFFolder>();
        Dictionary<string, LFSO110Lib.ILFTag> tagCache = new Dictionary<string, LFSO110Lib.ILFTag>();
        LFSO110Lib.ILFConnection lfConnection;

        /// <summary>
        /// Empties every dictionary and drops the connection reference when the object is
        /// finalized.
        /// </summary>
        ~LFSOCache()
        {
            volumeCache.Clear();
            templateCache.Clear();
            fieldCache.Clear();
            folderCache.Clear();
            tagCache.Clear();
            lfConnection = null;
        }

        public LFSOCache(LFSO110Lib.ILFConnection conn)
        {
            // The connection is only stored here; every lookup later casts its Database to
            // ILFDatabase to query by name.
            lfConnection = conn;
        }

        public LFSO110Lib.ILFVolume LookupVolume(string volumeName)
        {
            if (!volumeCache.ContainsKey(volumeName))
            {
                LFSO110Lib.ILFVolume volumeObject = ((LFSO110Lib.ILFDatabase)lfConnection.Database).GetVolumeByName(volumeName);
                // The result is stored as the database returned it, so later calls with this name
                // reuse that value without another query.
                volumeCache[volumeName] = volumeObject;
            }
            return volumeCache[volumeName];
        }

        public LFSO110Lib.ILFTemplate LookupTemplate(string templateName)
        {
            // First, check that the template exists
            if (!templateCache.ContainsKey(templateName))
            {
                LFSO110Lib.ILFTemplate templateObject = ((LFSO110Lib.ILFDatabase)lfConnection.Database).GetTemplateByName(templateName);
                templateCache[templateName] = templateObject;
            }
            return templateCache[templateName];
        }

        public LFSO110Lib.ILFTag LookupTag(string tagName)
        {
            // First, check that the tag exists
            if (!tagCache.ContainsKey(tagName))
            {
                LFSO110Lib.ILFTag tagObject = ((LFSO110Lib.ILFDatabase)lfConnection.Database).GetTagByName(tagName);
                tagCache[tagName] = tagObject;
            }
            return tagCache[tagName];
        }

        public LFSO110Lib.ILFTemplateField LookupField(string fieldName)
        {
            // First, check that the field exists
            if (!fieldCache.ContainsKey(fieldName))
            {
                LFSO110Lib.ILFTemplateField fieldObject = ((LFSO110Lib.ILFDatabase)lfConnection.Database).GetTemplateFieldByName(fieldName);
                fieldCache[fieldName] = fieldObject;
            }
            return fieldCache[fieldName];
        }
        public LFSO110Lib.ILFFolder LookupFolder(string folderName)
        {
            // First, check that the folder exists
            if (!folderCache.ContainsKey(folderName))
            {
                // The as cast yields null when the entry at this path is not a folder; that case
                // is returned without caching, so the next call queries again.
                LFSO110Lib.ILFFolder folderObject = ((LFSO110Lib.ILFDatabase)lfConnection.Database).GetEntryByPath(folderName) as LFSO110Lib.ILFFolder;
                if (folderObject == null)
                    return null;
                folderCache[folderName] = folderObject;
            }
            

            return folderCache[folderName];
        }

        public void AddFolderMapping(string folderName, LFSO110Lib.ILFFolder folder)
        {
            // If we have a folder name which has no tokens, we can cache it safely without having to resolve it for
            // each file.  Resolution could be expensive if we had to resolve it for each document.
            if (Obnevio.TokenParser.RetrieveTokens(folderName).Count == 0)
            {
                // Overwrites any earlier entry for this name, so later LookupFolder calls return
                // this folder instead of querying by path; names with one or more tokens are left
                // out.
                folderCache[folderName] = folder;
            }
        }
    }
}
