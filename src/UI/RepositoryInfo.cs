/*
 * Collects a server, repository, user name and password into a connection profile, fills the
 * server and repository lists from Lfso92Connection, and tracks whether the current entries have
 * passed a live check. LoadFromProfile fills the fields with the loading flag raised, so the text
 * and selection handlers leave the validated flag alone while it runs. Afterwards any edit clears
 * the flag, which shows the warning label and raises HasBeenValidatedChanged. The password comes
 * from the secure copy taken at load until the user types into the password box; from then on the
 * box text is used. Validation runs from the button or the Enter key and works on a temporary
 * profile.
 */
using Obnevio;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;
using Obnevio.BatchProcessor.Properties;
using Obnevio.BatchProcessor.Utils;
using Obnevio.UI;
using Obnevio.Project;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System;


namespace Obnevio.BatchProcessor.UI
{
    public partial class RepositoryInfo : UserControl
    {
        private const string ProductName = "Obnevio Scanning 10.3";
        /// <summary>
        /// Compared with Win32Exception.NativeErrorCode in ValidateInfo to report that failure
        /// under a separate error code.
        /// </summary>
        private const int HRESULT_MAX_SESSIONS_REACHED = unchecked((int)0x80004005);

        /// <summary>
        /// Backing field for HasBeenValidated; assign through the property so the event fires and
        /// the label is updated.
        /// </summary>
        bool hasBeenValidated = false;
        List<string> serverList;
        List<string> repositoryList;
        /// <summary>
        /// Server whose repositories are currently listed, so RefreshRepositories can skip the
        /// query when the server text has not changed.
        /// </summary>
        string lastSelectedServer;
        /// <summary>
        /// Chooses the password source: false means userPassword, true means the text in
        /// tbPassword.
        /// </summary>
        bool hasPasswordBeenModified = false;
        /// <summary>
        /// Set in LoadFromProfile; until then it is null and is passed to AssignPassword as it is.
        /// </summary>
        SecureString userPassword = null;

        /// <summary>
        /// While true, HandleTextChanged and HandleSelectionChanged do not clear the validated
        /// flag.
        /// </summary>
        private bool loading = false;

        public RepositoryInfo()
        {
            serverList = new List<string>();
            repositoryList = new List<string>();
            InitializeComponent();

            // Repositories are queried when focus leaves the server box, not on every keystroke.
            cbServer.Leave += RefreshRepositories;
            tbPassword.KeyDown += ClearPassword;

            // Passing false fills the server list only if it is still empty.
            RefreshServers(false);
        }


        public bool Loading
        {
            get { return loading; }
            set { loading = value; }
        }

        public bool SetConnectionProfile(ConnectionProfile profile)
        {
            if (profile == null)
                throw ER.NewArgumentNullException("profile");

            profile.Server = cbServer.Text;
            profile.Repository = cbRepository.Text;
            profile.User = tbUser.Text;
            if (hasPasswordBeenModified)
            {
                profile.Password = tbPassword.Text;
            }
            else
            {
                // An unchanged password comes from the secure copy taken at load, not from the
                // text box.
                profile.AssignPassword(userPassword);
            }
            return true;
        }

        public void LoadFromProfile(ConnectionProfile profile, bool bNew)
        {
            if (profile == null)
                throw ER.NewArgumentNullException("profile");

            try
            {
                // Raised before the fields are assigned so their TextChanged events keep the
                // validated flag; the finally block lowers it even if an assignment throws.
                loading = true;
                cbServer.Text = profile.Server;
                cbRepository.Text = profile.Repository;

                tbUser.Text = profile.User;
                tbPassword.Text = profile.Password;
                hasPasswordBeenModified = false;
                // Loading resets the password choice, so later reads use this stored value until
                // the user types in the password box.
                userPassword = profile.ToConnectionInfo().password.Clone();

                // At this point the cbServer and cbRepository should be aware about the profile server
                // from the application server list
                if (!string.IsNullOrEmpty(profile.Server))
                {
                    // Leave has not fired for a programmatic change, so the repository list is
                    // loaded here; it is skipped if this server is already the listed one.
                    RefreshRepositories(this, EventArgs.Empty);
                }

                if (bNew)
                {
                    // The box is emptied after the secure copy was taken, so a new profile still
                    // supplies the loaded password unless the user types a new one.
                    tbPassword.Text = string.Empty;
                }
            }
            finally
            {
                loading = false;
            }

            // Runs after loading is lowered so the change raises the event and shows the label; an
            // existing profile keeps its current flag.
            if (bNew)
                this.HasBeenValidated = false;
        }

