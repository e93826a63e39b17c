// Stand-in for the vendor's repository server client library (LFSO110Lib): sessions (sign-in with a
// password, the Windows account or a ticket; clone from a serialized session; terminate), tickets from
// SAML assertions, and users and groups with attributes and password change.
namespace LFSO110Lib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml;

    /// <summary>
    /// A session. Set ApplicationName, Shared, Secure and then Token, or UserName and Password, or
    /// neither (Windows account), and call Create.
    /// </summary>
    [ProgId("LFSO110.Connection")]
    public class LFConnectionClass : LFConnection
    {
        private const int PasswordWarningDays = 14;
        private const string SerializedPrefix = "LFSO110-SESSION;";

        internal LfRepository Repo;
        internal LfUser User;
        internal LFDatabaseClass Db;
        internal bool Terminated;
        private int id;
        private Guid guid;
        private string applicationName, userName, password, token;
        private DateTime loginTime, lastActivity;
        private LFLocaleClass locale;

        public string ApplicationName { get { return applicationName; } set { applicationName = value; } }
        public string ApplicationID { get; set; }
        public bool Secure { get; set; }
        public bool Shared { get; set; }
        public string Token { get { return token; } set { token = value; } }
        public string Password { set { password = value; } }
        public int EntryCacheExpiration { get; set; }
        public int MinimumServerVersion { get; set; }

        public string UserName
        {
            get { return User != null ? User.Name : userName; }
            set { userName = value; }
        }

        /// <summary>Throws when the session was never created or has been terminated.</summary>
        internal void Check()
        {
            if (Db == null)
                throw LfError.So(LfError.NotConnected, "The connection has not been created.");
            if (Terminated)
                throw LfError.So(LfError.SessionLost, "The session has been terminated.");
            lastActivity = DateTime.Now;
        }

        /// <summary>Signs in to the repository; the database object then belongs to this session.</summary>
        public void Create(LFDatabase Database)
        {
            LFDatabaseClass db = Database as LFDatabaseClass;
            if (db == null)
                throw new ArgumentNullException("Database");
            if (Db != null && !Terminated)
                throw LfError.Cr(LfError.InvalidOperation, "The connection is already created.");
            if (Secure && !db.Repo.Server.Tls)
                throw LfError.So(LfError.ConnectFailed, "The repository server does not accept TLS connections.");

            LfUser user;
            lock (LfStore.Sync)
                user = Authenticate(db.Repo);
            if (user.Disabled)
                throw LfError.Cr(LfError.AccountLocked, "The account is locked.");
            if (!user.LoginAllowed)
                throw LfError.Cr(LfError.AccessDenied, "Access denied to repository " + db.Repo.Name + ".");
            if (user.PasswordExpires.HasValue && user.PasswordExpires.Value <= DateTime.Now)
                throw LfError.Cr(LfError.PasswordExpired, "The password has expired.");

            Open(db.Repo, user, db.Conn == null ? db : null);
        }

        private LfUser Authenticate(LfRepository repo)
        {
            LfUser user = null;
            if (!string.IsNullOrEmpty(token))
            {
                KeyValuePair<string, DateTime> ticket;
                if (LfStore.Tickets.TryGetValue(token, out ticket) && ticket.Value > DateTime.Now)
                    user = repo.FindUser(ticket.Key);
                LfStore.Tickets.Remove(token);
            }
            else if (!string.IsNullOrEmpty(userName))
            {
                user = repo.FindUser(userName);
                if (user != null && (user.Windows || user.Password != (password ?? string.Empty)))
                    user = null;
            }
            else
            {
                user = repo.Users.FirstOrDefault(u => u.Windows && (u.Account == null || LfAcl.Same(u.Account, Environment.UserName)));
            }
            if (user == null)
                throw LfError.Cr(LfError.BadAuth, "Invalid user name or password.");
            return user;
        }

        private void Open(LfRepository repo, LfUser user, LFDatabaseClass db)
        {
            lock (LfStore.Sync)
            {
                Repo = repo;
                User = user;
                Terminated = false;
                id = LfStore.NextSessionId++;
                guid = Guid.NewGuid();
                loginTime = lastActivity = DateTime.Now;
                user.LastLogin = loginTime;
                Db = db ?? new LFDatabaseClass(repo, this, Secure);
                Db.Conn = this;
                LfStore.Sessions[guid] = this;
            }
        }

        /// <summary>Ends the session and releases its locks.</summary>
        public void Terminate()
        {
            if (Db == null || Terminated)
                return;
            lock (LfStore.Sync)
            {
                Terminated = true;
                User.LastLogout = DateTime.Now;
                foreach (LfNode node in Repo.Entries.Values.Where(n => n.LockOwner == this))
                    node.LockOwner = null;
                LfStore.Sessions.Remove(guid);
            }
        }

        public bool IsTerminated { get { return Terminated; } }
        public bool get_IsTerminatedEx(bool Poll) { return Terminated; }
        public LFDatabase Database { get { return Db; } }
        public string DatabaseName { get { Check(); return Repo.Name; } }
        public int ID { get { return id; } }
        public string GUID { get { Check(); return guid.ToString("B"); } }
        public DateTime LoginTime { get { return loginTime; } }
        public DateTime LastActivity { get { return lastActivity; } }
        public object LastLogin { get { Check(); return User.LastLogin; } }
        public object LastLogout { get { Check(); return User.LastLogout; } }
        public string SID { get { Check(); return User.Sid; } }
        public int UserID { get { Check(); return User.Id; } }
        public object Trustee { get { Check(); return new LFUserClass(User, this); } }
        public string OSUserName { get { return Environment.UserName; } }
        /// <summary>
        /// This stub always reports the loopback address, whatever host the session actually comes
        /// from.
        /// </summary>
        public string HostAddress { get { Check(); return "127.0.0.1"; } }
        public bool IsServerSession { get { return false; } }

        public LFLocale Locale
        {
            get
            {
                Check();
                return locale ?? (locale = new LFLocaleClass(User.Locale, null));
            }
        }

        /// <summary>True when the password expires within the warning period.</summary>
        public bool CheckPasswordExpiration()
        {
            return CheckPasswordWarning() >= 0;
        }

        /// <summary>Days until the password expires when within the warning period, else -1.</summary>
        public int CheckPasswordWarning()
        {
            Check();
            if (!User.PasswordExpires.HasValue)
                return -1;
            int days = (int)Math.Floor((User.PasswordExpires.Value - DateTime.Now).TotalDays);
            return days <= PasswordWarningDays ? Math.Max(days, 0) : -1;
        }

        public ILFCollection GetAuthorizedTags()
        {
            Check();
            return new LFCollectionClass(Repo.Tags.Where(t => t.AuthorizedFor(User)).Select(t => new LFTagClass(t)).ToList());
        }

        public LFGroupNameCollection GetGroupNames()
        {
            Check();
            return new LFGroupNameCollectionClass(User.Groups);
        }

        public bool get_HasFeatureRight(Feature_Right Right)
        {
            Check();
            return User.Features.Contains(Right);
        }

        public void Update()
        {
            Check();
        }

        public void FlushEntryCache()
        {
            Check();
        }

        /// <summary>Opaque token of this live session, accepted by CloneFromSerializedConnection.</summary>
        public object SerializedConnection { get { return SerializedConnectionString; } }

        public string SerializedConnectionString
        {
            get
            {
                Check();
                return SerializedPrefix + "server=" + Repo.Server.Name + ";repository=" + Repo.Name + ";session=" + guid.ToString("N");
            }
        }

        public string get_SerializedConnectionStringEx(double dblEarliestVersion)
        {
            return SerializedConnectionString;
        }

        /// <summary>A new session of the same user on the same repository; the source must be alive.</summary>
        public void CloneFromSerializedConnectionString(string connectionString)
        {
            LFConnectionClass source = null;
            string session = (connectionString ?? string.Empty).Split(';').Select(p => p.Trim())
                .Where(p => p.StartsWith("session=", StringComparison.Ordinal)).Select(p => p.Substring(8)).FirstOrDefault();
            Guid g;
            if (!(connectionString ?? string.Empty).StartsWith(SerializedPrefix, StringComparison.Ordinal) || !Guid.TryParse(session, out g))
                throw LfError.Cr(LfError.InvalidSession, "Not a serialized session.");
            lock (LfStore.Sync)
            {
                if (!LfStore.Sessions.TryGetValue(g, out source))
                    throw LfError.So(LfError.SessionLost, "The serialized session is no longer alive.");
            }
            CloneFrom(source);
        }

        public void CloneFromSerializedConnection(object SourceConnection)
        {
            LFConnectionClass source = SourceConnection as LFConnectionClass;
            if (source != null)
                CloneFrom(source);
            else
                CloneFromSerializedConnectionString(SourceConnection as string);
        }

        public void Clone(LFConnection SourceConnection)
        {
            CloneFrom((LFConnectionClass)SourceConnection);
        }

        private void CloneFrom(LFConnectionClass source)
        {
            source.Check();
            Secure = source.Secure;
            Shared = source.Shared;
            if (string.IsNullOrEmpty(applicationName))
                applicationName = source.applicationName;
            Open(source.Repo, source.User, null);
        }

        /// <summary>
        /// Connect and the members below it throw NotSupportedException in this stub, whereas the
        /// real library carries them out.
        /// </summary>
        public void Connect(LFDatabase Database) { throw new NotSupportedException(); }
        public LFCertificateInfo CertificateInfo { get { throw new NotSupportedException(); } }
        public ILFCollection GetAvailableAuditReasons(Audit_Event EventType) { throw new NotSupportedException(); }
        public ILFCollection GetBackgroundTasks() { throw new NotSupportedException(); }
        public Array GetDelegatedAccessToken(DateTime expiration, int maxUses, int privmask, bool ReadOnly) { throw new NotSupportedException(); }
        public LFGroupWatermarks GetEffectiveWatermarks() { throw new NotSupportedException(); }
        public License_Type LicenseType { get { throw new NotSupportedException(); } }
        public long Pimpl { get { throw new NotSupportedException(); } }
        public Trustee_Type TrusteeType { get { throw new NotSupportedException(); } }
        public bool get_HasPrivilege(Privilege Priv) { throw new NotSupportedException(); }
        public bool get_IsEventClassAudited(Audit_Event_Class EventClass) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Turns a SAML assertion naming a repository user into a one-use ticket for ILFConnection.Token.
    /// Accepted form: saml:Assertion / saml:Subject / saml:NameID (SAML 2.0 assertion namespace).
    /// </summary>
    [ProgId("LFSO110.TicketFactory")]
    public class LFTicketFactoryClass
    {
        private const string SamlNamespace = "urn:oasis:names:tc:SAML:2.0:assertion";

        public string GetTicketFromSamlAssertion(string samlAssertion)
        {
            string user = null;
            try
            {
                var doc = new XmlDocument();
                using (var reader = XmlReader.Create(new System.IO.StringReader(samlAssertion ?? string.Empty), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                    doc.Load(reader);
                var ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("saml", SamlNamespace);
                XmlElement root = doc.DocumentElement;
                XmlNodeList ids = root.SelectNodes("/saml:Assertion/saml:Subject/saml:NameID", ns);
                if (ids.Count == 1)
                    user = ids[0].InnerText.Trim();
            }
            catch (XmlException)
            {
            }

            lock (LfStore.Sync)
            {
                if (string.IsNullOrEmpty(user) || !LfStore.Servers.SelectMany(s => s.Repositories).Any(r => r.FindUser(user) != null))
                    throw LfError.Cr(LfError.BadAuth, "The SAML assertion was not accepted.");
                string ticket = Guid.NewGuid().ToString("N");
                LfStore.Tickets[ticket] = new KeyValuePair<string, DateTime>(user, DateTime.Now.AddMinutes(5));
                return ticket;
            }
        }
    }

    public class LFGroupNameCollectionClass : LFGroupNameCollection
    {
        private readonly List<string> names;

        internal LFGroupNameCollectionClass(IEnumerable<string> names) { this.names = names.ToList(); }

        public IEnumerator GetEnumerator() { return names.GetEnumerator(); }
    }

    /// <summary>Working copy of a trustee's attributes; the trustee's Update saves it.</summary>
    public class LFTrusteeAttributesClass : ILFTrusteeAttributes
    {
        internal readonly Dictionary<string, string> Values;
        internal bool Changed;

        internal LFTrusteeAttributesClass(Dictionary<string, string> values)
        {
            Values = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
        }

        public string get_Value(string name)
        {
            string value;
            return Values.TryGetValue(name, out value) ? value : null;
        }

        public void set_Value(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                throw LfError.Cr(LfError.InvalidName, "An attribute needs a name.");
            if (value == null)
                Values.Remove(name);
            else
                Values[name] = value;
            Changed = true;
        }

        public IEnumerator GetEnumerator() { return Values.Keys.ToList().GetEnumerator(); }
    }

    public abstract class LFTrusteeBase : ILFTrustee
    {
        internal readonly LfTrustee Def;
        internal readonly LFConnectionClass Conn;
        private LFTrusteeAttributesClass attributes;

        internal LFTrusteeBase(LfTrustee def, LFConnectionClass conn)
        {
            Def = def;
            Conn = conn;
        }

        public ILFTrusteeAttributes Attributes
        {
            get { return attributes ?? (attributes = new LFTrusteeAttributesClass(Def.Attributes)); }
        }

        /// <summary>Users may change their own account; anything else needs an administrator.</summary>
        internal void CheckMayChange()
        {
            Conn.Check();
            if (!Conn.User.Admin && Conn.User != Def)
                throw LfError.Cr(LfError.AccessDenied, "Access denied to trustee " + Def.Name + ".");
        }

        public virtual void Update()
        {
            if (attributes != null && attributes.Changed)
            {
                CheckMayChange();
                lock (LfStore.Sync)
                    Def.Attributes = new Dictionary<string, string>(attributes.Values, StringComparer.OrdinalIgnoreCase);
                attributes.Changed = false;
            }
        }
    }

    public class LFUserClass : LFTrusteeBase, ILFUser
    {
        private string oldPassword, newPassword;

        internal LFUserClass(LfUser def, LFConnectionClass conn) : base(def, conn) { }

        private LfUser User { get { return (LfUser)Def; } }

        /// <summary>Checked and saved by Update.</summary>
        public void set_AccountPassword(string oldPassword, string newPassword)
        {
            this.oldPassword = oldPassword ?? string.Empty;
            this.newPassword = newPassword ?? string.Empty;
        }

        public override void Update()
        {
            if (newPassword != null)
            {
                CheckMayChange();
                if (User.Windows)
                    throw LfError.Cr(LfError.PasswordChangeForbidden, "Windows accounts cannot change their password here.");
                if (oldPassword != User.Password)
                    throw LfError.Cr(LfError.BadAuth, "The old password is not correct.");
                if (newPassword.Length == 0)
                    throw LfError.Cr(LfError.PasswordTooShort, "The new password is too short.");
                if (newPassword == oldPassword)
                    throw LfError.Cr(LfError.PasswordReused, "The new password must differ from the old one.");
                if (newPassword.IndexOf(User.Name, StringComparison.OrdinalIgnoreCase) >= 0)
                    throw LfError.Cr(LfError.PasswordContainsName, "The new password must not contain the user name.");
                lock (LfStore.Sync)
                {
                    User.Password = newPassword;
                    User.PasswordExpires = DateTime.Now.AddDays(90);
                }
                oldPassword = newPassword = null;
            }
            base.Update();
        }
    }

    public class LFGroupClass : LFTrusteeBase, ILFGroup
    {
        internal LFGroupClass(LfGroup def, LFConnectionClass conn) : base(def, conn) { }
    }
}
