/*
 * Wraps a COM repository connection so callers can use it both as the library's own connection
 * interface and as the application's connection and password-change abstractions. Opening goes
 * through ConnectionManager, which is handed CreateConnection as the factory; the wrapper then
 * keeps only the inner COM connection from the result. Most members forward to InternalConnection,
 * which opens the connection on first use from the stored ConnectionInfo, so a closed wrapper
 * reopens itself when touched. Static helpers list the known servers and repositories and cache
 * both lists for the whole process. Validate tests credentials with a separate, short-lived login.
 */
namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Principal;
    using Obnevio.Api.Authentication;
    using Obnevio.BatchProcessor.Utils;
    using Obnevio.DocumentServices;
    using LFSO110Lib;
    using Project;
    using Project.Api;
    using Properties;

    [Serializable]
    internal class Lfso92Connection : IDisposable, ILFConnection, IConnection, IChangePassword
    {
        /// <summary>
        /// Settings used to open the connection. The constructor that takes settings stores a
        /// clone, but Open and the internal constructor keep the caller's instance, so a filled-in
        /// AppName lands on the caller's object.
        /// </summary>
        private ConnectionInfo connectionInformation;

        /// <summary>
        /// Set by Open from whether an inner connection was obtained.
        /// </summary>
        private bool isConnectionOpen;

        /// <summary>
        /// The live COM connection that every pass-through member uses. It stays null until Open,
        /// Create or CloneFromSerializedConnectionString sets it, and Close resets it to null.
        /// </summary>
        private ILFConnection internalConnection;

        /// <summary>
        /// Process-wide cache shared by every instance. It is filled on the first read of Servers
        /// and set back to null after a failed lookup, so the next read tries again.
        /// </summary>
        private static List<string> serverList;

        /// <summary>
        /// Process-wide cache, filled on the first read of Repositories and reused afterwards.
        /// </summary>
        private static List<string> repositoryList;

        private string applicationName;

        /// <summary>
        /// Chooses how Close releases the connection: by the settings' instance id when true, by
        /// the settings themselves otherwise.
        /// </summary>
        private bool terminateOnClose;

        /// <summary>
        /// Database object fetched once from the inner connection and shared by Database,
        /// DatabaseCast and Repository. Dispose clears it; Close does not.
        /// </summary>
        private object cachedDatabase;

        #region Static methods for Server and Database Management
        /// <summary>
        /// On first read, builds the sorted list of server names that the COM application reports,
        /// then serves that cached list.
        /// </summary>
        public static List<string> Servers
        {
            get
            {
                // Once built, the same list instance goes to every caller, so a change one caller
                // makes to it is seen by all.
                if (serverList != null)
                {
                    return serverList;
                }

                serverList = new List<string>();

                try
                {
                    ILFCollection servers;
                    ILFApplication app = new LFApplicationClass();

                    servers = app.GetAllServers(true);
                    if (servers.Count > 0)
                    {
                        foreach (ILFServer server in servers)
                        {
                            serverList.Add(server.Name);
                        }
                    }

                    // Sorting gives callers the names in alphabetical order whatever order the
                    // server collection used.
                    serverList.Sort();
                }
                catch(Exception ex)
                {
                    // On failure the error is shown and the cache is dropped. An empty list that
                    // is not cached is returned, so the next read retries the lookup.
                    BaseProject.ShowErrorMessage(ER.NewException(203, ex, ex.Message));
                    serverList = null;
                    return new List<string>();
                }
                
                return serverList;
            }
        }

        /// <summary>
        /// Returns the text before the first dot, for example "alpha.beta.gamma" gives "alpha".
        /// Null, empty or dotless names are returned unchanged.
        /// </summary>
        public static string RetreiveSimpleServerName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            if(name.Contains("."))
            {
                return name.Split('.')[0];
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// On first read, builds the list of database names that the COM application reports, in
        /// the order given, and serves it from then on.
        /// </summary>
        public static List<string> Repositories
        {
            get
            {
                if (repositoryList != null)
                {
                    return repositoryList;
                }

                repositoryList = new List<string>();

                // Any lookup error is swallowed, and the list is returned with whatever names were
                // added before the error.
                try
                {
                    ILFCollection databases;
                    ILFApplication app = new LFApplicationClass();

                    databases = app.GetAllDatabases(true);
                    if (databases.Count > 0)
                    {
                        foreach (ILFDatabase database in databases)
                        {
                            repositoryList.Add(database.Name);
                        }
                    }
                }
                catch
                {
                }

                return repositoryList;
            }
        }
        #endregion

        #region Static Methods - Internal

        /// <summary>
        /// Lists the repository names that one server reports, reaching the server over TLS when
        /// asked. Any failure yields an empty list instead of an exception.
        /// </summary>
        internal static List<string> GetServerRepositories(string server, bool useTls = false)
        {
            ILFApplication app = new LFApplicationClass();

            try
            {
                ILFServer svr = null;
                if (useTls)
                {
                    svr = app.GetSSLServerByName(server);
                }
                else
                {
                    svr = app.GetServerByName(server);
                }

                ILFCollection repos = svr.GetAllDatabases();
                List<string> repoList = new List<string>();

                if (repos.Count > 0)
                {
                    foreach (ILFDatabase repo in repos)
                    {
                        repoList.Add(repo.Name);
                    }
                }

                return repoList;
            }
            catch (Exception)
            {
            }

            return new List<string>();
        }

        /// <summary>
        /// Determines if a Server supports Obnevio Directory Service
        /// </summary>
        internal static bool SupportsLFDS(string serverName, bool useTls, out string lfdsAddress, out string lfdsRealm)
        {
            ILFApplication app = new LFApplicationClass();

            // Both out values start empty and are filled only when the server reports a non-empty
            // address and a non-empty realm. A failed lookup also returns false.
            lfdsAddress = string.Empty;
            lfdsRealm = string.Empty;

            try
            {
                ILFServer svr = (!useTls) ? app.GetServerByName(serverName) : app.GetSSLServerByName(serverName);

                if (!string.IsNullOrEmpty(svr.LFDSAddress) && !string.IsNullOrEmpty(svr.LFDSRealm))
                {
                    lfdsAddress = svr.LFDSAddress;
                    lfdsRealm = svr.LFDSRealm;

                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;

        }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty ConnectionInfo whose instance id is Guid.Empty. Because settings
        /// are present, InternalConnection tries an open instead of throwing.
        /// </summary>
        public Lfso92Connection()
            : base()
        {
            this.isConnectionOpen = false;
            this.connectionInformation = new ConnectionInfo();
            this.connectionInformation.SetInstanceId(Guid.Empty);
        }

        public Lfso92Connection(ConnectionInfo connectionInformation)
            : this()
        {
            // Null is rejected before the clone. After that, later edits the caller makes to its
            // own object do not reach this connection.
            if (connectionInformation == null)
            {
                throw ER.NewArgumentNullException("connectionInformation");
            }

            this.connectionInformation = (ConnectionInfo)connectionInformation.Clone();
        }

        /// <summary>
        /// Used by CreateConnection to hand back a connection it has built. The settings and COM
        /// connection are stored as given, without cloning or opening.
        /// </summary>
        internal Lfso92Connection(ConnectionInfo info, ILFConnection internalConnection) : this()
        {
            this.connectionInformation = info;
            this.internalConnection = internalConnection;
        }

        #endregion

        /// <summary>
        /// Drops the cached database, then releases the connection through Close.
        /// </summary>
        public void Dispose()
        {
            cachedDatabase = null;
            Close();
        }

        #region Connection Open

        /// <summary>
        /// Factory handed to ConnectionManager. It builds a new COM connection for the given
        /// settings, logs it in to the repository and wraps it together with those settings.
        /// </summary>
        private static IConnection CreateConnection(ConnectionInfo cs)
        {
            LFApplication app = new LFApplicationClass();
            ILFConnection conn = new LFConnectionClass();
            
            conn.ApplicationName = cs.AppName;

            // With no server name, the server is found by matching the repository name among all
            // known databases and written back into cs. If several databases share the name, the
            // last match wins; if none match, Server stays empty.
            if (string.IsNullOrEmpty(cs.Server))
            {
                ILFCollection databases = app.GetAllDatabases(true);
                if (databases.Count > 0)
                {
                    foreach (ILFDatabase database in databases)
                    {
                        if (database.Name == cs.Repository)
                        {
                            ILFServer server = database.Server;
                            cs.Server = server.Name;
                        }
                    }
                }
            }

            ILFServer svr = null;

            if (cs.UseSSL)
            {
                svr = app.GetSSLServerByName(cs.Server);
            }
            else
            {
                svr = app.GetServerByName(cs.Server);
            }

            ILFDatabase repository = svr.GetDatabaseByName(cs.Repository);

            conn.Shared = cs.Shared;
            conn.Secure = cs.UseSSL;

            // The login method is chosen in order. A SAML assertion is exchanged for a ticket
            // token. Otherwise, unless Windows authentication is on, the stored user name and
            // decrypted password are set. With Windows authentication and no token, no credentials
            // are set here.
            if (!string.IsNullOrEmpty(cs.SamlToken))
            {
                string token = new LFTicketFactoryClass().GetTicketFromSamlAssertion(cs.SamlToken);
                conn.Token = token;
            }
            else if (!cs.WindowsAuthentication)
            {
                conn.UserName = cs.User;
                conn.Password = cs.password.Decrypt();
            }
            
            // Create performs the login against the repository chosen above.
            conn.Create(repository as LFDatabase);

            // The wrapper only carries the result: Open keeps its inner connection and discards
            // the wrapper itself.
            return new Lfso92Connection(cs, conn as LFConnection);
        }

        public void Open()
        {
            this.Open(this.connectionInformation);
        }

        public void Open(ConnectionInfo connectionInformation)
        {
            try
            {
                // The argument is stored before the null check, so a null argument clears the
                // stored settings and then throws.
                this.connectionInformation = connectionInformation;

                if (this.connectionInformation == null)
                {
                    throw ER.NewArgumentNullException("connectionInformation");
                }

                // An empty AppName is filled in from ApplicationName on the stored settings object
                // itself, not on a copy.
                if (string.IsNullOrEmpty(connectionInformation.AppName))
                {
                    this.connectionInformation.AppName = this.ApplicationName;
                }

                // The cast needs the manager to return an Lfso92Connection. Only that object's
                // inner COM connection is kept.
                this.internalConnection =
                    ((Lfso92Connection)ConnectionManager.GetConnection(
                    this.connectionInformation,
                    new ConnectionManager.CreateConnectionCallback(CreateConnection)
                    ))
                    .internalConnection;

                this.isConnectionOpen = this.internalConnection != null;

                // An expired password only produces a message. The connection stays open and Open
                // returns normally.
                if (this.internalConnection.CheckPasswordExpiration())
                {
                    BaseProject.ShowErrorMessage(Resources.PasswordExpiration);
                }
            }
            catch (COMException ex)
            {
                // COM errors that LFSOException recognizes are rethrown wrapped in it. All other
                // COM errors are rethrown unchanged, keeping their stack trace.
                if (LFSOException.IsLFSOException(ex))
                {
                    throw new LFSOException(ex);
                }
                else
                {
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// Every forwarding member goes through here, so any of them can open the connection on
        /// first use or after Close. Error 201 is thrown only when neither a connection nor
        /// settings are held.
        /// </summary>
        private ILFConnection InternalConnection
        {
            get
            {
                if (this.internalConnection == null && this.connectionInformation == null)
                {
                    throw ER.NewInvalidOperationException(201);
                }
                else if (this.internalConnection == null)
                {
                    this.Open();
                }

                return this.internalConnection;
            }
        }

        public bool TerminateOnClose
        {
            get { return this.terminateOnClose; }
            set { this.terminateOnClose = value; }
        }

        public void Close()
        {
            // Closing a connection that was never opened, or is already closed, does nothing.
            if (this.internalConnection == null)
            {
                return;
            }

            if (terminateOnClose)
            {
                ConnectionManager.CloseConnection(this.connectionInformation.InstanceId);
            }
            else
            {
                ConnectionManager.CloseConnection(this.connectionInformation);
            }

            // Clearing the reference makes the next forwarded call reopen through
            // InternalConnection.
            this.internalConnection = null;
        }

        public delegate void ValidationCallback(int progress);

        /// <summary>
        /// Tests credentials on a new shared connection that is logged in and then terminated; this
        /// instance's own connection is never touched. A null callback is allowed. Otherwise
        /// progress is reported as 0, 25, 50, 75 and 100 as each step completes. Failures surface
        /// as exceptions, so the method returns only true.
        /// </summary>
        public bool Validate(ConnectionInfo info, Lfso92Connection.ValidationCallback callback)
        {
            if (info == null)
            {
                throw ER.NewArgumentNullException("info");
            }

            try
            {
                if (callback != null) callback(0);
                ILFApplication app = new LFApplicationClass();
                ILFServer server = (!info.UseSSL) ? app.GetServerByName(info.Server) : app.GetSSLServerByName(info.Server);

                if (callback != null) callback(25);
                ILFDatabase database = server.GetDatabaseByName(info.Repository);

                if (callback != null) callback(50);
                ILFConnection conn = new LFConnectionClass();
                conn.Shared = true;
                conn.Secure = info.UseSSL;
                conn.ApplicationName = "Obnevio Workflow Login Validation";

                ImpersonationStruct state;
                state.callback = callback;
                state.conn = conn;
                state.db = database;

                // Unlike CreateConnection, this always sets the user name and password, whatever
                // the Windows authentication flag or SAML token in info say.
                conn.UserName = info.User;
                conn.Password = info.password.Decrypt();
                ValidationLogin(state);

                if (callback != null) callback(75);
                // Terminating ends the test session so it does not stay open after validation.
                conn.Terminate();

                if (callback != null) callback(100);
                return true;
            }
            catch (COMException ex)
            {
                if (LFSOException.IsLFSOException(ex))
                {
                    throw new LFSOException(ex);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Bundles the test connection, target database and callback so ValidationLogin can receive
        /// them as one object argument.
        /// </summary>
        private struct ImpersonationStruct
        {
            public ILFConnection conn;
            public ILFDatabase db;
            public ValidationCallback callback;
        }

        /// <summary>
        /// Unboxes the bundle and logs in by creating the connection on the database.
        /// </summary>
        private void ValidationLogin(object state)
        {
            var info = (ImpersonationStruct)state;
            info.conn.Create(info.db as LFDatabase);
        }

        public string ApplicationName
        {
            get
            {
                if (string.IsNullOrEmpty(this.applicationName))
                {
                    // Falls back to a fixed built-in name when none has been set. Open uses this
                    // value when the settings have no AppName.
                    return "Obnevio Scanning 10.3";
                }
                else
                {
                    return this.applicationName;
                }
            }
            set
            {
                this.applicationName = value;
            }
        }

        /// <summary>
        /// Exposes the stored settings object itself, not a copy.
        /// </summary>
        internal ConnectionInfo ConnectionInfo
        {
            get { return this.connectionInformation; }
        }

        #region ILFConnection Pass Through

        public bool CheckPasswordExpiration()
        {
            return InternalConnection.CheckPasswordExpiration();
        }

        public int CheckPasswordWarning()
        {
            return InternalConnection.CheckPasswordWarning();
        }

        /// <summary>
        /// The untyped overload is not supported. The typed Clone(LFConnection) forwards to the
        /// inner connection instead.
        /// </summary>
        public void Clone(object SourceConnection)
        {
            throw ER.NewNotSupportedException();
        }

        /// <summary>
        /// Creates settings if needed, records the repository's name and its server's name in them,
        /// then logs in through the normal Open path instead of using the given object directly.
        /// </summary>
        public void Create(object Database)
        {
            if(this.connectionInformation == null)
            {
                this.connectionInformation = new ConnectionInfo();
            }

            ILFDatabase repo = Database as ILFDatabase;
            connectionInformation.Repository = repo.Name;
            connectionInformation.Server = repo.Server.Name;

            Open(connectionInformation);
        }

        public object Database
        {
            get
            {
                // Read from the inner connection once, which opens the connection if needed. After
                // that the cached object is served, even after Close.
                if (cachedDatabase == null)
                {
                    cachedDatabase = InternalConnection.Database;
                }

                return cachedDatabase;
            }
        }

        public string DatabaseName
        {
            get { return this.InternalConnection.DatabaseName; }
        }

        /// <summary>
        /// Shares the cache with Database. An incompatible T throws InvalidCastException.
        /// </summary>
        public T DatabaseCast<T>()
        {
            if (cachedDatabase == null)
            {
                cachedDatabase = InternalConnection.Database;
            }

            return (T)cachedDatabase;
        }

        /// <summary>
        /// Same cache as Database, typed as the repository interface.
        /// </summary>
        public ILFDatabase Repository
        {
            get
            {
                if (cachedDatabase == null)
                {
                    cachedDatabase = InternalConnection.Database;     
                }

                return (ILFDatabase)cachedDatabase; 
            }
        }

        public bool IsServerSession
        {
            get { return InternalConnection.IsServerSession; }
        }

        public long Pimpl
        {
            get { return InternalConnection.Pimpl; }
        }

        public object GetAuthorizedTags()
        {
            return InternalConnection.GetAuthorizedTags();
        }

        public object GetGroupNames()
        {
            return InternalConnection.GetGroupNames();
        }

        public string HostAddress
        {
            get { return InternalConnection.HostAddress; }
        }

        public int ID
        {
            get { return InternalConnection.ID; }
        }

        public DateTime LastActivity
        {
            get { return InternalConnection.LastActivity; }
        }

        public License_Type LicenseType
        {
            get
            {
                return InternalConnection.LicenseType;
            }
            set
            {
                if (this.connectionInformation == null)
                {
                    this.connectionInformation = new ConnectionInfo();
                }

                this.connectionInformation.ReadOnly = true;
            }
        }

        public DateTime LoginTime
        {
            get 
            {
                // Unlike the other getters, this one returns default(DateTime) when not connected
                // instead of opening the connection.
                if (this.internalConnection == null)
                {
                    return new DateTime();
                }
                return InternalConnection.LoginTime; 
            }
        }

        public string OSUserName
        {
            get { return this.InternalConnection.OSUserName; }
        }

        /// <summary>
        /// Write-only. The value is stored in the settings for the next open and does not change an
        /// existing session.
        /// </summary>
        public string Password
        {
            set
            {
                if (this.connectionInformation == null)
                {
                    this.connectionInformation = new ConnectionInfo();
                }

                this.connectionInformation.Password = value;
            }
        }

        public bool Shared
        {
            get
            {
                return this.InternalConnection.Shared;
            }
            set
            {
            }
        }

        public void Terminate()
        {
            InternalConnection.Terminate();
        }

        public void Update()
        {
            InternalConnection.Update();
        }

        public int UserID
        {
            get { return this.InternalConnection.UserID; }
        }

        public string UserName
        {
            get
            {
                return this.InternalConnection.UserName;
            }
            // The setter only records the user for the next open, while the getter reads the live
            // session's user.
            set
            {
                if (this.connectionInformation == null)
                {
                    this.connectionInformation = new ConnectionInfo();
                }

                this.connectionInformation.User = value;
            }
        }

        public bool get_HasFeatureRight(Feature_Right Right)
        {
            return InternalConnection.get_HasFeatureRight(Right);
        }

        public bool get_HasPrivilege(Privilege Priv)
        {
            return InternalConnection.get_HasPrivilege(Priv);
        }

        public string SID
        {
            get { return this.InternalConnection.SID; }
        }

        public bool get_IsEventClassAudited (Audit_Event_Class auditEvent)
        {
            return InternalConnection.get_IsEventClassAudited(auditEvent);
        }

        public Trustee_Type TrusteeType
        {
            get { return this.InternalConnection.TrusteeType; }
        }

        public object GetAvailableAuditReasons(Audit_Event EventType)
        {
            return InternalConnection.GetAvailableAuditReasons(EventType);
        }

        public object GetEffectiveWatermarks()
        {
            return InternalConnection.GetEffectiveWatermarks();
        }

        public bool IsTerminated
        {
            get { return InternalConnection.IsTerminated; }
        }

        public object LastLogin
        {
            get { return InternalConnection.LastLogin; }
        }

        public object LastLogout
        {
            get { return InternalConnection.LastLogout; }
        }

        public string GUID
        {
            get { return InternalConnection.GUID; }
        }

        public object Trustee
        {
            get { return InternalConnection.Trustee; }
        }    

        #endregion

        #region Serialization

        public object SerializedConnection
        {
            get
            {
                return InternalConnection.SerializedConnection;
            }
        }

        public string SerializedConnectionString
        {
            get
            {
                return InternalConnection.SerializedConnectionString;
            }
        }

        /// <summary>
        /// With no inner connection, a new COM connection is restored from the string, and the
        /// current connection of its database is kept in preference to it when one exists. With an
        /// inner connection, that connection is restored in place. Neither path goes through
        /// ConnectionManager.
        /// </summary>
        public void CloneFromSerializedConnectionString(string connectionString)
        {
            if (this.internalConnection == null)
            {
                ILFConnection conn = new LFConnectionClass();

                conn.CloneFromSerializedConnectionString(connectionString);
                this.internalConnection = (conn.Database != null && ((LFDatabase)conn.Database).CurrentConnection != null)
                    ? ((LFDatabase)conn.Database).CurrentConnection
                    : conn;
            }
            else
            {
                InternalConnection.CloneFromSerializedConnectionString(connectionString);
            }
        }

        public void CloneFromSerializedConnection(object SourceConnection)
        {
            InternalConnection.CloneFromSerializedConnection(SourceConnection);
        }

        #endregion

        public object CertificateInfo
        {
            get { return InternalConnection.CertificateInfo; }
        }

        public bool Secure
        {
            get
            {
                return InternalConnection.Secure;
            }
            set
            {
                InternalConnection.Secure = value;
            }
        }

        public int MinimumServerVersion
        {
            get
            {
                return this.InternalConnection.MinimumServerVersion;
            }
            set
            {
                this.InternalConnection.MinimumServerVersion = value;
            }
        }

        public Array GetDelegatedAccessToken(DateTime expiration, int maxUses, int privmask, bool ReadOnly)
        {
            return InternalConnection.GetDelegatedAccessToken(expiration, maxUses, privmask, ReadOnly);
        }

        #region: Explicit COM Interface Pass-Throughs

        void ILFConnection.FlushEntryCache()
        {
            InternalConnection.FlushEntryCache();
        }

        LFCertificateInfo ILFConnection.CertificateInfo
        {
            get { return this.InternalConnection.CertificateInfo; }
        }

        public void Clone(LFConnection SourceConnection)
        {
            InternalConnection.Clone(SourceConnection);
        }

        public void Create(LFDatabase Database)
        {
            InternalConnection.Create(Database);
        }

        /// <summary>
        /// Goes through the cached Database, so the result is null when that object is not an
        /// LFDatabase.
        /// </summary>
        LFDatabase ILFConnection.Database
        {
            get
            {
                return Database as LFDatabase;
            }
        }

        ILFCollection ILFConnection.GetAuthorizedTags()
        {
            return InternalConnection.GetAuthorizedTags();
        }

        ILFCollection ILFConnection.GetAvailableAuditReasons(Audit_Event EventType)
        {
            return InternalConnection.GetAvailableAuditReasons(EventType);
        }

        LFGroupWatermarks ILFConnection.GetEffectiveWatermarks()
        {
            return InternalConnection.GetEffectiveWatermarks();
        }

        LFGroupNameCollection ILFConnection.GetGroupNames()
        {
            return this.InternalConnection.GetGroupNames();
        }

        public LFLocale Locale
        {
            get { return InternalConnection.Locale; }
        }

        public void Connect(LFDatabase Database)
        {
            InternalConnection.Connect(Database);
        }

        public int EntryCacheExpiration
        {
            get
            {
                return InternalConnection.EntryCacheExpiration;
            }
            set
            {
                InternalConnection.EntryCacheExpiration = value;
            }
        }

        public string ApplicationID
        {
            get
            {
                return InternalConnection.ApplicationID;
            }
            set
            {
                InternalConnection.ApplicationID = value;
            }
        }

        public ILFCollection GetBackgroundTasks()
        {
            return InternalConnection.GetBackgroundTasks();
        }

        public bool get_IsTerminatedEx(bool Poll)
        {
            return this.InternalConnection.get_IsTerminatedEx(Poll);
        }

        public string Token
        {
            get
            {
                return this.InternalConnection.Token;
            }
            set
            {
                this.InternalConnection.Token = value;
            }
        }

        public string get_SerializedConnectionStringEx(double dblEarliestVersion)
        {
            return this.InternalConnection.get_SerializedConnectionStringEx(dblEarliestVersion);
        }
        #endregion

        /// <summary>
        /// Changes a user's password through the repository. The named trustee is fetched and
        /// treated as a user, given the decrypted old and new passwords, and Update commits the
        /// change.
        /// </summary>
        void IChangePassword.ChangePassword(string user, Obnevio.SecureString oldPassword, Obnevio.SecureString newPassword)
        {
            var baseUser = (ILFUser)this.Repository.GetTrusteeByName(user);
            baseUser.set_AccountPassword(oldPassword.Decrypt(), newPassword.Decrypt());
            baseUser.Update();
        }
    }

}
