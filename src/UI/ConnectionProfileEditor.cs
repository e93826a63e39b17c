/*
 * Dialog that creates or edits a connection profile: a name box plus a RepositoryInfo control that
 * loads settings from the profile and writes them back to it. An existing named profile shows its
 * simple name read-only, while a new one gets a fresh ConnectionProfile. OK is enabled only while
 * the name is non-empty and repInfo reports it has been validated. That check is rerun on load,
 * after name validation and on repInfo's change event.
 */
using Obnevio.Project;
using Obnevio.UI;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
namespace Obnevio.BatchProcessor.UI
{
	public class ConnectionProfileEditor : Form
	{
		private ConnectionProfileManager connectionProfileManager;

		private bool isSystemProfile;

		private ConnectionProfile m_Profile;

		private IContainer components;

		private Label label1;

		private LfTextBox tbProfileName;

		private Button btnOK;

		private Button btnCancel;

		private Button btnHelp;

		private RepositoryInfo repInfo;

		private Label label2;

		public ConnectionProfile Profile
		{
			[DebuggerStepThrough]
			get
			{
				return m_Profile;
			}
			[DebuggerStepThrough]
			set
			{
				m_Profile = value;
			}
		}

		public ConnectionProfileEditor(ConnectionProfileManager mgr, bool system)
		{
			InitializeComponent();
			tbProfileName.Validating += new CancelEventHandler(tbProfileName_Validating);
			connectionProfileManager = mgr;
			isSystemProfile = system;
			LfHelpProvider.RegisterControl(this, 560);
			repInfo.HasBeenValidatedChanged += new EventHandler(repInfo_HasBeenValidatedChanged);
		}

		protected override void OnLoad(EventArgs e)
		{
			// This runs before base.OnLoad raises Load, so an existing profile is marked validated
			// before ConnectionProfileEditor_Load calls IsValid; the flag is set while Loading is
			// true.
			if (m_Profile != null)
			{
				repInfo.Loading = true;
				repInfo.HasBeenValidated = true;
				repInfo.Loading = false;
			}
			base.OnLoad(e);
		}

		private void tbProfileName_Validating(object sender, CancelEventArgs e)
		{
			// A read-only name box means an existing profile whose name is fixed, so no name check
			// applies.
			if (tbProfileName.ReadOnly)
			{
				return;
			}
			e.Cancel = false;
			if (connectionProfileManager != null)
			{
				if (isSystemProfile)
				{
					e.Cancel = !connectionProfileManager.ValidateSystemName(tbProfileName.Text);
				}
				else
				{
					// User profile names are stored as the Windows user name, then "__@", then the
					// typed text, so user jo typing scans gives jo__@scans; this check must use
					// the same form that btnOK_Click stores.
					e.Cancel = !connectionProfileManager.ValidateUserName(Environment.UserName + "__@" + tbProfileName.Text);
				}
			}
			// Cancelling keeps focus in the name box after the error is shown.
			if (e.Cancel)
			{
				System.Exception ex = ER.NewException(211, null, new object[1]
				{
					tbProfileName.Text
				});
				RtlMessageBox.ShowError(this, ex.Message, "Obnevio Scanning 10.3");
				BaseProject.ShowErrorMessage(ex);
			}
			IsValid();
		}

		private void IsValid()
		{
			btnOK.Enabled = (!string.IsNullOrEmpty(tbProfileName.Text) && repInfo.HasBeenValidated);
		}

		private void ConnectionProfileEditor_Load(object sender, EventArgs e)
		{
			if (m_Profile == null || string.IsNullOrEmpty(m_Profile.ProfileName))
			{
				m_Profile = new ConnectionProfile();
			}
			else
			{
				tbProfileName.Text = m_Profile.SimpleProfileName;
				tbProfileName.ReadOnly = true;
				repInfo.Select();
			}
			// The flag is true only for a new profile, and m_Profile is never null here after the
			// branch above.
			repInfo.LoadFromProfile(m_Profile, m_Profile == null || string.IsNullOrEmpty(m_Profile.ProfileName));
			IsValid();
		}

		private void repInfo_HasBeenValidatedChanged(object sender, EventArgs e)
		{
			IsValid();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (m_Profile == null)
			{
				m_Profile = new ConnectionProfile();
			}
			// Only a new profile gets a name here; an existing one keeps its stored full name.
			if (string.IsNullOrEmpty(m_Profile.ProfileName))
			{
				if (isSystemProfile)
				{
					m_Profile.ProfileName = tbProfileName.Text;
				}
				else
				{
					m_Profile.ProfileName = Environment.UserName + "__@" + tbProfileName.Text;
				}
			}
			if (!repInfo.SetConnectionProfile(m_Profile))
			{
				// btnOK carries DialogResult.OK, so resetting it keeps the dialog open when
				// repInfo rejects the settings.
				base.DialogResult = DialogResult.None;
			}
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			LfHelpProvider.ShowHelp(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(Obnevio.BatchProcessor.UI.ConnectionProfileEditor));
			label1 = new System.Windows.Forms.Label();
			tbProfileName = new Obnevio.UI.LfTextBox();
			btnOK = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			btnHelp = new System.Windows.Forms.Button();
			repInfo = new Obnevio.BatchProcessor.UI.RepositoryInfo();
			label2 = new System.Windows.Forms.Label();
			SuspendLayout();
			componentResourceManager.ApplyResources(label1, "label1");
			label1.Name = "label1";
			componentResourceManager.ApplyResources(tbProfileName, "tbProfileName");
			tbProfileName.Name = "tbProfileName";
			componentResourceManager.ApplyResources(btnOK, "btnOK");
			btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			btnOK.Name = "btnOK";
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new System.EventHandler(btnOK_Click);
			componentResourceManager.ApplyResources(btnCancel, "btnCancel");
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Name = "btnCancel";
			btnCancel.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(btnHelp, "btnHelp");
			btnHelp.Name = "btnHelp";
			btnHelp.UseVisualStyleBackColor = true;
			btnHelp.Click += new System.EventHandler(btnHelp_Click);
			componentResourceManager.ApplyResources(repInfo, "repInfo");
			repInfo.HasBeenValidated = false;
			repInfo.Loading = false;
			repInfo.MinimumSize = new System.Drawing.Size(165, 200);
			repInfo.Name = "repInfo";
			componentResourceManager.ApplyResources(label2, "label2");
			label2.ForeColor = System.Drawing.SystemColors.InfoText;
			label2.Name = "label2";
			AcceptButton = btnOK;
			componentResourceManager.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = btnCancel;
			Controls.Add(label2);
			Controls.Add(repInfo);
			Controls.Add(btnHelp);
			Controls.Add(btnCancel);
			Controls.Add(btnOK);
			Controls.Add(tbProfileName);
			Controls.Add(label1);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ConnectionProfileEditor";
			ShowIcon = false;
			ShowInTaskbar = false;
			Load += new System.EventHandler(ConnectionProfileEditor_Load);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
