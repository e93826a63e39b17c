// Stand-in for the vendor's sign-in service library Obnevio.Capture.Login: the sign-in dialog and its
// helpers. The cloud and directory-service sign-ins are local stand-ins: they ask for the user name
// and password and produce a SAML assertion naming the user, which the repository stand-in accepts;
// no network service is contacted.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Obnevio.Capture.Login
{
    /// <summary>
    /// Lets the sign-in dialog list servers and repositories and probe for a directory service.
    /// </summary>
    public interface IConnectionHelper
    {
        ICollection<string> GetServerRepositories(string server, bool useTls);

        ICollection<string> GetServers();

        bool IsLfdsSupported(string server, bool useTls, out string address, out string realm);
    }

    /// <summary>
    /// The directory service a repository signs in through.
    /// </summary>
    public class LfdsInfo
    {
        public LfdsInfo(string address, string realm)
        {
            this.Address = address;
            this.Realm = realm;
        }

        public string Address { get; private set; }

        public string Realm { get; private set; }
    }

    public static class Util
    {
        private static readonly Dictionary<string, LfdsInfo> lfdsInfos = new Dictionary<string, LfdsInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True for a host of the production cloud, "name.obnevio.tld" (a port is ignored).
        /// </summary>
        public static bool IsProduction(string server)
        {
            if (String.IsNullOrEmpty(server))
                return false;
            string[] labels = server.Split(':')[0].Trim().TrimEnd('.').Split('.');
            return labels.Length >= 3 && String.Equals(labels[labels.Length - 2], "obnevio", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The cloud sign-in domain: the OBNEVIO_CLOUD_DOMAIN environment variable, else "localhost".
        /// </summary>
        public static string GetCloudDomain()
        {
            string domain = Environment.GetEnvironmentVariable("OBNEVIO_CLOUD_DOMAIN");
            return String.IsNullOrEmpty(domain) ? "localhost" : domain;
        }

        /// <summary>
        /// The directory service last used to sign in to the repository, or null.
        /// </summary>
        public static LfdsInfo GetLfdsInfo(string repository)
        {
            if (repository == null)
                return null;
            lock (lfdsInfos)
            {
                LfdsInfo info;
                return lfdsInfos.TryGetValue(repository, out info) ? info : null;
            }
        }

        internal static void SetLfdsInfo(string repository, LfdsInfo info)
        {
            if (repository == null)
                return;
            lock (lfdsInfos)
            {
                lfdsInfos[repository] = info;
            }
        }

        public static string ConvertSecureStringToString(System.Security.SecureString value)
        {
            if (value == null)
                return null;
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }

        /// <summary>
        /// The assertion that the stand-in sign-in services issue for a user.
        /// </summary>
        internal static string CreateSamlToken(string user)
        {
            return "<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"><saml:Subject><saml:NameID>"
                + System.Security.SecurityElement.Escape(user)
                + "</saml:NameID></saml:Subject></saml:Assertion>";
        }
    }

    public class RepoLoginData
    {
        public string Username { get; internal set; }

        public System.Security.SecureString Password { get; internal set; }
    }

    public class LfsEndpoint
    {
        public Uri Uri { get; internal set; }
    }

    public class ServiceEndpoints
    {
        private readonly List<LfsEndpoint> lfsEndpoints = new List<LfsEndpoint>();

        public IList<LfsEndpoint> LfsEndpoints
        {
            get { return this.lfsEndpoints; }
        }
    }

    public class AcsLoginData
    {
        private readonly ServiceEndpoints serviceEndpoints = new ServiceEndpoints();

        public string SamlToken { get; internal set; }

        public ServiceEndpoints ServiceEndpoints
        {
            get { return this.serviceEndpoints; }
        }
    }

    public class LfdsLoginData
    {
        public string SamlToken { get; internal set; }
    }

    /// <summary>
    /// Asks for a user name and password for one of three sign-ins: the cloud (when acsUrl is given),
    /// the directory service (when supportLfds and a directory-service address are given) or the
    /// repository itself. After OK the matching AcsLoginData, LfdsLoginData or RepoLoginData is set.
    /// </summary>
    public class LoginForm : Form
    {
        private readonly string customerId;
        private readonly string realm;
        private readonly string repository;
        private readonly string acsUrl;
        private readonly string lfdsAddress;
        private readonly bool useLfds;
        private readonly TextBox uxUser;
        private readonly TextBox uxPassword;

        /// <param name="connectionHelper">Probes the server for a directory service when supportLfds is
        /// true and no address is given; may be null.</param>
        /// <param name="lfdsInfo">Known directory service of the repository; may be null.</param>
        public LoginForm(string customerId, string realm, string server, string repository, string userName, string password,
            IConnectionHelper connectionHelper, string acsUrl, string lfdsAddress, LfdsInfo lfdsInfo, bool supportLfds)
        {
            if (lfdsInfo != null && String.IsNullOrEmpty(lfdsAddress))
            {
                lfdsAddress = lfdsInfo.Address;
                realm = realm ?? lfdsInfo.Realm;
            }
            if (supportLfds && String.IsNullOrEmpty(lfdsAddress) && connectionHelper != null && !String.IsNullOrEmpty(server))
            {
                string probedRealm;
                if (connectionHelper.IsLfdsSupported(server, false, out lfdsAddress, out probedRealm))
                    realm = realm ?? probedRealm;
                else
                    lfdsAddress = null;
            }
            this.customerId = customerId;
            this.realm = realm;
            this.repository = repository;
            this.acsUrl = acsUrl;
            this.lfdsAddress = lfdsAddress;
            this.useLfds = String.IsNullOrEmpty(acsUrl) && supportLfds && !String.IsNullOrEmpty(lfdsAddress);

            string target;
            if (!String.IsNullOrEmpty(acsUrl))
                target = "Sign in to " + acsUrl + (String.IsNullOrEmpty(customerId) ? "" : " (account " + customerId + ")");
            else if (this.useLfds)
                target = "Sign in through the directory service " + lfdsAddress + (String.IsNullOrEmpty(realm) ? "" : " (" + realm + ")");
            else
                target = "Sign in to the repository " + repository + " on " + server
                    + ".\r\nLeave the user name empty to use Windows authentication.";

            Label uxTarget = new Label();
            Label uxUserLabel = new Label();
            Label uxPasswordLabel = new Label();
            Button uxOk = new Button();
            Button uxCancel = new Button();
            this.uxUser = new TextBox();
            this.uxPassword = new TextBox();
            this.SuspendLayout();
            uxTarget.Text = target;
            uxTarget.SetBounds(12, 9, 316, 42);
            uxUserLabel.Text = "&User name:";
            uxUserLabel.SetBounds(12, 60, 90, 20);
            this.uxUser.Text = userName;
            this.uxUser.SetBounds(108, 57, 220, 20);
            uxPasswordLabel.Text = "&Password:";
            uxPasswordLabel.SetBounds(12, 88, 90, 20);
            this.uxPassword.Text = password;
            this.uxPassword.UseSystemPasswordChar = true;
            this.uxPassword.SetBounds(108, 85, 220, 20);
            uxOk.Text = "OK";
            uxOk.SetBounds(172, 120, 75, 23);
            uxOk.Click += this.OnOkClick;
            uxCancel.Text = "Cancel";
            uxCancel.DialogResult = DialogResult.Cancel;
            uxCancel.SetBounds(253, 120, 75, 23);
            this.Controls.AddRange(new Control[] { uxTarget, uxUserLabel, this.uxUser, uxPasswordLabel, this.uxPassword, uxOk, uxCancel });
            this.AcceptButton = uxOk;
            this.CancelButton = uxCancel;
            this.Text = "Sign in";
            this.ClientSize = new Size(340, 155);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ResumeLayout(false);
        }

        public AcsLoginData AcsLoginData { get; private set; }

        public LfdsLoginData LfdsLoginData { get; private set; }

        public RepoLoginData RepoLoginData { get; private set; }

        /// <summary>
        /// Without an interactive desktop nothing is shown: the given user name and password are
        /// signed in as if OK was clicked.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            if (Stubs.Desktop.IsInteractive)
                return base.ShowDialog();
            string error = this.SignIn();
            if (error != null)
            {
                Console.Error.WriteLine("Sign in: " + error);
                return DialogResult.Cancel;
            }
            return DialogResult.OK;
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            string error = this.SignIn();
            if (error != null)
            {
                MessageBox.Show(this, error, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.uxUser.Focus();
                return;
            }
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Sets the login data for the entered user; returns why it cannot, or null.
        /// </summary>
        private string SignIn()
        {
            string user = this.uxUser.Text.Trim();
            if (!String.IsNullOrEmpty(this.acsUrl))
            {
                if (user.Length == 0)
                    return "Enter a user name.";
                AcsLoginData acs = new AcsLoginData();
                acs.SamlToken = Util.CreateSamlToken(user);
                acs.ServiceEndpoints.LfsEndpoints.Add(new LfsEndpoint { Uri = new Uri("https://" + this.GetLfsHost() + "/") });
                this.AcsLoginData = acs;
            }
            else if (this.useLfds)
            {
                if (user.Length == 0)
                    return "Enter a user name.";
                LfdsLoginData lfds = new LfdsLoginData();
                lfds.SamlToken = Util.CreateSamlToken(user);
                this.LfdsLoginData = lfds;
                Util.SetLfdsInfo(this.repository, new LfdsInfo(this.lfdsAddress, this.realm));
            }
            else
            {
                System.Security.SecureString secret = new System.Security.SecureString();
                foreach (char c in this.uxPassword.Text)
                    secret.AppendChar(c);
                secret.MakeReadOnly();
                RepoLoginData repo = new RepoLoginData();
                repo.Username = user;
                repo.Password = secret;
                this.RepoLoginData = repo;
            }
            return null;
        }

        /// <summary>
        /// The repository host of the account: "acs.domain" gives "account.domain" (or "domain"
        /// without an account); any other sign-in host is itself the repository host.
        /// </summary>
        private string GetLfsHost()
        {
            string host = this.acsUrl;
            int scheme = host.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
                host = host.Substring(scheme + 3);
            host = host.TrimEnd('/');
            if (!host.StartsWith("acs.", StringComparison.OrdinalIgnoreCase))
                return host;
            host = host.Substring(4);
            return String.IsNullOrEmpty(this.customerId) ? host : this.customerId + "." + host;
        }
    }
}
