using System;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;

namespace Obnevio.BatchProcessor
{
  #region Connection Data
  /// <summary>
  /// This class holds the data needed to create a connection to the repository
  /// </summary>
  [Serializable()] // for web connections support.
  public class ConnectionInfo : ICloneable, IComparable, IComparable<ConnectionInfo>
  {
    #region I/O

    /// <summary>
    /// Returns the plain password only for the expected key and only when the direct caller's
    /// assembly name starts with the web prefix. Any other caller gets UnauthorizedAccessException.
    /// </summary>
    public String WebDecrypt(Guid key)
    {
      if (key == authorizedKey && Assembly.GetCallingAssembly().FullName.StartsWith("Obnevio.Connection.Web"))
      {
        return password.Decrypt();
      }
      throw new UnauthorizedAccessException();
    }

    #endregion I/O

    // pooling information
    // uniquely identify a connection
    Guid instanceId = Guid.Empty; // this guid can be thought of as the pooling guid
    // so we can have multiple connections per pool
    bool useReadOnlyLicense = false;
    /// <summary>
    /// Copied by Assign and settable through Shared, but CompareTo and the pool matching never read
    /// it.
    /// </summary>
    bool shared = true; // this parameter is being ignored here.
    // as of right now, we are assuming that all connection requests
    // by the same application skeleton are immediately released
    // by that application skeleton.
    // another reason for this boolean is to hold the pointer to the
    // existing connection without fear that the other skeletons
    // will close the instance we have obtained....
    // the skeletons it the ones that know when to close and not
    // close the connections to the database.
    private int connectionReferenceCount = 0;
    bool useWindowsAuthentication = false;
    private string user;
    private string repository;
    private string server;
    private string connectionString;
    internal SecureString password = new SecureString();
    /// <summary>
    /// The fixed key that WebDecrypt compares against. Serialized instances carry it along with the
    /// other fields.
    /// </summary>
    private System.Guid authorizedKey = new Guid("{00000000-0000-0000-0000-0000000000AA}");
    private string applicationName;
    private System.DateTime internalLastActive;
    private bool singletonConnection;
    private bool useSSL;
    /// <summary>
    /// The fields marked NonSerialized below return to their defaults after deserialization: a null
    /// token and customer id, and false for the cloud and LFDS flags.
    /// </summary>
    [NonSerialized()]
    private string samlToken;
    [NonSerialized()]
    private bool isCloud;
    [NonSerialized()]
    private string customerId;
    [NonSerialized()]
    private bool useLFDS;

    #region Constructors
    /// <summary>
    /// Create a connection object - use an existing connection string
    /// </summary>
    public ConnectionInfo()
    {
    }

    /// <summary>
    /// Create a mininal connection object using a guest login
    /// </summary>
    /// <param name="server">repository server</param>
    /// <param name="repository">repository</param>
    public ConnectionInfo(String server, String repository)
    {
      Assign(server, repository);
    }

