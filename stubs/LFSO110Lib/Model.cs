// Stand-in for the vendor's repository server client library (LFSO110Lib): the in-memory repository
// server behind it. Loaded once per process from an XML seed (LFSO_REPOSITORY, else repository.xml beside
// this assembly); entries, pages, values and sessions made at run time live here until the process ends.
namespace LFSO110Lib
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml;

    /// <summary>
    /// Builds the whole repository model lazily: the first read of LfStore.Servers, under the Sync
    /// lock, has LfSeed turn the XML seed into servers, repositories, trustees, volumes, fields,
    /// templates, tags, stamps and an entry tree. Shortcut targets are resolved only after the
    /// complete tree exists. Access checks use only deny-lists, tested on an entry and every folder
    /// above it, so anything not denied is allowed. Failures come back as COMExceptions whose
    /// HRESULTs LfError builds from repository or client error codes, in place of errors from a
    /// networked server.
    /// </summary>
    internal static class LfError
    {
        internal const int EntryNotFound = 9001, AlreadyExists = 9002, Io = 9004, VolumeNotFound = 9006, BadAuth = 9010,
            AccountLocked = 9011, TrusteeNotFound = 9012, AccessDenied = 9013, EntryLocked = 9014, TemplateNotFound = 9015,
            FieldNotFound = 9016, BadValue = 9017, RepositoryNotFound = 9018, InvalidName = 9019, OutOfRange = 9020,
            PageNotFound = 9021, InvalidSession = 9037, ObjectLocked = 9045, InvalidColumn = 9050, AnnotationNotFound = 9060,
            MissingRequired = 9066, ConditionNotSatisfied = 9072, PasswordChangeForbidden = 9074, PasswordExpired = 9075,
            TagNotFound = 9077, Syntax = 9084, StampNotFound = 9096, PasswordReused = 9113, KeyPairNotFound = 9121,
            LocOutOfRange = 9134, PasswordContainsName = 9157, PasswordTooShort = 9158, InvalidDate = 9161, InvalidOperation = 9000;

        internal const int NoServer = 6505, ConnectFailed = 6525, NotConnected = 7013, SessionLost = 790;

        /// <summary>Repository (Cr) error: HRESULT 0xC0040000 + code.</summary>
        internal static COMException Cr(int code, string message)
        {
            return new COMException(message, unchecked((int)(0xC0040000 + code)));
        }

        /// <summary>Client-side error (LFSO/LFRO range): HRESULT 0x80040000 + code.</summary>
        internal static COMException So(int code, string message)
        {
            return new COMException(message, unchecked((int)(0x80040000 + code)));
        }

        internal static int HResult(int crCode)
        {
            return unchecked((int)(0xC0040000 + crCode));
        }
    }

    internal sealed class LfServer
    {
        internal string Name, LfdsAddress, LfdsRealm;
        internal bool Tls;
        internal List<LfRepository> Repositories = new List<LfRepository>();
    }

    /// <summary>Rights denied to trustees ("*" is everyone); anything not denied is allowed.</summary>
    internal sealed class LfAcl
    {
        internal List<KeyValuePair<string, Access_Right>> Denied = new List<KeyValuePair<string, Access_Right>>();

        internal bool Allows(LfUser user, Access_Right right)
        {
            foreach (var d in Denied)
            {
                if (d.Value == right && (d.Key == "*" || user.IsNamed(d.Key) || user.Groups.Any(g => Same(g, d.Key))))
                    return false;
            }
            return true;
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    internal class LfTrustee
    {
        internal int Id;
        internal string Name, Sid;
        internal Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal bool IsNamed(string name) { return LfAcl.Same(Name, name); }
    }

    internal sealed class LfUser : LfTrustee
    {
        internal string Password, Account, Locale;
        internal bool Windows, Disabled, LoginAllowed = true, Admin;
        internal List<string> Groups = new List<string>();
        internal HashSet<Feature_Right> Features = new HashSet<Feature_Right>();
        internal DateTime? PasswordExpires, LastLogin, LastLogout;
    }

    internal sealed class LfGroup : LfTrustee { }

    internal sealed class LfVolume
    {
        internal int Id;
        internal string Name;
        internal Volume_Listing_Type Type;
        internal LfAcl Acl = new LfAcl();
    }

    internal sealed class LfField
    {
        internal int Id, Size;
        internal string Name, Regex, RegexError;
        internal Field_Type Type;
        internal bool Required, MultiValued;
        internal object Default;
        internal List<string> Items = new List<string>();
        internal LfAcl Acl = new LfAcl();
    }

    internal sealed class LfRule
    {
        internal LfField Field;
        internal List<LfField> Parents = new List<LfField>();
        internal bool ValueRequired;
        internal List<string[]> Rows = new List<string[]>();
    }

    internal sealed class LfTemplate
    {
        internal int Id;
        internal string Name;
        internal List<LfField> Fields = new List<LfField>();
        internal HashSet<int> RequiredFields = new HashSet<int>();
        internal Dictionary<int, int> FieldGroups = new Dictionary<int, int>();
        internal Dictionary<int, string> GroupNames = new Dictionary<int, string>();
        internal List<LfRule> Rules = new List<LfRule>();
    }

    internal sealed class LfTag
    {
        internal int Id;
        internal string Name, Description;
        internal bool Secure;
        internal List<string> Trustees = new List<string>();

        internal bool AuthorizedFor(LfUser user)
        {
            return !Secure || Trustees.Any(t => t == "*" || user.IsNamed(t) || user.Groups.Any(g => LfAcl.Same(g, t)));
        }
    }

    internal sealed class LfLinkType
    {
        internal int Id;
        internal string Source, Target;
    }

    internal sealed class LfStamp
    {
        internal int Id;
        internal string Name, Data1 = string.Empty;
        internal byte[] Data;
    }

    internal enum LfKind { Folder, Document, Shortcut }

    internal sealed class LfVersion
    {
        internal string Comment;
    }

    internal sealed class LfSignature
    {
        internal string Thumbprint, Type, ImageMimeType, Reason;
        internal byte[] Value, Image;
    }

    internal sealed class LfPage
    {
        internal byte[] Image;
        internal string Text;
        internal List<int[]> Words = new List<int[]>();
        internal List<LFAnnotationBase> Annotations = new List<LFAnnotationBase>();
    }

    /// <summary>A folder, document or shortcut of a repository.</summary>
    internal sealed class LfNode
    {
        internal LfRepository Repository;
        internal int Id;
        internal Guid Guid = Guid.NewGuid();
        internal string Name, Comment;
        internal LfKind Kind;
        internal LfNode Parent, Target;
        internal List<LfNode> Children = new List<LfNode>();
        internal LfVolume Volume;
        internal LfTemplate Template;
        internal Dictionary<int, object[]> Values = new Dictionary<int, object[]>();
        internal List<KeyValuePair<LfTag, string>> Tags = new List<KeyValuePair<LfTag, string>>();
        internal List<LfPage> Pages = new List<LfPage>();
        internal LfAcl Acl = new LfAcl();
        internal LFConnectionClass LockOwner;
        internal bool Versioned, Deleted;
        internal List<LfVersion> Versions = new List<LfVersion>();
        internal List<LfSignature> Signatures = new List<LfSignature>();

        internal string FullPath
        {
            get { return Parent == null ? "\\" : (Parent.Parent == null ? "" : Parent.FullPath) + "\\" + Name; }
        }

        internal bool IsLocked { get { return LockOwner != null && !LockOwner.Terminated; } }

        /// <summary>True when the user holds the right here and on every folder above.</summary>
        internal bool Allows(LfUser user, Access_Right right)
        {
            for (LfNode n = this; n != null; n = n.Parent)
            {
                if (!n.Acl.Allows(user, right))
                    return false;
            }
            return true;
        }

        internal LfVolume EffectiveVolume()
        {
            for (LfNode n = this; n != null; n = n.Parent)
            {
                if (n.Volume != null)
                    return n.Volume;
            }
            return Repository.DefaultVolume;
        }

        internal bool VersioningInherited()
        {
            for (LfNode n = Parent; n != null; n = n.Parent)
            {
                if (n.Versioned)
                    return true;
            }
            return false;
        }
    }

    internal sealed class LfRepository
    {
        internal LfServer Server;
        internal string Name;
        internal List<LfUser> Users = new List<LfUser>();
        internal List<LfGroup> Groups = new List<LfGroup>();
        internal List<LfVolume> Volumes = new List<LfVolume>();
        internal List<LfField> Fields = new List<LfField>();
        internal List<LfTemplate> Templates = new List<LfTemplate>();
        internal List<LfTag> Tags = new List<LfTag>();
        internal List<LfLinkType> LinkTypes = new List<LfLinkType>();
        internal List<LfStamp> Stamps = new List<LfStamp>();
        internal Dictionary<string, Dictionary<string, string>> CustomProperties = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        internal LfVolume DefaultVolume;
        internal LfNode Root;
        internal Dictionary<int, LfNode> Entries = new Dictionary<int, LfNode>();
        internal int NextEntryId = 1, NextAnnotationId = 1;

        internal LfField FindField(string name) { return Fields.FirstOrDefault(f => LfAcl.Same(f.Name, name)); }
        internal LfTemplate FindTemplate(string name) { return Templates.FirstOrDefault(t => LfAcl.Same(t.Name, name)); }
        internal LfVolume FindVolume(string name) { return Volumes.FirstOrDefault(v => LfAcl.Same(v.Name, name)); }
        internal LfUser FindUser(string name) { return Users.FirstOrDefault(u => u.IsNamed(name)); }

        internal LfField Field(string name)
        {
            LfField f = FindField(name);
            if (f == null)
                throw LfError.Cr(LfError.FieldNotFound, "Template field not found: " + name);
            return f;
        }

        internal LfNode AddNode(LfNode parent, string name, LfKind kind)
        {
            var node = new LfNode { Repository = this, Id = NextEntryId++, Name = name, Kind = kind, Parent = parent };
            if (parent != null)
                parent.Children.Add(node);
            Entries[node.Id] = node;
            return node;
        }

        /// <summary>Walks "\a\b" or "a\b" from the root; empty segments are skipped.</summary>
        internal LfNode Resolve(string path)
        {
            LfNode node = Root;
            foreach (string part in (path ?? string.Empty).Split('\\'))
            {
                if (part.Trim().Length == 0)
                    continue;
                LfNode next = node.Kind == LfKind.Folder ? node.Children.FirstOrDefault(c => LfAcl.Same(c.Name, part.Trim())) : null;
                if (next == null)
                    throw LfError.Cr(LfError.EntryNotFound, "Entry not found: " + path);
                node = next;
            }
            return node;
        }

        internal void Remove(LfNode node)
        {
            foreach (LfNode child in node.Children.ToList())
                Remove(child);
            if (node.Parent != null)
                node.Parent.Children.Remove(node);
            Entries.Remove(node.Id);
            node.Deleted = true;
        }
    }

    /// <summary>The process-wide server state.</summary>
    internal static class LfStore
    {
        internal static readonly object Sync = new object();
        private static List<LfServer> servers;
        internal static readonly Dictionary<Guid, LFConnectionClass> Sessions = new Dictionary<Guid, LFConnectionClass>();
        internal static readonly Dictionary<string, KeyValuePair<string, DateTime>> Tickets = new Dictionary<string, KeyValuePair<string, DateTime>>();
        internal static int NextSessionId = 1;

        internal static List<LfServer> Servers
        {
            get
            {
                lock (Sync)
                {
                    if (servers == null)
                        servers = LfSeed.Load(SeedPath());
                    return servers;
                }
            }
        }

        internal static string SeedPath()
        {
            string path = Environment.GetEnvironmentVariable("LFSO_REPOSITORY");
            if (string.IsNullOrEmpty(path))
                // CodeBase is where the assembly was loaded from, also when test runners shadow-copy it.
                path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(LfStore).Assembly.CodeBase).LocalPath), "repository.xml");
            return path;
        }

        internal static LfServer FindServer(string name)
        {
            LfServer server = Servers.FirstOrDefault(s => LfAcl.Same(s.Name, name));
            if (server == null)
                throw LfError.So(LfError.NoServer, "The repository server '" + name + "' could not be found.");
            return server;
        }
    }

    /// <summary>Reads the seed file (see stubs/repository.xml for the format).</summary>
    internal static class LfSeed
    {
        internal static List<LfServer> Load(string path)
        {
            if (!File.Exists(path))
                throw LfError.So(LfError.NoServer, "Repository seed file not found: " + path);
            var doc = new XmlDocument();
            doc.Load(path);
            var list = new List<LfServer>();
            foreach (XmlElement s in doc.DocumentElement.SelectNodes("server"))
            {
                var server = new LfServer
                {
                    Name = Attr(s, "name"), Tls = Bool(s, "tls"),
                    LfdsAddress = Attr(s, "lfdsAddress", string.Empty), LfdsRealm = Attr(s, "lfdsRealm", string.Empty)
                };
                foreach (XmlElement r in s.SelectNodes("repository"))
                    server.Repositories.Add(LoadRepository(server, r, Path.GetDirectoryName(Path.GetFullPath(path))));
                list.Add(server);
            }
            return list;
        }

        private static LfRepository LoadRepository(LfServer server, XmlElement r, string baseDir)
        {
            var repo = new LfRepository { Server = server, Name = Attr(r, "name") };
            int trusteeId = 1;
            foreach (XmlElement g in r.SelectNodes("group"))
            {
                var group = new LfGroup { Id = trusteeId++, Name = Attr(g, "name") };
                LoadAttributes(group, g);
                repo.Groups.Add(group);
            }
            foreach (XmlElement u in r.SelectNodes("user"))
            {
                var user = new LfUser
                {
                    Id = trusteeId++, Name = Attr(u, "name"), Password = Attr(u, "password", string.Empty), Windows = Bool(u, "windows"),
                    Account = Attr(u, "account", null), Disabled = Bool(u, "disabled"), LoginAllowed = Attr(u, "login", "true") != "false",
                    Admin = Bool(u, "admin"), Locale = Attr(u, "locale", null)
                };
                user.Groups.AddRange(List(u, "groups"));
                foreach (string f in List(u, "features"))
                    user.Features.Add((Feature_Right)Enum.Parse(typeof(Feature_Right), f));
                string days = Attr(u, "passwordExpiresInDays", null);
                if (days != null)
                    user.PasswordExpires = DateTime.Now.AddDays(double.Parse(days, CultureInfo.InvariantCulture));
                LoadAttributes(user, u);
                repo.Users.Add(user);
            }
            foreach (LfTrustee t in repo.Groups.Cast<LfTrustee>().Concat(repo.Users))
                t.Sid = "S-1-5-21-3623811015-3361044348-30300820-" + (1000 + t.Id);

            foreach (XmlElement v in r.SelectNodes("volume"))
            {
                var volume = new LfVolume
                {
                    Id = Int(v, "id"), Name = Attr(v, "name"),
                    Type = (Volume_Listing_Type)Enum.Parse(typeof(Volume_Listing_Type), "VolumeType_" + Attr(v, "type", "Fixed"))
                };
                LoadAcl(volume.Acl, v);
                repo.Volumes.Add(volume);
            }
            repo.DefaultVolume = repo.FindVolume(Attr(r, "defaultVolume", string.Empty)) ?? repo.Volumes.FirstOrDefault();

            foreach (XmlElement f in r.SelectNodes("field"))
            {
                var field = new LfField
                {
                    Id = Int(f, "id"), Name = Attr(f, "name"), Type = (Field_Type)Enum.Parse(typeof(Field_Type), Attr(f, "type", "FTYPE_CHAR")),
                    Size = int.Parse(Attr(f, "size", "0")), Regex = Attr(f, "regex", string.Empty), RegexError = Attr(f, "regexError", string.Empty),
                    Required = Bool(f, "required"), MultiValued = Bool(f, "multiValued"), Default = Attr(f, "default", null)
                };
                foreach (XmlElement item in f.SelectNodes("item"))
                    field.Items.Add(item.InnerText);
                LoadAcl(field.Acl, f);
                LoadProperties(repo, "field", field.Id, f);
                repo.Fields.Add(field);
            }

            foreach (XmlElement t in r.SelectNodes("template"))
            {
                var template = new LfTemplate { Id = Int(t, "id"), Name = Attr(t, "name") };
                foreach (XmlElement child in t.ChildNodes.OfType<XmlElement>())
                {
                    if (child.Name == "field")
                        AddTemplateField(repo, template, child, 0);
                    else if (child.Name == "group")
                    {
                        int groupId = Int(child, "id");
                        template.GroupNames[groupId] = Attr(child, "name");
                        foreach (XmlElement gf in child.SelectNodes("field"))
                            AddTemplateField(repo, template, gf, groupId);
                    }
                }
                foreach (XmlElement ru in t.SelectNodes("rule"))
                {
                    var rule = new LfRule { Field = repo.Field(Attr(ru, "field")), ValueRequired = Bool(ru, "valueRequired") };
                    rule.Parents.AddRange(List(ru, "parents", '|').Select(p => repo.Field(p)));
                    foreach (XmlElement row in ru.SelectNodes("row"))
                        rule.Rows.Add(Attr(row, "values").Split('|'));
                    template.Rules.Add(rule);
                }
                LoadProperties(repo, "template", template.Id, t);
                repo.Templates.Add(template);
            }

            foreach (XmlElement t in r.SelectNodes("tag"))
            {
                var tag = new LfTag { Id = Int(t, "id"), Name = Attr(t, "name"), Description = Attr(t, "description", string.Empty), Secure = Bool(t, "secure") };
                tag.Trustees.AddRange(List(t, "trustees"));
                LoadProperties(repo, "tag", tag.Id, t);
                repo.Tags.Add(tag);
            }
            foreach (XmlElement l in r.SelectNodes("linkType"))
                repo.LinkTypes.Add(new LfLinkType { Id = Int(l, "id"), Source = Attr(l, "source"), Target = Attr(l, "target") });
            foreach (XmlElement st in r.SelectNodes("stamp"))
            {
                repo.Stamps.Add(new LfStamp
                {
                    Id = Int(st, "id"), Name = Attr(st, "name"), Data1 = Attr(st, "data1", string.Empty),
                    Data = Convert.FromBase64String(st.InnerText.Trim())
                });
            }

            repo.Root = repo.AddNode(null, string.Empty, LfKind.Folder);
            LoadEntries(repo, repo.Root, r);
            foreach (XmlElement sc in r.SelectNodes(".//shortcut"))
                Find(repo, sc).Target = repo.Resolve(Attr(sc, "target"));
            return repo;
        }

        private static void AddTemplateField(LfRepository repo, LfTemplate template, XmlElement e, int groupId)
        {
            LfField field = repo.Field(Attr(e, "name"));
            template.Fields.Add(field);
            if (Bool(e, "required"))
                template.RequiredFields.Add(field.Id);
            if (groupId > 0)
                template.FieldGroups[field.Id] = groupId;
        }

        private static void LoadEntries(LfRepository repo, LfNode parent, XmlElement e)
        {
            foreach (XmlElement child in e.ChildNodes.OfType<XmlElement>())
            {
                LfKind kind;
                if (child.Name == "folder") kind = LfKind.Folder;
                else if (child.Name == "document") kind = LfKind.Document;
                else if (child.Name == "shortcut") kind = LfKind.Shortcut;
                else continue;

                LfNode node = repo.AddNode(parent, Attr(child, "name"), kind);
                node.Versioned = Bool(child, "versioned");
                if (child.HasAttribute("volume"))
                    node.Volume = repo.FindVolume(Attr(child, "volume"));
                if (kind == LfKind.Document && node.Volume == null)
                    node.Volume = node.EffectiveVolume();
                if (child.HasAttribute("template"))
                    node.Template = repo.FindTemplate(Attr(child, "template"));
                LoadAcl(node.Acl, child);
                foreach (XmlElement value in child.SelectNodes("value"))
                {
                    LfField field = repo.Field(Attr(value, "field"));
                    node.Values[field.Id] = value.SelectNodes("v").Count > 0
                        ? value.SelectNodes("v").Cast<XmlElement>().Select(v => (object)v.InnerText).ToArray()
                        : new object[] { value.InnerText };
                }
                foreach (XmlElement tag in child.SelectNodes("tag"))
                    node.Tags.Add(new KeyValuePair<LfTag, string>(repo.Tags.First(t => LfAcl.Same(t.Name, Attr(tag, "name"))), tag.InnerText));
                foreach (XmlElement page in child.SelectNodes("page"))
                    node.Pages.Add(new LfPage { Text = Attr(page, "text", null) });
                if (kind == LfKind.Folder)
                    LoadEntries(repo, node, child);
            }
        }

        private static LfNode Find(LfRepository repo, XmlElement e)
        {
            var names = new List<string>();
            for (XmlElement p = e; p.Name != "repository"; p = (XmlElement)p.ParentNode)
                names.Insert(0, Attr(p, "name"));
            return repo.Resolve(string.Join("\\", names));
        }

        private static void LoadAttributes(LfTrustee trustee, XmlElement e)
        {
            foreach (XmlElement a in e.SelectNodes("attribute"))
                trustee.Attributes[Attr(a, "name")] = Attr(a, "value", a.InnerText);
        }

        private static void LoadAcl(LfAcl acl, XmlElement e)
        {
            foreach (XmlElement d in e.SelectNodes("deny"))
            {
                foreach (string right in List(d, "rights"))
                    acl.Denied.Add(new KeyValuePair<string, Access_Right>(Attr(d, "trustee"), (Access_Right)Enum.Parse(typeof(Access_Right), right)));
            }
        }

        private static void LoadProperties(LfRepository repo, string type, int id, XmlElement e)
        {
            foreach (XmlElement p in e.SelectNodes("property"))
            {
                string key = type + ":" + id;
                if (!repo.CustomProperties.ContainsKey(key))
                    repo.CustomProperties[key] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                repo.CustomProperties[key][Attr(p, "name")] = string.Join("\n", p.InnerText.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            }
        }

        private static string Attr(XmlElement e, string name)
        {
            if (!e.HasAttribute(name))
                throw new FormatException("Repository seed: <" + e.Name + "> needs the attribute '" + name + "'.");
            return e.GetAttribute(name);
        }

        private static string Attr(XmlElement e, string name, string fallback)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : fallback;
        }

        private static bool Bool(XmlElement e, string name) { return Attr(e, name, "false") == "true"; }
        private static int Int(XmlElement e, string name) { return int.Parse(Attr(e, name), CultureInfo.InvariantCulture); }

        private static IEnumerable<string> List(XmlElement e, string name, char separator = ',')
        {
            return Attr(e, name, string.Empty).Split(separator).Select(s => s.Trim()).Where(s => s.Length > 0);
        }
    }
}