        private void RefreshServers(bool force)
        {
            // Only an empty list is refilled, so a call with force false does nothing once servers
            // are listed.
            if (force)
                cbServer.Items.Clear();

            if (cbServer.Items.Count == 0)
            {
                Cursor oldCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                cbServer.Items.AddRange(Lfso92Connection.Servers.ToArray());
                cbServer.AutoCompleteSource = AutoCompleteSource.ListItems;
                cbServer.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                Cursor.Current = oldCursor;
            }
        }

        /// <summary>
        /// Refreshes the combo box that contains a list of repositories
        /// from the server. 
        /// </summary>
        /// <param name="sender">Object that invoked this event handler</param>
        /// <param name="e">Event args</param>
        private void RefreshRepositories(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(cbServer.Text))
                {
                    return;
                }

                // For example, leaving the server box twice with the same text queries the server
                // only once.
                if (cbServer.Text == lastSelectedServer)
                {
                    return;
                }

                lastSelectedServer = cbServer.Text;
                cbRepository.Items.Clear();
                cbRepository.Items.AddRange(Lfso92Connection.GetServerRepositories(lastSelectedServer, false).ToArray());
                cbRepository.AutoCompleteSource = AutoCompleteSource.ListItems;
                cbRepository.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            }
            catch (System.Exception ex)
            {
                // Runs as an event handler, so failures are reported rather than thrown.
                BaseProject.ShowErrorMessage(ER.NewException(ERCodes.CANNOT_GET_REPOSITORY_LIST, ex));
            }
        }

        private void ClearPassword(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey
                || e.KeyCode == Keys.ShiftKey
                || e.KeyCode == Keys.Tab)
            {
                // Short circuit if just moving the cursor
                return;
            }

            // Only the first key that counts wipes the loaded text; KeyDown comes before the
            // character is inserted, so that key starts the new password.
            if (!(hasPasswordBeenModified))
            {
                hasPasswordBeenModified = true;
                tbPassword.Text = string.Empty;
            }
        }

        private void btnValidate_Click(object sender, EventArgs e)
        {
            ValidateInfo();
        }

        private void ValidateInfo()
        {
            // The progress bar is shown for the Progress callback and the warning label is hidden
            // during the check.
            uxValidateLabel.Visible = false;
            pbValidate.Visible = true;
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // A temporary profile is used so no caller's profile is changed; its password
                // follows the same rule as SetConnectionProfile.
                ConnectionProfile tempConnectionProfile = new ConnectionProfile();
                tempConnectionProfile.User = tbUser.Text;
                if (hasPasswordBeenModified)
                {
                    tempConnectionProfile.Password = tbPassword.Text;
                }
                else
                {
                    tempConnectionProfile.AssignPassword(userPassword);
                }
                tempConnectionProfile.Repository = cbRepository.Text;
                tempConnectionProfile.Server = cbServer.Text;
                ConnectionInfo connectionInfo = tempConnectionProfile.ToConnectionInfo(ProductName, true);
                // Windows authentication is turned off so the entered user name and password are
                // what gets checked.
                connectionInfo.WindowsAuthentication = false;
                Lfso92Connection obnevio = new Lfso92Connection(connectionInfo);
                // The flag is set only when Validate returns true; a false result leaves the flag
                // as it was and shows no message.
                if (obnevio.Validate(connectionInfo, Progress))
                {
                    RtlMessageBox.Show(this, Resources.ValidationSuccess, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.HasBeenValidated = true;
                }
            }
            catch (LFSOException lfsex)
            {
                // Each failure is shown in a message box and also passed to
                // BaseProject.ShowErrorMessage.
                System.Exception ex = ER.NewException(ERCodes.CANNOT_ESTABLISH_SESSION, lfsex, lfsex.Message);
                RtlMessageBox.ShowError(this, ex.Message, ProductName);
                BaseProject.ShowErrorMessage(ex);
                this.HasBeenValidated = false;
            }
            catch (Win32Exception win32ex)
            {
                // The matching code gets CANNOT_ESTABLISH_NEW_SESSION without the native message;
                // any other code gets CANNOT_ESTABLISH_SESSION with it.
                if (win32ex.NativeErrorCode == HRESULT_MAX_SESSIONS_REACHED)
                {
                    System.Exception ex = ER.NewException(ERCodes.CANNOT_ESTABLISH_NEW_SESSION, win32ex);
                    RtlMessageBox.ShowError(this, ex.Message, ProductName);
                    BaseProject.ShowErrorMessage(ex);
                }
                else
                {
                    System.Exception ex = ER.NewException(ERCodes.CANNOT_ESTABLISH_SESSION, win32ex, win32ex.Message);
                    RtlMessageBox.ShowError(this, ex.Message, ProductName);
                    BaseProject.ShowErrorMessage(ex);
                }
                this.HasBeenValidated = false;
            }
            catch (System.Exception ex)
            {
                this.HasBeenValidated = false;
                System.Exception ex2 = ER.NewException(ERCodes.CANNOT_ESTABLISH_SESSION, ex, ex.Message);
                RtlMessageBox.ShowError(this, ex2.Message, ProductName);
                BaseProject.ShowErrorMessage(ex2);
            }
            finally
            {
                // On every path the progress bar is hidden again and the earlier cursor is
                // restored.
                pbValidate.Visible = false;
                Cursor.Current = oldCursor;
            }
        }

        private void Progress(int progress)
        {
            // Passed to Validate as its progress callback; each reported value is written straight
            // to the bar.
            pbValidate.Value = progress;
        }

        public bool HasBeenValidated
        {
            get
            {
                return hasBeenValidated;
            }
            set
            {
                // The event fires only on a real change, but the label visibility is reset on
                // every assignment.
                if (hasBeenValidated != value)
                {
                    // value is different - set it and raise event
                    hasBeenValidated = value;
                    OnHasBeenValidatedChanged();
                }
                uxValidateLabel.Visible = !hasBeenValidated;
            }
        }

        public event EventHandler HasBeenValidatedChanged;
        protected void OnHasBeenValidatedChanged()
        {
            // The check avoids a null call when nothing has subscribed.
            if (HasBeenValidatedChanged != null)
                this.HasBeenValidatedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shared by the server, repository, user and password boxes; any edit outside loading
        /// means the entries must be checked again.
        /// </summary>
        private void HandleTextChanged(object sender, EventArgs e)
        {
            if (loading == true)
                return;

            this.HasBeenValidated = false;
        }

        /// <summary>
        /// A changed server or repository selection clears the flag in the same way.
        /// </summary>
        private void HandleSelectionChanged(object sender, EventArgs e)
        {
            if (loading == true)
                return;

            this.HasBeenValidated = false;
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Enter starts a check only when the entries are unvalidated and server, repository
            // and user are filled; the password may be empty, and the key still goes to the base
            // implementation afterwards.
            if (keyData == Keys.Return)
            {
                if ((this.HasBeenValidated == false)
                    && !(string.IsNullOrEmpty(cbServer.Text))
                    && !(string.IsNullOrEmpty(cbRepository.Text))
                    && !(string.IsNullOrEmpty(tbUser.Text)))
                {
                    ValidateInfo();
                }

            }

            return base.ProcessDialogKey(keyData);
        }
    }
}
