namespace Obnevio.BatchProcessor
{
    using Obnevio.Base;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Design;
    using Obnevio.Base.User;
    using System.Text;
    using System.IO;
    using System.Xml;
    using Obnevio.Base.ComponentModel;
    using Obnevio.ComponentModel;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Data;
    using System.Security.Cryptography;
    using DataException = System.Data.DataException;

    using Obnevio.BatchProcessor.UI;
    using Properties;

    /// <summary>
    /// ConnectionProfiles are used throughout Obnevio applications to quickly and
    /// easily store user connection information.
    /// </summary>
    /// <remarks>
    /// This information commonly includes the address of a server that is hosting one
    /// or more Obnevio repositories, Users and their corresponding passwords,
    /// and the name of a particular repository on that server that the User would
    /// wish to connect to. 
    /// <p>
    /// A profile can also signify whether a user wishes to connect to that server with
    /// Windows Authentication. The benefit of this is that it never requires passwords
    /// to be stored anywhere on the computer.
    /// </p>
    /// </remarks>
    [TypeConverter(typeof(SortableTypeConverter))]
    [Editor(typeof(Obnevio.BatchProcessor.ComponentModel.Design.ConnectionProfileTypeEditor), typeof(UITypeEditor))]
    [EditControl(typeof(RepositoryInfoControl), false)]
    [Serializable()]
    public class ConnectionProfile : IXmlSerializable, IComparable<ConnectionProfile>
    {
        /// <summary>
        /// Constructors and Assign set these fields directly, so they never raise ValueChanged.
        /// Only the Server, Repository, User and Password setters do.
        /// </summary>
        private string server;
        private string repository;
        /// <summary>
        /// Starts as an empty password so Password and Assign can use it before any value is set.
        /// The SecureString constructor and AssignPassword replace this instance.
        /// </summary>
        private SecureString password = new SecureString();
        private string user;
        private bool useWindowsAuthentication;
        private string connectionProfile;
        private Guid activeDirectoryId;
        private string applicationName;
        private bool useSSL;
        private bool requireLogin;

        /// <summary>
        /// Notification of the connection profile's values changing.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Construct a new ConnectionProfile.
        /// </summary>
        public ConnectionProfile()
        {
            // ReadProfiles creates profiles through this form before filling them. All strings
            // start empty rather than null, and Windows authentication is off.
            this.server = string.Empty;
            this.repository = string.Empty;
            this.connectionProfile = string.Empty;
            this.useWindowsAuthentication = false;
            this.user = string.Empty;
        }

        /// <summary>
        /// Construct a new, empty ConnectionProfile.
        /// </summary>
        /// <param name="requireLogin">If true the user must log in each session.</param>
        public ConnectionProfile(bool requireLogin)
            : this()
        {
            this.requireLogin = requireLogin;
        }

        /// <summary>
        /// Construct a new ConnectionProfile with the specified server and repository strings.
        /// </summary>
        /// <param name="server">The Obnevio server to use.</param>
        /// <param name="repository">The Obnevio repository to connect to.</param>
        public ConnectionProfile(string server, string repository)
        {
            // Without credentials this form assumes Windows authentication. ProfileName is empty,
            // so every profile built this way shares the same name.
            this.server = server;
            this.repository = repository;
            this.connectionProfile = string.Empty;
            this.useWindowsAuthentication = true;
            this.user = string.Empty;
        }

        /// <summary>
        /// Construct a new ConnectionProfile with the specified profile strings.
        /// </summary>
        /// <param name="profile">The unique name of the connection profile.</param>
        public ConnectionProfile(string profile)
        {
            // Only the name is set. Server and repository stay empty, so IsEmpty returns true
            // until both are filled.
            this.connectionProfile = profile;
            this.useWindowsAuthentication = false;
            this.server = string.Empty;
            this.repository = string.Empty;
            this.user = string.Empty;
        }

        /// <summary>
        /// Construct a new ConnectionProfile that is a copy of the specified ConnectionProfile.
        /// </summary>
        /// <param name="copy">The ConnectionProfile to be copied.</param>
        public ConnectionProfile(ConnectionProfile copy)
        {
            // ApplicationName and ActiveDirectoryID keep their defaults here, while Assign carries
            // ApplicationName over.
            this.server = copy.server;
            this.repository = copy.repository;
            this.connectionProfile = copy.connectionProfile;
            this.useWindowsAuthentication = copy.useWindowsAuthentication;
            this.user = copy.user;
            this.useSSL = copy.useSSL;
            this.requireLogin = copy.requireLogin;
            this.AssignPassword(copy);
        }

