/*
 * Connects the login UI to the static Lfso92Connection API. Its methods list servers and
 * repositories, check whether a server supports LFDS, and run the login dialog. ShowLoginDialog
 * turns an existing ConnectionInfo into a new one. A cloud connection only needs a sign-in domain.
 * An on-premises connection passes its server and repository, plus any LFDS address and realm the
 * check found. After OK, the form's result is mapped by which kind of login it holds.
 */
using Obnevio.BatchProcessor.ComponentModel.LFSO92;
using Obnevio.Capture.Login;
using System.Collections.Generic;

namespace Obnevio.BatchProcessor
{
    /// <summary>
    /// Each interface member forwards to Lfso92Connection and adds nothing of its own, except that
    /// the address loses its port.
    /// </summary>
    internal class LoginHelper : IConnectionHelper
    {
        public ICollection<string> GetServerRepositories(string server, bool useTls)
        {
            return Lfso92Connection.GetServerRepositories(server, useTls);
        }

        public ICollection<string> GetServers()
        {
            return Lfso92Connection.Servers;
        }

        public bool IsLfdsSupported(string server, bool useTls, out string address, out string realm)
        {
            return IsLfdsSupportedInternal(server, useTls, out address, out realm);
        }

        ///<summary>
        /// This method does the same thing as IsLfdsSupported except for being static. We need this method for legacy QF Designer and LOT.
        ///</summary>
        ///<returns>Returns true if the server supports LFDS and its information could be retrieved. </returns>
        internal static bool IsLfdsSupportedInternal(string server, bool useTls, out string address, out string realm)
        {
            if (!Lfso92Connection.SupportsLFDS(server, useTls, out address, out realm))
            {
                // On failure, address and realm keep whatever SupportsLFDS set them to.
                return false;
            }

            // strip off the port number if necessary.
            string[] addressParts = address.Split(':');
            // Only the text before the first colon is kept, so "ds01:5049" becomes "ds01".
            address = addressParts[0];
            return true;
        }

        internal static bool ShowLoginDialog(ConnectionInfo connectionInfo, out ConnectionInfo newConnectionInfo)
        {
            LoginForm form = null;

            string cloudDomain = null;
            string lfdsAddress = null;
            string lfdsRealm = null;
            string server = null;
            string repo = null;
            bool supportLfds = false;

            var userName = connectionInfo.User;
            var password = connectionInfo.Password;
            var customerId = connectionInfo.CustomerId;

            if (connectionInfo.IsCloud)
            {
                if (!string.IsNullOrEmpty(connectionInfo.Server) && Util.IsProduction(connectionInfo.Server))
                {
                    // The last label of a production server picks the sign-in domain, so
                    // "tenant.obnevio.eu" gives "acs.obnevio.eu".
                    var serverSplits = connectionInfo.Server.Split('.');
                    cloudDomain = "acs.obnevio." + serverSplits[serverSplits.Length - 1];
                }
                else
                {
                    // An empty or non-production server falls back to the domain from
                    // Util.GetCloudDomain.
                    cloudDomain = Util.GetCloudDomain();
                }
            }
            else
            {
                server = connectionInfo.Server;
                repo = connectionInfo.Repository;
                // The form always gets false here, whatever the check below finds.
                supportLfds = false; // Disable LFDS support check for Lfso.
                // The check runs only when Util.GetLfdsInfo has nothing for the repository and a
                // server is set. Its return value is ignored, and only the out values reach the
                // form.
                if (Util.GetLfdsInfo(repo) == null && !string.IsNullOrEmpty(server))
                {
                    IsLfdsSupportedInternal(server, connectionInfo.UseSSL, out lfdsAddress, out lfdsRealm);
                }
            }

            string realm = lfdsRealm;
            string address = lfdsAddress;
            string acsUrl = cloudDomain;

            // Cloud logins pass a null server and repository, and on-premises logins pass a null
            // sign-in domain.
            form = new LoginForm(customerId, realm, server, repo, userName, password, null, acsUrl, address, null, supportLfds);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The result starts from the original server, repository and SSL setting, and each
                // branch below overwrites what applies.
                newConnectionInfo = new ConnectionInfo();
                newConnectionInfo.Server = server;
                newConnectionInfo.Repository = repo;
                newConnectionInfo.UseSSL = connectionInfo.UseSSL;

                if (connectionInfo.IsCloud)
                {
                    // Cloud forces SSL and takes both server and repository from the first LFS
                    // endpoint's host. A null AcsLoginData leaves the token and host null.
                    newConnectionInfo.UseSSL = true;
                    newConnectionInfo.IsCloud = true;
                    newConnectionInfo.SamlToken = form.AcsLoginData?.SamlToken;
                    newConnectionInfo.Server = form.AcsLoginData?.ServiceEndpoints.LfsEndpoints[0].Uri.Host;
                    newConnectionInfo.Repository = form.AcsLoginData?.ServiceEndpoints.LfsEndpoints[0].Uri.Host; //Note QFCloud does not support selecting which repo yet
                }
                else if (form.LfdsLoginData != null)
                {
                    // An LFDS login sets only the flag and token, so user and password stay unset.
                    newConnectionInfo.UseLFDS = true;
                    newConnectionInfo.SamlToken = form.LfdsLoginData?.SamlToken;
                }
                else
                {
                    // A missing or empty user name is read as Windows Authentication.
                    newConnectionInfo.WindowsAuthentication = string.IsNullOrEmpty(form.RepoLoginData?.Username);
                    newConnectionInfo.User = form.RepoLoginData?.Username;
                    newConnectionInfo.Password = Util.ConvertSecureStringToString(form.RepoLoginData?.Password);
                }
                return true;
            }

            // Cancelling the dialog returns false with a null result.
            newConnectionInfo = null;
            return false;
        }
    }
}
