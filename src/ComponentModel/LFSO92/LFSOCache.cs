using LFSO110Lib;
using System.Collections.Generic;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Represents an in-memory cache for LFSO92 connections.
    /// </summary>
    internal class LFSOCache
    {
        /// <summary>
        /// A mapping of volume names to ILFVolume objects.
        /// </summary>
        Dictionary<string, ILFVolume> volumeCache = new Dictionary<string, ILFVolume>();
        /// <summary>
        /// A mapping of template names to ILFTemplate objects.
        /// </summary>
        Dictionary<string, ILFTemplate> templateCache = new Dictionary<string, ILFTemplate>();
        /// <summary>
        /// A mapping of field names to ILFTemplateField objects.
        /// </summary>
        Dictionary<string, ILFTemplateField> fieldCache = new Dictionary<string, ILFTemplateField>();
        /// <summary>
        /// A mapping of folder paths to ILFFolder objects.
        /// </summary>
        Dictionary<string, ILFFolder> folderCache = new Dictionary<string, ILFFolder>();
        /// <summary>
        /// A mapping of tag paths to ILFTag objects.
        /// </summary>
        Dictionary<string, ILFTag> tagCache = new Dictionary<string, ILFTag>();
        /// <summary>
        /// A mapping of thumbprints to LFSigningKeyPair objects.
        /// </summary>
        Dictionary<string, LFSigningKeyPair> certCache = new Dictionary<string, LFSigningKeyPair>();
        private ILFConnection lfConnection;

        /// <summary>
        /// Constructs a new LFSOCache with the given connection.
        /// </summary>
        /// <param name="conn">A ILFConnection object to use for operations.</param>
        public LFSOCache(ILFConnection conn)
        {
            // Every lookup goes through this connection's database, so the cached objects belong
            // to it.
            this.lfConnection = conn;
        }

        /// <summary>
        /// Destructs the LFSOCache object.
        /// </summary>
        ~LFSOCache()
        {
            // This runs on the finalizer thread and drops the references to the cached objects and
            // the connection.
            this.volumeCache.Clear();
            this.templateCache.Clear();
            this.fieldCache.Clear();
            this.folderCache.Clear();
            this.tagCache.Clear();
            this.certCache.Clear();
            this.lfConnection = null;
        }

        /// <summary>
        /// Gets the connection stored in this cache object.
        /// </summary>
        /// <returns>An LFSO connection.</returns>
        public ILFConnection GetConnection()
        {
            return this.lfConnection;
        }

        /// <summary>
        /// Gets the volume with the given volume.
        /// </summary>
        /// <param name="volumeName">The volume name to look up.</param>
        /// <returns>An ILFVolume object.</returns>
        public ILFVolume LookupVolume(string volumeName)
        {
            // Whatever the database returns is stored, including null, so each name reaches the
            // database at most once. Keys are case-sensitive, so "Vol" and "vol" are separate
            // entries.
            if (!volumeCache.ContainsKey(volumeName))
            {
                ILFVolume val = GetConnection().Database.GetVolumeByName(volumeName);
                volumeCache[volumeName] = val;
            }
            return volumeCache[volumeName];
        }

        /// <summary>
        /// Gets the template with the given name.
        /// </summary>
        /// <param name="templateName">The template name to look up.</param>
        /// <returns>An ILFTemplate object</returns>
        public ILFTemplate LookupTemplate(string templateName)
        {
            if (!templateCache.ContainsKey(templateName))
            {
                ILFTemplate val = GetConnection().Database.GetTemplateByName(templateName);
                templateCache[templateName] = val;
            }
            return templateCache[templateName];
        }

        /// <summary>
        /// Gets the tag in the given tag path (e.g. parent\tag).
        /// </summary>
        /// <param name="tagName">The tag path to look up.</param>
        /// <returns>An ILFTag object.</returns>
        public ILFTag LookupTag(string tagName)
        {
            if (!tagCache.ContainsKey(tagName))
            {
                ILFTag val = GetConnection().Database.GetTagByName(tagName);
                tagCache[tagName] = val;
            }
            return tagCache[tagName];
        }

        /// <summary>
        /// Gets the given ILFTemplateField object.
        /// </summary>
        /// <param name="fieldName">The field name to look up.</param>
        /// <returns>An ILFTemplateField object.</returns>
        public ILFTemplateField LookupField(string fieldName)
        {
            if (!fieldCache.ContainsKey(fieldName))
            {
                ILFTemplateField val = GetConnection().Database.GetTemplateFieldByName(fieldName);
                fieldCache[fieldName] = val;
            }
            return fieldCache[fieldName];
        }

        /// <summary>
        /// Given a folder path, returns the associated ILFFolder object.
        /// </summary>
        /// <param name="folderName">The folder path to look up. (e.g. \Parent\Folder).</param>
        /// <returns>An ILFFolder object.</returns>
        public ILFFolder LookupFolder(string folderName)
        {
            // Unlike the other lookups, a path that is not a folder is not cached. It is looked up
            // again next time, for example after the folder has been created.
            if (!folderCache.ContainsKey(folderName))
            {
                ILFFolder val = GetConnection().Database.GetEntryByPath(folderName) as ILFFolder;
                if (val == null)
                {
                    return null;
                }
                folderCache[folderName] = val;
            }
            return folderCache[folderName];
        }

        /// <summary>
        /// Gets the LFSigningKeyPair with the given thumbprint.
        /// </summary>
        /// <param name="thumbprint">The thumbprint.</param>
        /// <returns>An LFSigningKeyPair object.</returns>
        public LFSigningKeyPair GetKeyPair(string thumbprint)
        {
            // The key pair is loaded once per thumbprint from the store named "MY", and later
            // calls reuse it.
            if (!certCache.TryGetValue(thumbprint, out LFSigningKeyPair keyPair))
            {
                keyPair = new LFSigningKeyPairFactoryClass().GetSigningKeyPair("LFLoadKeyFromStore", new object[] { "Thumbprint", thumbprint, "StoreName", "MY" });
                certCache[thumbprint] = keyPair;
            }
            return keyPair;
        }

        /// <summary>
        /// Used to map in-memory folder path to ILFFolder objects.
        /// </summary>
        /// <param name="folderName">The name of the folder to map.</param>
        /// <param name="folder">The LFSO folder to map to.</param>
        public void AddFolderMapping(string folderName, ILFFolder folder)
        {
            // Only names without tokens are stored. A name that contains tokens is ignored without
            // error.
            if (TokenParser.RetrieveTokens(folderName).Count == 0)
            {
                folderCache[folderName] = folder;
            }
        }

        private static byte[] GetCertificateData(string thumbprint)
        {
            var store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            try
            {
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                var certs = store.Certificates.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint, thumbprint, true);
                if (certs != null && certs.Count > 0)
                {
                    System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
                    foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 c in certs)
                    {
                        if (c.HasPrivateKey)
                        {
                            cert = c;
                            break;
                        }
                    }
                    if (cert != null)
                    {
                        return cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.SerializedCert);
                    }
                }
            }
            finally
            {
                store.Close();
            }
            return null;
        }
    }
}