        /// <summary>
        /// Construct a new ConnectionProfile with the specified server, repository and profile strings.
        /// </summary>
        /// <param name="profile">The unique name of the connection profile.</param>
        /// <param name="server">The Obnevio server to use.</param>
        /// <param name="repository">The Obnevio repository to connect to.</param>
        public ConnectionProfile(string profile, string server, string repository)
        {
            // Like the two-argument form, a profile built without credentials defaults to Windows
            // authentication.
            this.server = server;
            this.repository = repository;
            this.connectionProfile = profile;
            this.useWindowsAuthentication = true;
            this.user = string.Empty;
        }

        /// <summary>
        /// Construct a new ConnectionProfile with the specified user, password,
        /// server, repository and profile strings.
        /// </summary>
        /// <param name="profile">The unique name of the connection profile.</param>
        /// <param name="server">The Obnevio server to use.</param>
        /// <param name="repository">The Obnevio repository to connect to.</param>
        /// <param name="user">The user to use when connecting to the repository.</param>
        /// <param name="password">The password to use when connecting to the repository.</param>
        public ConnectionProfile(string profile, string server, string repository, string user, string password)
        {
            // Supplying a user and password turns Windows authentication off. A null user is
            // stored as null, not as an empty string.
            this.server = server;
            this.repository = repository;
            this.connectionProfile = profile;
            this.useWindowsAuthentication = false;
            this.user = user;
            this.password.Value = password;
        }

        /// <summary>
        /// Construct a new ConnectionProfile with the specified user, password,
        /// server, repository and profile strings as well as beginning with the _WA 
        /// profile type.
        /// </summary>
        /// <param name="profile">The unique name of the connection profile.</param>
        /// <param name="server">The Obnevio server to use.</param>
        /// <param name="repository">The Obnevio repository to connect to.</param>
        /// <param name="user">The user to use when connecting to the repository.</param>
        /// <param name="password">The password to use when connecting to the repository</param>
        /// <param name="WA">If true then profile begins with _WA else it does not</param>
        public ConnectionProfile(string profile, string server, string repository,
            string user, string password, bool WA)
        {
            // WA sets Windows authentication directly. User and password are stored either way,
            // and the property remarks say they are ignored when it is on.
            this.server = server;
            this.repository = repository;
            this.connectionProfile = profile;
            this.useWindowsAuthentication = WA;
            this.user = user;
            this.password.Value = password;
        }

        /// <summary>
        /// Construct a new ConnectionProfile with the specified user, password,
        /// server, repository and profile strings as well as beginning with the _WA 
        /// profile type.
        /// </summary>
        /// <param name="profile">The unique name of the connection profile.</param>
        /// <param name="server">The Obnevio server to use.</param>
        /// <param name="repository">The Obnevio repository to connect to.</param>
        /// <param name="user">The user to use when connecting to the repository.</param>
        /// <param name="password">The password to use when connecting to the repository</param>
        /// <param name="WA">If true then profile begins with _WA else it does not</param>
        public ConnectionProfile(string profile, string server, string repository,
        string user, SecureString password, bool WA)
        {
            // Unlike AssignPassword(SecureString), this constructor rejects a null password
            // instead of substituting an empty one.
            if (password == null)
            {
                throw ER.NewArgumentNullException("password");
            }

            this.server = server;
            this.repository = repository;
            this.connectionProfile = profile;
            this.useWindowsAuthentication = WA;
            this.user = user;
            this.password = password.Clone();
        }

        /// <summary>
        /// The Obnevio server.
        /// </summary>
        [Browsable(true)]
        [TypeConverter(typeof(Obnevio.BatchProcessor.ComponentModel.Design.ObnevioServerTypeConverter))]
        [SRDescription("ServerDescription")]
        [SRDisplayName("ServerDisplayName")]
        [Sortable(2)]
        public string Server
        {
            get
            {
                return this.server;
            }

            set
            {
                // Setters compare before assigning, so writing the current value raises no
                // ValueChanged.
                if (this.server != value)
                {
                    this.server = value;
                    this.OnValueChanged();
                }
            }
        }

        /// <summary>
        /// The Obnevio repository.
        /// </summary>
        [Browsable(true)]
        [SRDescription("RepositoryDescription")]
        [SRDisplayName("RepositoryDisplayName")]
        [Sortable(3)]
        public string Repository
        {
            get
            {
                return this.repository;
            }

            set
            {
                if (this.repository != value)
                {
                    this.repository = value;
                    this.OnValueChanged();
                }
            }
        }

