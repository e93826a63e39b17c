// Stand-in for the vendor's repository server client library (LFSO110Lib): folders, documents and
// shortcuts (create, look up, lock, delete, version comments), their tags, and volumes, tags, link types
// and public stamps with the current user's rights.
namespace LFSO110Lib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    public class LFEffectiveRightsClass : LFEffectiveRights
    {
        private readonly Func<Access_Right, bool> test;

        internal LFEffectiveRightsClass(Func<Access_Right, bool> test) { this.test = test; }

        public bool get_HasRight(Access_Right right) { return test(right); }
    }

    /// <summary>Handle of a folder, document or shortcut seen through one session.</summary>
    public abstract class LFEntryBase
    {
        private static readonly char[] InvalidNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        internal LfNode Node;
        internal LFConnectionClass Conn;

        internal static ILFEntry Wrap(LfNode node, LFConnectionClass conn)
        {
            LFEntryBase entry;
            if (node.Kind == LfKind.Folder) entry = new LFFolderClass();
            else if (node.Kind == LfKind.Document) entry = new LFDocumentClass();
            else entry = new LFShortcutClass();
            entry.Node = node;
            entry.Conn = conn;
            return (ILFEntry)entry;
        }

        internal static LfNode NodeOf(object entry)
        {
            LFEntryBase e = entry as LFEntryBase;
            if (e == null || e.Node == null)
                throw new ArgumentNullException("entry", "A created repository entry is needed.");
            return e.Node;
        }

        internal static Entry_Type TypeOf(LfNode node)
        {
            return node.Kind == LfKind.Folder ? Entry_Type.ET_FOLDER : node.Kind == LfKind.Document ? Entry_Type.ET_DOCUMENT : Entry_Type.LF_ENTRY_SHORTCUT;
        }

        /// <summary>The entry, checked to exist on a live session.</summary>
        internal LfNode Live
        {
            get
            {
                if (Node == null)
                    throw LfError.Cr(LfError.InvalidOperation, "The entry has not been created.");
                Conn.Check();
                if (Node.Deleted)
                    throw LfError.Cr(LfError.EntryNotFound, "The entry has been deleted.");
                return Node;
            }
        }

        internal void CheckAlive()
        {
            GC.KeepAlive(Live);
        }

        /// <summary>Throws unless this session may change the entry now.</summary>
        internal LfNode Writable()
        {
            LfNode node = Live;
            if (node.IsLocked && node.LockOwner != Conn)
                throw LfError.Cr(LfError.ObjectLocked, "The entry is locked by another session: " + node.FullPath);
            if (!node.Allows(Conn.User, Access_Right.FAR_WRITE))
                throw LfError.Cr(LfError.AccessDenied, "Access denied: " + node.FullPath);
            return node;
        }

        internal void CreateEntry(string name, object parentFolder, LfKind kind, LfVolume volume, bool autoRename)
        {
            if (Node != null)
                throw LfError.Cr(LfError.InvalidOperation, "The entry has already been created.");
            LFEntryBase parent = parentFolder as LFEntryBase;
            if (parent == null || parent.Node == null)
                throw new ArgumentNullException("parentFolder");
            LFConnectionClass conn = parent.Conn;
            LfNode folder = parent.Live;
            if (!folder.Allows(conn.User, Access_Right.FAR_WRITE))
                throw LfError.Cr(LfError.AccessDenied, "Access denied: " + folder.FullPath);
            if (folder.Kind != LfKind.Folder)
                throw LfError.Cr(LfError.InvalidOperation, "The parent is not a folder: " + folder.FullPath);
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0 || name.IndexOfAny(InvalidNameChars) >= 0)
                throw LfError.Cr(LfError.InvalidName, "Invalid entry name: '" + name + "'");
            LfVolume target = kind == LfKind.Document ? volume ?? folder.EffectiveVolume() : null;
            if (target != null && !target.Acl.Allows(conn.User, Access_Right.FAR_WRITE))
                throw LfError.Cr(LfError.AccessDenied, "Access denied to volume " + target.Name);

            lock (LfStore.Sync)
            {
                string unique = name;
                for (int i = 2; folder.Children.Any(c => LfAcl.Same(c.Name, unique)); i++)
                {
                    if (!autoRename)
                        throw LfError.Cr(LfError.AlreadyExists, "An entry with this name already exists: " + name);
                    unique = name + " (" + i + ")";
                }
                LfNode node = folder.Repository.AddNode(folder, unique, kind);
                node.LockOwner = conn;
                node.Volume = target;
                node.Versioned = kind == LfKind.Document && node.VersioningInherited();
                Node = node;
                Conn = conn;
            }
        }

        public int ID { get { return Live.Id; } }
        public string Name { get { return Live.Name; } }
        public string FullPath { get { return Live.FullPath; } }
        public Entry_Type EntryType { get { return TypeOf(Live); } }
        public bool IsShortcut { get { return Live.Kind == LfKind.Shortcut; } }
        public bool IsLocked { get { return Live.IsLocked; } }
        public ILFTagData TagData { get { return new LFTagDataClass(this); } }

        public ILFEffectiveRights EffectiveRights
        {
            get
            {
                LfNode node = Live;
                LfUser user = Conn.User;
                return new LFEffectiveRightsClass(r => node.Allows(user, r));
            }
        }

        /// <summary>Locks the entry for this session; 9045 while another session holds it.</summary>
        public void LockObject(Lock_Type lockType)
        {
            // lockType is ignored in this stub: every lock is one exclusive lock held by this
            // session, whereas the real library honours the requested lock type.
            LfNode node = Writable();
            lock (LfStore.Sync)
                node.LockOwner = Conn;
        }

        /// <summary>Releases this session's lock; a lock of another live session stays.</summary>
        public void UnlockObject()
        {
            LfNode node = Live;
            lock (LfStore.Sync)
            {
                if (node.IsLocked && node.LockOwner != Conn)
                    throw LfError.Cr(LfError.EntryLocked, "The entry is locked by another session: " + node.FullPath);
                node.LockOwner = null;
            }
        }

        internal ILFFieldData FieldDataOf() { return new LFFieldDataClass(Live, Conn); }

        internal ILFTemplate TemplateOf()
        {
            LfNode node = Live;
            return node.Template == null ? null : new LFTemplateClass(node.Template, Conn.Db);
        }

        internal LFFolder ParentOf()
        {
            LfNode node = Live;
            return node.Parent == null ? null : (LFFolder)Wrap(node.Parent, Conn);
        }
    }

    [ProgId("LFSO110.Folder")]
    public class LFFolderClass : LFEntryBase, LFFolder, ILFHasTemplate
    {
        /// <summary>The new folder stays locked by this session until UnlockObject.</summary>
        public void Create(string name, LFFolder parentFolder, bool autoRename)
        {
            CreateEntry(name, parentFolder, LfKind.Folder, null, autoRename);
        }

        public ILFVolume DefaultVolume
        {
            get
            {
                LfNode node = Live;
                return node.Volume == null ? null : new LFVolumeClass(node.Volume, Conn);
            }
        }

        public LFDatabase Database { get { Conn.Check(); return Conn.Db; } }
        public ILFFieldData FieldData { get { return FieldDataOf(); } }
        public ILFTemplate Template { get { return TemplateOf(); } }

        internal IEnumerable<LFFolderClass> SubFolders()
        {
            LfNode node = Live;
            lock (LfStore.Sync)
                return node.Children.Where(c => c.Kind == LfKind.Folder).OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(c => (LFFolderClass)Wrap(c, Conn)).ToList();
        }
    }

    [ProgId("LFSO110.Document")]
    public partial class LFDocumentClass : LFEntryBase, LFDocument
    {
        private string comment;

        /// <summary>
        /// Creates the document in the folder, on the given volume or else the folder's. It stays locked
        /// by this session until Dispose.
        /// </summary>
        public void Create(string name, LFFolder parentFolder, LFVolume volume, bool autoRename)
        {
            LFVolumeClass vol = volume as LFVolumeClass;
            CreateEntry(name, parentFolder, LfKind.Document, vol == null ? null : vol.Def, autoRename);
        }

        public ILFFieldData FieldData { get { return FieldDataOf(); } }
        public ILFTemplate Template { get { return TemplateOf(); } }
        public ILFDocumentPages Pages { get { return new LFDocumentPagesClass(this); } }
        public ILFVersionControlInfo VersionControlInfo { get { return new LFVersionControlInfoClass(Live); } }

        public ILFVolume Volume
        {
            get
            {
                LfNode node = Live;
                return node.Volume == null ? null : new LFVolumeClass(node.Volume, Conn);
            }
        }

        /// <summary>Saved by Update; on a versioned document it is the new version's comment.</summary>
        public string Comment { set { comment = value; } }

        public void Update()
        {
            LfNode node = Writable();
            lock (LfStore.Sync)
            {
                if (comment != null)
                {
                    node.Comment = comment;
                    if (node.Versioned)
                        node.Versions.Add(new LfVersion { Comment = comment });
                }
            }
            comment = null;
        }

        public void Delete()
        {
            LfNode node = Writable();
            lock (LfStore.Sync)
                node.Repository.Remove(node);
        }

        /// <summary>Ends the use of the document: this session's lock is released.</summary>
        public void Dispose()
        {
            lock (LfStore.Sync)
            {
                if (Node != null && Node.LockOwner == Conn)
                    Node.LockOwner = null;
            }
        }
    }

    [ProgId("LFSO110.Shortcut")]
    public class LFShortcutClass : LFEntryBase, LFShortcut
    {
        public ILFEntry EntryReferenced
        {
            get
            {
                LfNode node = Live;
                if (node.Target == null || node.Target.Deleted)
                    throw LfError.Cr(LfError.EntryNotFound, "The shortcut's target no longer exists.");
                return Wrap(node.Target, Conn);
            }
        }

        public Entry_Type EntryReferencedType { get { return TypeOf(((LFEntryBase)EntryReferenced).Node); } }
        public LFFolder ParentFolder { get { return ParentOf(); } }
    }

    public class LFVersionControlInfoClass : ILFVersionControlInfo
    {
        private readonly LfNode node;
        internal LFVersionControlInfoClass(LfNode node) { this.node = node; }
        public bool IsVersionControlled { get { return node.Versioned; } }
    }

    public class LFVolumeClass : LFVolume
    {
        internal readonly LfVolume Def;
        private readonly LFConnectionClass conn;

        internal LFVolumeClass(LfVolume def, LFConnectionClass conn)
        {
            Def = def;
            this.conn = conn;
        }

        public int ID { get { return Def.Id; } }
        public string Name { get { return Def.Name; } }

        public ILFEffectiveRights EffectiveRights
        {
            get
            {
                conn.Check();
                LfUser user = conn.User;
                return new LFEffectiveRightsClass(r => Def.Acl.Allows(user, r));
            }
        }
    }

    public class LFTagClass : LFTag
    {
        internal readonly LfTag Def;
        internal LFTagClass(LfTag def) { Def = def; }
        public int ID { get { return Def.Id; } }
        public string Name { get { return Def.Name; } }
        public string Description { get { return Def.Description; } }
        public bool IsSecure { get { return Def.Secure; } }
    }

    /// <summary>Working copy of an entry's tags and notes; Update saves it.</summary>
    public class LFTagDataClass : ILFTagData
    {
        private readonly LFEntryBase entry;
        private readonly List<KeyValuePair<LfTag, string>> tags;

        internal LFTagDataClass(LFEntryBase entry)
        {
            this.entry = entry;
            lock (LfStore.Sync)
                tags = entry.Live.Tags.ToList();
        }

        private int IndexOf(LFTag tag, bool mustExist)
        {
            LFTagClass t = tag as LFTagClass;
            if (t == null)
                throw new ArgumentNullException("tag");
            int index = tags.FindIndex(p => p.Key.Id == t.ID);
            if (index < 0 && mustExist)
                throw LfError.Cr(LfError.TagNotFound, "The entry does not carry the tag " + t.Name);
            return index;
        }

        public int Count { get { return tags.Count; } }

        public LFTag get_Item(int index)
        {
            if (index < 1 || index > tags.Count)
                throw LfError.Cr(LfError.OutOfRange, "Index out of range: " + index);
            return new LFTagClass(tags[index - 1].Key);
        }

        public string get_Notes(LFTag tag) { return tags[IndexOf(tag, true)].Value ?? string.Empty; }

        public void set_Notes(LFTag tag, string notes)
        {
            int i = IndexOf(tag, true);
            tags[i] = new KeyValuePair<LfTag, string>(tags[i].Key, notes);
        }

        public void AddTag(LFTag tag, string notes)
        {
            int i = IndexOf(tag, false);
            var pair = new KeyValuePair<LfTag, string>(((LFTagClass)tag).Def, notes);
            if (i < 0)
                tags.Add(pair);
            else
                tags[i] = pair;
        }

        public void RemoveTag(LFTag tag) { tags.RemoveAt(IndexOf(tag, true)); }

        /// <summary>Every tag added must be one the user may apply.</summary>
        public void Update()
        {
            LfNode node = entry.Writable();
            foreach (var pair in tags)
            {
                if (!node.Tags.Any(p => p.Key == pair.Key) && !pair.Key.AuthorizedFor(entry.Conn.User))
                    throw LfError.Cr(LfError.AccessDenied, "The user may not apply the tag " + pair.Key.Name);
            }
            lock (LfStore.Sync)
                node.Tags = tags.ToList();
        }

        public IEnumerator GetEnumerator() { return tags.Select(p => new LFTagClass(p.Key)).ToList().GetEnumerator(); }
    }

    public class LFLinkTypeClass : ILFLinkType
    {
        private readonly LfLinkType def;
        internal LFLinkTypeClass(LfLinkType def) { this.def = def; }
        public int ID { get { return def.Id; } }
        public string SourceName { get { return def.Source; } }
        public string TargetName { get { return def.Target; } }
    }

    public class LFCommonStampClass : LFCommonStamp
    {
        private readonly LfStamp def;
        internal LFCommonStampClass(LfStamp def) { this.def = def; }
        public int ID { get { return def.Id; } }
        public string Name { get { return def.Name; } }
        public object Data { get { return (byte[])def.Data.Clone(); } }
        public string Data1 { get { return def.Data1; } }
    }
}
