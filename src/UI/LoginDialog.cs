/*
 * Collects login credentials for a repository, choosing between Windows authentication and a typed
 * name and password. Both radio buttons and the form's Load event call DoEnable, which enables the
 * two text boxes only while LfAuthentication is checked. The User and Password getters return an
 * empty string when that radio is not checked. Setting User to a non-empty value checks it, fills
 * the name and moves focus to the password box.
 */
using System;
using System.Windows.Forms;
using Obnevio.UI;

namespace Obnevio.BatchProcessor.UI;

public partial class LoginDialog : Form
{
	public LoginDialog()
	{
		InitializeComponent();
	}

	#region Event handlers

	private void WindowAuthentication_CheckedChanged(object sender, EventArgs e)
	{
		DoEnable();
	}

	private void LfAuthentication_CheckedChanged(object sender, EventArgs e)
	{
		DoEnable();
	}

	#endregion

	#region Implementation

	///<summary>
	/// Enable/disable user name and password.
	/// </summary>
	private void DoEnable()
	{
		// Text typed earlier stays in the boxes while they are disabled; the User and Password
		// getters hide it instead.
		UserName.Enabled = LfAuthentication.Checked;
		UserPassword.Enabled = LfAuthentication.Checked;
	}

	#endregion

	#region Public Properties

	///<summary>
	/// Get or set the user name.
	/// </summary>
	public string User
	{
		get
		{
			if (LfAuthentication.Checked)
			{
				return UserName.Text;
			}
			else
			{
				return string.Empty;
			}
		}

		set
		{
			// A null or empty name only unchecks LfAuthentication and leaves the UserName text as
			// it was.
			if (string.IsNullOrEmpty(value))
			{
				LfAuthentication.Checked = false;
				return;
			}

			LfAuthentication.Checked = true;
			UserName.Text = value;
			// The name is already filled, so the cursor goes straight to the password.
			UserPassword.Select();
		}
	}
	public string Repository
	{
		get
		{
			return uxRepository.Text;
		}

		set
		{
			uxRepository.Text = value;
		}
	}
	/// <summary>
	/// Get user password.
	/// </summary>
	public string Password
	{
		get
		{
			if (LfAuthentication.Checked)
			{
				return UserPassword.Text;
			}
			else
			{
				return string.Empty;
			}
		}
	}


	private void LoginDialog_Load(object sender, EventArgs e)
	{
		// The designer sets WindowAuthentication.Checked before attaching its handler, so no
		// CheckedChanged fires for that default; this call applies it.
		DoEnable();
	}

	#endregion

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
}