        /// <summary>
        /// End-user's user name as recognized by Obnevio.
        /// </summary>
        [Browsable(true)]
        [Sortable(4)]
        [SRDescription("UserDescription")]
        [SRDisplayName("UserDisplayName")]
        public string User
        {
            get
            {
                return this.user;
            }

            set
            {
                if (this.user != value)
                {
                    this.user = value;
                    this.OnValueChanged();
                }
            }
        }

        /// <summary>
        /// End-user's password for authenticating with Obnevio.
        /// </summary>
        [Browsable(true)]
        [PasswordPropertyText(true)]
        [Sortable(5)]
        [SRDescription("PasswordDescription")]
        [SRDisplayName("PasswordDisplayName")]
        public string Password
        {
            get
            {
                return this.password.ToString();
            }

            set
            {
                // Compares against the stored Value, so reassigning the same password raises no
                // event.
                if (this.password.Value != value)
                {
                    this.password.Value = value;
                    this.OnValueChanged();
                }
            }
        }

        /// <summary>
        /// The Id of the Active Directory entry that is associated with the Obnevio user.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(false)]
        public Guid ActiveDirectoryID
        {
            // This setter raises no ValueChanged, and neither do the ApplicationName, ProfileName
            // and WindowsAuthentication setters.
            get { return this.activeDirectoryId; }
            set { this.activeDirectoryId = value; }
        }

        /// <summary>
        /// Name of application the profile was created for
        /// </summary>
        public string ApplicationName
        {
            get { return this.applicationName; }
            set { this.applicationName = value; }
        }

        /// <summary>
        /// Sets the application name of the connection profile, which designates the default repository application that the connection profile's logins are tied to.
        /// </summary>
        /// <param name="appName">Name of default repository application</param>
        [Obsolete()]
        public void SetApplicationName(string appName)
        {
            applicationName = appName;
        }

        /// <summary>
        /// Duplicates a specified profile's password into this profile instance.
        /// </summary>
        /// <param name="profile">The profile to be copied.</param>
        internal void AssignPassword(ConnectionProfile profile)
            => this.password = profile.password.Clone();

        /// <summary>
        /// Assigns a secure byte array to this profile's password.
        /// </summary>
        /// <param name="password">The password to be assigned.</param>
        internal void AssignPassword(SecureString password)
        {
            // A null argument resets to an empty password rather than throwing.
            if (password == null)
            {
                this.password = new SecureString();
            }
            else
            {
                this.password = password.Clone();
            }
        }

        /// <summary>
        /// The name of the ConnectionProfile.
        /// </summary>
        /// <remarks>
        /// Value is of the format:
        /// <p>[&lt;profileIndicator&gt;<b>__@</b>]&lt;profileName&gt;</p>
        /// For example, a profile that was given to a user by an administrator
        /// uses the key combination <b><c>_GP</c></b>, so a global profile
        /// named Windows_Authentication would have a profile name of
        /// <p><c>_GP__@Windows_Authentication</c></p>
        /// </remarks>
        [Browsable(false)]
        public string ProfileName
        {
            get { return this.connectionProfile; }
            set { this.connectionProfile = value; }
        }

        /// <summary>
        /// Returns or sets whether this profile sends Windows Authentication
        /// rather than a user name and password when connecting.
        /// </summary>
        /// <remarks>
        /// When using Windows Authentication, the SDK will send tokens for the current
        /// user to a Obnevio Server. The password field is ignored in this case,
        /// as is the user field.
        /// </remarks><p/>
        /// <remarks>
        /// This property, when set to true, will cause the login screen to show a checked
        /// Windows Authentication checkbox, which will cause the username/password fields
        /// to be ignored, but will still be validated.
        /// </remarks>
        [SRDisplayName("WindowsAuthenticationDisplayName")]
        [SRDescription("WindowsAuthenticationDescription")]
        [DefaultValue(false)]
        [Sortable(6)]
        public bool WindowsAuthentication
        {
            get { return this.useWindowsAuthentication; }
            set { this.useWindowsAuthentication = value; }
        }

        /// <summary>
        /// Returns or sets whether the connection to the server uses SSL.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(false)]
        public bool UseSSL
        {
            get { return this.useSSL; }
            set { this.useSSL = value; }
        }

        /// <summary>
        /// Returns or sets whether the user must log in each session rather than use the stored password.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(false)]
        public bool RequireLogin
        {
            get { return this.requireLogin; }
            set { this.requireLogin = value; }
        }