    /// <summary>
    /// Create a mininal connection object using a normal login
    /// </summary>
    /// <param name="server">repository server</param>
    /// <param name="repository">repository</param>
    /// <param name="user">repository user</param>
    public ConnectionInfo(String server, String repository, String user)
    {
      // parameters
      this.repository = repository;
      this.server = server;
      this.user = user;
      // The password is left empty, as Assign(server, repository) leaves it.
      this.password.Value = String.Empty; // do not allow to fill in the password - using a unique CTOR

      if (!String.IsNullOrEmpty(this.user))
      {
        // A user name with a backslash, as in a domain\name form, is taken to mean Windows
        // authentication.
        this.useWindowsAuthentication = (this.user.Contains(@"\"));
      }
    }

    /// <summary>
    /// Create a mininal connection object using a normal or windows login
    /// </summary>
    /// <param name="server">repository server</param>
    /// <param name="repository">repository</param>
    /// <param name="user">repository user</param>
    public ConnectionInfo(String server, String repository, String user, String password, bool windowsAuthentication //Using windows authentication?
      )
    {
      Assign(server, repository, user, password, windowsAuthentication);
    }

    /// <summary>
    /// Create a mininal connection object using a normal or windows login
    /// </summary>
    /// <param name="server">repository server</param>
    /// <param name="repository">repository</param>
    /// <param name="user">repository user</param>
    /// <exception cref="ArgumentNullException">if password is null</exception>
    public ConnectionInfo(String server, String repository, String user, SecureString password, bool windowsAuthentication //Using windows authentication?
      )
    {
      Assign(server, repository, user, password, windowsAuthentication);
    }
    #endregion Constructors

    #region Assignment

    #region Assign Cloning

    /// <summary>
    /// Clones the specified connection information.
    /// </summary>
    /// <param name="cs">The connection information.</param>
    /// <exception cref="ArgumentNullException">if cs is null</exception>
    public void Assign(ConnectionInfo cs)
    {
      /////////////////////////////////////////////////////////////////////////////////////
      #region Argument Exceptions
      if (cs == null)
        throw ER.NewArgumentNullException("cs");
      #endregion Argument Exceptions
      /////////////////////////////////////////////////////////////////////////////////////

      this.useWindowsAuthentication = cs.useWindowsAuthentication;
      this.connectionString = cs.connectionString;
      // A null source password leaves this instance's own password in place instead of clearing
      // it. singletonConnection and customerId are not copied, so a clone never compares as a
      // singleton.
      if (cs.password != null)
        this.password = cs.password.Clone();
      this.repository = cs.repository;
      this.server = cs.server;
      this.user = cs.user;
      this.useReadOnlyLicense = cs.useReadOnlyLicense;
      this.instanceId = cs.instanceId;
      this.applicationName = cs.applicationName;
      this.shared = cs.shared;
      this.useSSL = cs.useSSL;
      this.useLFDS = cs.useLFDS;
      this.isCloud = cs.isCloud;
      this.samlToken = cs.samlToken;
    }

    /// <summary>
    /// Create a mininal connection object using a guest login
    /// </summary>
    /// <param name="server">repository server</param>
    /// <param name="repository">repository</param>
    public void Assign(String server, String repository)
    {
      // parameters
      this.repository = repository;
      this.server = server;
      this.user = String.Empty;
      this.password.Value = String.Empty; // do not allow to fill in the password - using a unique CTOR
    }

    /// <summary>
    /// Create a mininal connection object using a normal or windows login
    /// </summary>
    /// <param name="server">repository server</param>
    /// <param name="repository">repository</param>
    /// <param name="user">repository user</param>
    public void Assign(String server, String repository, String user, String password, bool windowsAuthentication //Using windows authentication?
      )
    {
      // parameters
      this.repository = repository;
      this.server = server;
      this.user = user;
      this.password.Value = password;
      this.useWindowsAuthentication = windowsAuthentication;
    }

    /// <summary>
    /// Create a mininal connection object using a normal or windows login
    /// </summary>
    /// <param name="server">repository server</param>
    /// <param name="repository">repository</param>
    /// <param name="user">repository user</param>
    /// <exception cref="ArgumentNullException">if password is null</exception>
    public void Assign(String server, String repository, String user, SecureString password, bool windowsAuthentication //Using windows authentication?
      )
    {
      if (password == null)
        throw ER.NewArgumentNullException("password");

      // parameters
      this.repository = repository;
      this.server = server;
      this.user = user;
      // Takes a copy, so later changes to the caller's SecureString do not affect this instance.
      this.password = password.Clone();
      this.useWindowsAuthentication = windowsAuthentication;
    }
    #endregion Assign Cloning

    #region Instance ID

    public void SetInstanceId(Guid guid)
    {
      instanceId = guid;
    }
    #endregion Instance ID

    #endregion Assignment

    #region Properties

    /// <summary>
    ///   Tells whether this connection information was defined by a connection string and thus could not be decomposed into
    ///   repository, user, password and other parameters.
    /// </summary>
    public String ConnectionStr
    {
      get { return connectionString; }
    }

    // Called ConnectionInfo.ConnectionString in V8.  Renamed to ConnectionInfo.ConnectionStr to avoid
    // verifier warning.
    /// <summary>
    ///   Server hosting the repository
    /// </summary>
    public String Server
    {
      get { return server; }
      internal set { server = value; }
    }

    public System.Boolean Shared
    {
      get { return shared; }
      set { shared = value; }
    }

    /// <summary>
    ///   Gets or sets the repository.
    /// </summary>
    public String Repository
    {
      get { return repository; }
      internal set { repository = value; }
    }

    public System.Boolean UseSSL
    {
      get { return useSSL; }
      set { useSSL = value; }
    }

    /// <summary>
    /// Gets or sets the user.
    /// </summary>
    public String User
    {
      get { return user; }
      internal set { user = value; }
    }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    public String Password
    {
      // This is the plain text of the protected password. It throws when the password is null.
      get { return password.Value; }
      internal set { password.Value = value; }
    }

    /// <summary>
    /// Gets or sets the WindowsAuthentication.
    /// </summary>
    public Boolean WindowsAuthentication
    {
      get { return useWindowsAuthentication; }
      set { useWindowsAuthentication = value; }
    }

    internal System.String SamlToken
    {
      get { return samlToken; }
      set { samlToken = value; }
    }

    internal System.Boolean UseLFDS
    {
      get { return useLFDS; }
      set { useLFDS = value; }
    }

    internal System.Boolean IsCloud
    {
      get { return isCloud; }
      set { isCloud = value; }
    }

    internal System.String CustomerId
    {
      get { return customerId; }
      set { customerId = value; }
    }

    internal System.DateTime InternalLastActive
    {
      get { return internalLastActive; }
      set { internalLastActive = value; }
    }

    internal System.Boolean SingletonConnection
    {
      get { return singletonConnection; }
      set { singletonConnection = value; }
    }

    /// <summary>
    ///   How many skeletons are currently using this pool.
    /// </summary>
    internal Int32 RefCount
    {
      get { return connectionReferenceCount; }
      set { connectionReferenceCount = value; }
    }

    internal string AppName
    {
      get { return applicationName; }
      set { applicationName = value; }
    }

    /// <summary>
    /// Gets or sets the ReadOnly.
    /// </summary>
    public Boolean ReadOnly
    {
      get { return useReadOnlyLicense; }
      set { useReadOnlyLicense = value; }
    }

    public Guid InstanceId
    {
      get { return instanceId; }
    }

    #endregion Properties

    #region ICloneable Members

    public Object Clone()
    {
      ConnectionInfo data = new ConnectionInfo();
      data.Assign(this);
      return data;
    }

    #endregion ICloneable Members

    protected virtual bool OnBeforeLogin()
    {
      return true;
    }

    internal bool BeforeLogin()
    {
      return OnBeforeLogin();
    }

    #region IComparable Members

    public Int32 CompareTo(Object obj)
    {
      ConnectionInfo data = null;
      ConnectionInfo temp = obj as ConnectionInfo;
      // A non-ConnectionInfo argument becomes null, so CompareTo(ConnectionInfo) throws
      // ArgumentNullException for it.
      if (temp != null)
        data = temp;
      return CompareTo(data);
    }

    public Int32 CompareTo(ConnectionInfo cs)
    {
      /////////////////////////////////////////////////////////////////////////////////////
      #region Argument Exceptions
      if (cs == null)
        throw ER.NewArgumentNullException("cs");
      #endregion Argument Exceptions
      /////////////////////////////////////////////////////////////////////////////////////

      if (InstanceId != cs.InstanceId)
        return -3;
      // A singleton compares equal to any request in the same pool regardless of the remaining
      // fields. Only this side's flag is checked, so a.CompareTo(b) can differ from
      // b.CompareTo(a).
      if (this.singletonConnection)
        return 0;

      if (ReadOnly != cs.ReadOnly)
        return -3;

      // The repository and user comparisons ignore case, while the password comparison is exact.
      // The nonzero codes only tell which field differed; they do not give a consistent sort
      // order.
      if (String.Compare(Repository, cs.Repository, true) != 0)
        return -1;
      if (String.Compare(User, cs.User, true) != 0)
        return 1;
      // comparsion in here is binary specific
      if (password.CompareTo(cs.password) != 0)
        return 2;
      if (WindowsAuthentication != cs.WindowsAuthentication)
        return 3;
      return 0;
    }

    #endregion IComparable Members

  }
  #endregion Connection Data
}
