/*
 * A login panel that edits a ConnectionProfile with server and repository combo boxes, a Windows
 * authentication check box, and user name and password boxes. LoadFromProfile fills the controls
 * from a profile and SetConnectionProfile copies them back. Choosing or leaving a server lists
 * that server's repositories, at most once per server name. The layout is computed in code by
 * ArrangeRows, which runs on construction, on resize and when ShowLoginOnly changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;
using Obnevio.BatchProcessor.Properties;

namespace Obnevio.UI
{
    /// <summary>
    /// Login panel: server and repository lists, and Windows authentication or a user name and
    /// password. It reads from and writes to a ConnectionProfile.
    /// </summary>
    public class LfLoginControl : UserControl
    {
        /// <summary>
        /// Vertical step in pixels between one row and the next.
        /// </summary>
        private const int RowHeight = 26;
        /// <summary>
        /// Left edge of the input column used by the server, repository and Windows authentication
        /// rows.
        /// </summary>
        private const int InputLeft = 100;

        private readonly Label uxServerLabel = new Label();
        private readonly ComboBox uxServer = new ComboBox();
        private readonly Label uxRepositoryLabel = new Label();
        private readonly ComboBox uxRepository = new ComboBox();
        private readonly CheckBox uxWindowsAuthentication = new CheckBox();
        private readonly Label uxUserLabel = new Label();
        private readonly LfTextBox uxUser = new LfTextBox();
        private readonly Label uxPasswordLabel = new Label();
        private readonly LfTextBox uxPassword = new LfTextBox();

        private bool readOnly;
        private bool showLoginOnly;
        /// <summary>
        /// The server whose repositories were last listed; it keeps RefreshRepositories from
        /// querying the same server again.
        /// </summary>
        private string lastServer;

        public LfLoginControl()
        {
            // Layout is suspended while the controls are added. ResumeLayout(false) performs no
            // extra layout pass, because ArrangeRows sets every bound explicitly.
            SuspendLayout();
            Size = new Size(350, 108);
            uxServerLabel.Text = Resources.ServerDisplayName + ":";
            uxServer.Name = "uxServer";
            uxServer.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            uxServer.AutoCompleteSource = AutoCompleteSource.ListItems;
            // Leave catches a server name typed by hand; SelectedIndexChanged catches a choice
            // from the list.
            uxServer.Leave += new EventHandler(HandleServerChanged);
            uxServer.SelectedIndexChanged += new EventHandler(HandleServerChanged);
            uxRepositoryLabel.Text = Resources.RepositoryDisplayName + ":";
            uxRepository.Name = "uxRepository";
            uxWindowsAuthentication.Name = "uxWindowsAuthentication";
            uxWindowsAuthentication.Text = Resources.WindowsAuthenticationDisplayName;
            uxWindowsAuthentication.CheckedChanged += new EventHandler(HandleWindowsAuthenticationChanged);
            uxUserLabel.Text = Resources.UserDisplayName + ":";
            uxUser.Name = "uxUser";
            uxPasswordLabel.Text = Resources.PasswordDisplayName + ":";
            uxPassword.Name = "uxPassword";
            uxPassword.UseSystemPasswordChar = true;

            // Tab order follows the order of the rows.
            Control[] controls = { uxServerLabel, uxServer, uxRepositoryLabel, uxRepository, uxWindowsAuthentication, uxUserLabel, uxUser, uxPasswordLabel, uxPassword };
            // Each control's TabIndex is its position in the array.
            for (int i = 0; i < controls.Length; i++)
            {
                controls[i].TabIndex = i;
                Controls.Add(controls[i]);
            }
            ArrangeRows();
            ResumeLayout(false);
        }

        /// <summary>
        /// The name of the application, given to the profiles this control fills.
        /// </summary>
        public string ApplicationName { get; set; }

        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                // The handler call re-applies the read-only state to the user and password boxes,
                // which also depend on the check box.
                readOnly = value;
                uxServer.Enabled = !value;
                uxRepository.Enabled = !value;
                uxWindowsAuthentication.Enabled = !value;
                HandleWindowsAuthenticationChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True hides the server and repository, leaving only the login fields.
        /// </summary>
        public bool ShowLoginOnly
        {
            get { return showLoginOnly; }
            set
            {
                showLoginOnly = value;
                ArrangeRows();
            }
        }

        /// <summary>
        /// True when a server and a repository are given and either Windows authentication or a
        /// user name.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A password is not required for the panel to count as valid.
                return !string.IsNullOrEmpty(uxServer.Text) && !string.IsNullOrEmpty(uxRepository.Text)
                    && (uxWindowsAuthentication.Checked || !string.IsNullOrEmpty(uxUser.Text));
            }
        }

        /// <summary>
        /// Fills the server list.
        /// </summary>
        public void Init()
        {
            // Fills the list only when it is empty, so calling Init again adds no duplicates.
            if (uxServer.Items.Count == 0)
            {
                uxServer.Items.AddRange(Lfso92Connection.Servers.ToArray());
            }
        }

        /// <summary>
        /// Shows the profile's values; a null profile clears the fields. With promptForPassword the
        /// password box is left empty and takes the focus.
        /// </summary>
        public void LoadFromProfile(ConnectionProfile profile, bool promptForPassword)
        {
            // Only the text is cleared; the repository list and the remembered server stay as they
            // were.
            if (profile == null)
            {
                uxServer.Text = string.Empty;
                uxRepository.Text = string.Empty;
                uxUser.Text = string.Empty;
                uxPassword.Text = string.Empty;
                uxWindowsAuthentication.Checked = false;
                return;
            }

            // The server is set first so that its repositories are listed. The profile's
            // repository then replaces whatever RefreshRepositories picked.
            uxServer.Text = profile.Server;
            RefreshRepositories();
            uxRepository.Text = profile.Repository;
            uxWindowsAuthentication.Checked = profile.WindowsAuthentication;
            uxUser.Text = profile.User;
            // When prompting, the stored password is not shown.
            uxPassword.Text = promptForPassword ? string.Empty : profile.Password;
            if (promptForPassword)
            {
                uxPassword.Select();
            }
        }

        /// <summary>
        /// Copies the shown server, repository and credentials into the target profile.
        /// </summary>
        public void SetConnectionProfile(ConnectionProfile target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.Server = uxServer.Text;
            target.Repository = uxRepository.Text;
            target.WindowsAuthentication = uxWindowsAuthentication.Checked;
            // Windows authentication sends no user name or password.
            target.User = uxWindowsAuthentication.Checked ? string.Empty : uxUser.Text;
            target.Password = uxWindowsAuthentication.Checked ? string.Empty : uxPassword.Text;
            // Without an ApplicationName, the target keeps the application name it already has.
            if (!string.IsNullOrEmpty(ApplicationName))
            {
                target.ApplicationName = ApplicationName;
            }
        }

        private void HandleServerChanged(object sender, EventArgs e)
        {
            RefreshRepositories();
        }

        /// <summary>
        /// Lists the repositories of the shown server, once per server name.
        /// </summary>
        private void RefreshRepositories()
        {
            // Example: leaving the server box twice with "srv1" queries the server only once.
            if (string.IsNullOrEmpty(uxServer.Text) || uxServer.Text == lastServer)
            {
                return;
            }
            lastServer = uxServer.Text;
            // The repository typed before the refresh is kept and restored below.
            string repository = uxRepository.Text;
            uxRepository.Items.Clear();
            uxRepository.Items.AddRange(Lfso92Connection.GetServerRepositories(lastServer).ToArray());
            // An empty repository takes the first listed one. A non-empty name is kept even if
            // that server does not list it.
            uxRepository.Text = string.IsNullOrEmpty(repository) && uxRepository.Items.Count > 0 ? (string)uxRepository.Items[0] : repository;
        }

        private void HandleWindowsAuthenticationChanged(object sender, EventArgs e)
        {
            // The credential boxes are enabled only when the panel is editable and Windows
            // authentication is off.
            uxUser.Enabled = !readOnly && !uxWindowsAuthentication.Checked;
            uxPassword.Enabled = !readOnly && !uxWindowsAuthentication.Checked;
        }

        /// <summary>
        /// Places the visible rows one below the other: server, repository, Windows authentication,
        /// and user beside password.
        /// </summary>
        private void ArrangeRows()
        {
            // The width is never taken below 350, so in a narrower control the inputs reach past
            // its right edge.
            int width = Math.Max(ClientSize.Width, 350);
            int top = 3;
            // The server and repository rows are hidden together with their labels.
            uxServerLabel.Visible = uxServer.Visible = uxRepositoryLabel.Visible = uxRepository.Visible = !showLoginOnly;
            if (!showLoginOnly)
            {
                // At a width of 350 the input is 350 - 100 - 3 = 247 pixels wide.
                PlaceRow(uxServerLabel, uxServer, 3, InputLeft, width - InputLeft - 3, top);
                top += RowHeight;
                PlaceRow(uxRepositoryLabel, uxRepository, 3, InputLeft, width - InputLeft - 3, top);
                top += RowHeight;
            }
            uxWindowsAuthentication.SetBounds(InputLeft, top, width - InputLeft - 3, 20);
            top += RowHeight;
            // User and password share the last row. At a width of 350, half is (350 - 6) / 2 =
            // 172.
            int half = (width - 6) / 2;
            // Each input starts right after its label's preferred width. With a user label 40
            // wide, userLeft is 46 and the user box is 126 wide. With a password label 60 wide,
            // passwordLeft is 241 and the password box is 106 wide.
            int userLeft = uxUserLabel.PreferredWidth + 6;
            int passwordLeft = half + uxPasswordLabel.PreferredWidth + 9;
            PlaceRow(uxUserLabel, uxUser, 3, userLeft, half - userLeft, top);
            PlaceRow(uxPasswordLabel, uxPassword, half + 6, passwordLeft, width - passwordLeft - 3, top);
        }

        private static void PlaceRow(Label label, Control input, int labelLeft, int inputLeft, int inputWidth, int top)
        {
            // The label sits 3 pixels lower than its input and ends 3 pixels before it.
            label.SetBounds(labelLeft, top + 3, inputLeft - labelLeft - 3, 17);
            input.SetBounds(inputLeft, top, inputWidth, 21);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Re-flows the rows to the new width.
            ArrangeRows();
        }
    }
}