        /// <summary>
        /// Returns the text that names how the profile logs in: the user name, or Windows Authentication.
        /// </summary>
        public string AuthenticationDisplayText()
        {
            if (this.useWindowsAuthentication || string.IsNullOrEmpty(this.user))
            {
                return Resources.WindowsAuthenticationDisplayName;
            }
            return this.user;
        }

        /// <summary>
        /// Returns the simple connection profile name as opposed to the fully qualified ProfileName
        /// the simple profile name does not contain the profile type keys
        /// </summary>
        [Browsable(true)]
        [SRDescription("ProfileDescription")]
        [SRDisplayName("ProfileDisplayName")]
        [ReadOnly(true)]
        [Sortable(1)]
        public string SimpleProfileName
        {
            get
            {
                string name = this.ProfileName;
                // Only the text after the first "__@" is kept. "_GP__@Windows_Authentication"
                // gives "Windows_Authentication", "_GP__@a__@b" gives "a__@b", and a name without
                // the marker comes back whole. A null ProfileName throws NullReferenceException
                // here.
                if (name.Contains("__@"))
                {
                    int index = name.IndexOf("__@") + "__@".Length;
                    name = name.Substring(index);
                }
                return name;
            }
        }

        /// <summary>
        /// Assigns the specified profile to this profile.
        /// </summary>
        /// <param name="cp">
        /// The profile to be assigned to this profile.
        /// </param>
        public virtual void Assign(ConnectionProfile cp)
        {
            // Copies every stored value except ActiveDirectoryID, writing fields directly so no
            // ValueChanged is raised. It is virtual so derived profiles can copy values of their
            // own.
            if (cp == null)
            {
                throw ER.NewArgumentNullException("cp");
            }

            // The decrypted value is written into this profile's own password instance, so the
            // field is not replaced by cp's.
            this.password.Value = cp.password.Decrypt();
            this.user = cp.user;
            this.server = cp.server;
            this.repository = cp.repository;
            this.connectionProfile = cp.connectionProfile;
            this.useWindowsAuthentication = cp.useWindowsAuthentication;
            this.applicationName = cp.applicationName;
            this.useSSL = cp.useSSL;
            this.requireLogin = cp.requireLogin;
        }

        /// <summary>
        /// Gets the XML schema definition that describes the structure of the ConnectionProfile XML.
        /// </summary>
        /// <returns>Null, as IXmlSerializable asks.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Method called by <see href="!:https://learn.microsoft.com/en-us/dotnet/api/system.xml.serialization.xmlserializer">XmlSerializer</see>
        /// class during the deserialization process.
        /// </summary>
        /// <param name="reader">XmlReader stream from which the XmlSerializer was configured to execute the deserialization.</param>
        public void ReadXml(XmlReader reader)
        {
            // The reader starts on the ConnectionProfile element and ends after its end tag.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement(SR.ConnectionProfile);
            if (empty)
            {
                return;
            }
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.Name == SR.ProfileName)
                {
                    this.connectionProfile = reader.ReadElementContentAsString();
                }
                else if (reader.Name == SR.ConnectionInfo)
                {
                    this.ReadConnectionInfo(reader);
                }
                else if (reader is XmlTextReader)
                {
                    this.OnReadCustomElements((XmlTextReader)reader);
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }

        private void ReadConnectionInfo(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement(SR.ConnectionInfo);
            if (empty)
            {
                return;
            }
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case SR.Server:
                        this.server = reader.ReadElementContentAsString();
                        break;
                    case SR.Repository:
                        this.repository = reader.ReadElementContentAsString();
                        break;
                    case SR.User:
                        this.user = reader.ReadElementContentAsString();
                        break;
                    case SR.WA:
                        this.useWindowsAuthentication = reader.ReadElementContentAsBoolean();
                        break;
                    case nameof(UseSSL):
                        this.useSSL = reader.ReadElementContentAsBoolean();
                        break;
                    case nameof(RequireLogin):
                        this.requireLogin = reader.ReadElementContentAsBoolean();
                        break;
                    case nameof(ApplicationName):
                        this.applicationName = reader.ReadElementContentAsString();
                        break;
                    case SR.Password:
                        this.password = ReadPassword(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Decrypts the CipherValue inside the password element. A value that cannot be decrypted,
        /// such as one written by another Windows user, reads as an empty password.
        /// </summary>
        private static SecureString ReadPassword(XmlReader reader)
        {
            SecureString result = new SecureString();
            using (XmlReader subtree = reader.ReadSubtree())
            {
                if (subtree.ReadToDescendant(SR.CipherValue))
                {
                    try
                    {
                        byte[] cipher = Convert.FromBase64String(subtree.ReadElementContentAsString());
                        result.Value = Encoding.UTF8.GetString(ProtectedData.Unprotect(cipher, Encoding.UTF8.GetBytes(key), DataProtectionScope.CurrentUser));
                    }
                    catch (CryptographicException)
                    {
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
            // The subtree reader leaves the outer reader on the password's end tag.
            reader.Read();
            return result;
        }

        /// <summary>
        /// Provides an extensible mechanism for properties in derived profiles to specify an alternative
        /// serialized XmlStream, superseding the behavior of <see cref="ReadXml"/>.
        /// </summary>
        /// <param name="xmlReader">The xmlReader stream from which the profile is deserialized.</param>
        protected virtual void OnReadCustomElements(XmlTextReader xmlReader)
        {
            // The base profile has no custom elements; unknown ones are passed over.
            xmlReader.Skip();
        }

        /// <summary>
        /// Method called by <see href="!:https://learn.microsoft.com/en-us/dotnet/api/system.xml.serialization.xmlserializer">XmlSerializer</see>
        /// class during the serialization process.
        /// </summary>
        /// <param name="writer">XmlWriter stream from which the XmlSerializer was configured to execute the serialization.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(SR.ConnectionProfile);
            writer.WriteElementString(SR.ProfileName, this.connectionProfile);
            writer.WriteStartElement(SR.ConnectionInfo);
            writer.WriteElementString(SR.Server, this.server);
            writer.WriteElementString(SR.Repository, this.repository);
            writer.WriteElementString(SR.User, this.user);
            writer.WriteElementString(SR.WA, XmlConvert.ToString(this.useWindowsAuthentication));
            writer.WriteElementString(nameof(UseSSL), XmlConvert.ToString(this.useSSL));
            writer.WriteElementString(nameof(RequireLogin), XmlConvert.ToString(this.requireLogin));
            if (this.applicationName != null)
            {
                writer.WriteElementString(nameof(ApplicationName), this.applicationName);
            }

            // The password is written only encrypted, with the current Windows user's data
            // protection key, in the form of an XML encryption element.
            string plain = this.password.Decrypt();
            if (this.SavePassword && !string.IsNullOrEmpty(plain))
            {
                byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), Encoding.UTF8.GetBytes(key), DataProtectionScope.CurrentUser);
                writer.WriteStartElement(SR.Password);
                writer.WriteAttributeString(SR.TypeAttr, SR.EncryptionProvider);
                writer.WriteStartElement(SR.EncryptedData);
                writer.WriteAttributeString(SR.TypeAttr, SR.XML_EncType);
                writer.WriteStartElement(SR.CipherData);
                writer.WriteElementString(SR.CipherValue, Convert.ToBase64String(cipher));
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            if (writer is XmlTextWriter)
            {
                this.OnWriteCustomElements((XmlTextWriter)writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Provides an extensible mechanism for properties in derived connection profiles to specify an alternative
        /// serialized XmlStream, superseding the behavior of <see cref="WriteXml"/>.
        /// </summary>
        /// <param name="writer">The xmlReader stream to which the profile is serialized.</param>
        protected virtual void OnWriteCustomElements(XmlTextWriter writer)
        {
        }

        /// <summary>
        /// If the user password is protected it first decrypts that password and
        /// then it converts the profile to a ConnectionInfo instance.
        /// </summary>
        /// <returns>The <see cref="ConnectionInfo"/>
        /// of all the 
        /// connections found</returns>
        public virtual ConnectionInfo ToConnectionInfo()
        {
            // AppName is set only for a non-empty applicationName; otherwise ConnectionInfo keeps
            // its own default.
            var retval = new ConnectionInfo(this.Server, this.Repository, this.User, this.password, this.WindowsAuthentication);
            retval.UseSSL = this.useSSL;
            if (!string.IsNullOrEmpty(this.applicationName))
            {
                retval.AppName = this.applicationName;
            }
            return retval;
        }

        /// <summary>
        /// If the user password is protected it first decrypts that password and
        /// then it converts the profile to a ConnectionInfo instance.
        /// </summary>
        /// <param name="applicationName">The name of the calling application.</param>
        /// <returns>The first <see cref="ConnectionInfo"/>
        /// of all the 
        /// connections found.</returns>
        public virtual ConnectionInfo ToConnectionInfo(string applicationName)
        {
            // Unlike the parameterless overload, this one always sets AppName, even to null or
            // empty.
            return new ConnectionInfo(this.Server, this.Repository, this.User, this.password, this.WindowsAuthentication)
            { AppName = applicationName, UseSSL = this.useSSL };
        }

        /// <summary>
        /// If the user password is protected it first decrypts that password and
        /// then it converts the profile to a ConnectionInfo instance.
        /// </summary>
        /// <param name="applicationName">The name of the calling application.</param>
        /// <param name="readOnly">The new Read Only flag status.</param>
        /// <returns>The first <see cref="ConnectionInfo"/>
        /// of all the 
        /// connections found.</returns>
        public virtual ConnectionInfo ToConnectionInfo(string applicationName, bool readOnly)
        {
            return new ConnectionInfo(this.Server, this.Repository, this.User, this.password, this.WindowsAuthentication)
            { AppName = applicationName, ReadOnly = readOnly, UseSSL = this.useSSL };
        }

        /// <summary>
        /// Returns a string representation of the profile.
        /// </summary>
        /// <returns>A string representation of the profile.</returns>
        public override string ToString()
        {
            // Arguments are the simple name, the repository and the user, in that index order. The
            // resource string decides which of them appear and how.
            return string.Format(Obnevio.BatchProcessor.Properties.Resources.ConnectionProfileToString, this.SimpleProfileName, this.Repository, this.User);
        }

        /// <summary>
        /// Converts the profile to an XML string representation.
        /// </summary>
        public string ToXML()
        {
            System.Text.StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    this.WriteXml(writer);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Deserializes the XML string into the profile.
        /// </summary>
        public void FromXML(string xml)
        {
            using (StringReader sr = new StringReader(xml))
            {
                using (var xmlReader = new XmlTextReader(sr))
                {
                    // DTDs are skipped and no resolver is set, so parsing fetches no external
                    // entities or schemas.
                    xmlReader.DtdProcessing = DtdProcessing.Ignore;
                    xmlReader.XmlResolver = null;
                    // Moves onto the first node so ReadXml starts at the profile element. An XML
                    // declaration or leading whitespace would be that first node instead.
                    xmlReader.Read();
                    this.ReadXml(xmlReader);
                }
            }
        }

        /// <inheritdoc />
        public int CompareTo(ConnectionProfile other)
        {
            // List.Sort in ConnectionProfileManager calls this. A null argument throws, and a null
            // ProfileName on this profile throws NullReferenceException.
            if (other == null)
            {
                throw ER.NewArgumentNullException("other");
            }

            // string.CompareTo is culture-sensitive, so the sort order can differ from the ordinal
            // == matching the manager uses.
            return this.ProfileName.CompareTo(other.ProfileName);
        }

        /// <summary>
        /// Profiles are equal when they connect the same way: same server, repository, user,
        /// password and authentication. Names are compared only when both profiles have one, so a
        /// profile rebuilt from a login panel equals the named profile it came from.
        /// </summary>
        public override bool Equals(object obj)
        {
            ConnectionProfile other = obj as ConnectionProfile;
            if (other == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.connectionProfile) && !string.IsNullOrEmpty(other.connectionProfile)
                && this.connectionProfile != other.connectionProfile)
            {
                return false;
            }
            return this.server == other.server && this.repository == other.repository && this.user == other.user
                && this.password.Decrypt() == other.password.Decrypt()
                && this.useWindowsAuthentication == other.useWindowsAuthentication
                && this.useSSL == other.useSSL && this.requireLogin == other.requireLogin;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return (this.server + "\\" + this.repository + "\\" + this.user).GetHashCode();
        }

        /// <inheritdoc />
        public bool IsEmpty()
        {
            // Only server and repository count, so a profile with both set is not empty even with
            // no user, password or name.
            return string.IsNullOrEmpty(this.server) || string.IsNullOrEmpty(this.repository);
        }

        /// <summary>
        /// Raises the OnValueChanged event
        /// </summary>
        protected virtual void OnValueChanged()
        {
            if (this.ValueChanged != null)
            {
                this.ValueChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Flag used to indicate whether or not the password should be saved when the connection information
        /// is persisted.
        /// </summary>
        protected virtual bool SavePassword
        {
            // The base class always keeps the password when persisted.
            get
            {
                return true;
            }
        }

        private static string key = "{PASSWORD-ENCRYPTION-KEY}";
    }
}
