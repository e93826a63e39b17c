/*
 * Edits a connection profile's server, repository, user and password, and can test them against
 * the server. The constructor fills the server list, and leaving the server box loads that
 * server's repositories. LoadFromProfile copies a profile in and keeps its stored password in
 * userPassword. SetConnectionProfile and Validate use that stored password unless a key press in
 * the password box has set hasPasswordBeenModified, in which case they take the typed text. Edits
 * clear the validation message, and selection changes or focus loss raise ValueChanged. EditValue
 * and ProcessDialogKey add keyboard navigation and editing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obnevio.ComponentModel;

namespace Obnevio.BatchProcessor.UI;

public partial class RepositoryInfoControl : UserControl
{
	public RepositoryInfoControl()
	{
		serverList = new List<string>();
		repositoryList = new List<string>();
		InitializeComponent();

		// Leave reloads the repositories for whatever server text is present when focus moves on.
		// The LostFocus handlers only raise ValueChanged.
		cbServer.Leave += new EventHandler(RefreshRepositories);
		cbServer.LostFocus += new EventHandler(cbServer_LostFocus);
		cbServer.VisibleChanged += new EventHandler(cbServer_VisibleChanged);
		cbServer.Resize += new EventHandler(cbServer_Resize);
		cbRepository.LostFocus += new EventHandler(cbRepository_LostFocus);
		cbRepository.VisibleChanged += new EventHandler(cbRepository_VisibleChanged);
		cbRepository.Resize += new EventHandler(cbRepository_Resize);
		tbUser.LostFocus += new EventHandler(tbUser_LostFocus);
		tbPassword.LostFocus += new EventHandler(tbPassword_LostFocus);
		// The first real key press in the password box switches the password source from the
		// stored value to the typed text.
		tbPassword.KeyDown += new KeyEventHandler(ClearPassword);

		// Loads the server list without forcing a reload and preselects the first server;
		// ValueChanged has no subscribers yet at this point.
		RefreshServers(false);
	}

	public event EventHandler ValueChanged;

	public bool ReadOnly
	{
		get
		{
			return readOnly;
		}

		set
		{
			// The four inputs are toggled only on a real change; the validate button and the
			// details link stay enabled.
			if (readOnly != value)
			{
				readOnly = value;
				cbServer.Enabled = !readOnly;
				cbRepository.Enabled = !readOnly;
				tbUser.Enabled = !readOnly;
				tbPassword.Enabled = !readOnly;
			}
		}
	}

	public IPropertySelector Container
	{
		get
		{
			return container;
		}

		set
		{
			container = value;
		}
	}

	public bool SetConnectionProfile(ConnectionProfile profile)
	{
		// Always returns true when it does not throw. The password comes from the box only after
		// the user typed in it; otherwise it comes from userPassword, which is null until
		// LoadFromProfile runs.
		if (profile == null)
		{
			throw ER.NewArgumentNullException("profile");
		}

		profile.Server = cbServer.Text;
		profile.Repository = cbRepository.Text;
		profile.User = tbUser.Text;
		if (hasPasswordBeenModified)
		{
			profile.Password = tbPassword.Text;
		}
		else
		{
			profile.AssignPassword(userPassword);
		}

		return true;
	}

	public bool ValidateUser()
	{

		// Unlike the validate button, this does not set ValidationResult, so no message or details
		// link appears.
		return Validate();
	}

	public void LoadFromProfile(ConnectionProfile profile, bool bNew)
	{
		if (profile == null)
		{
			// A null profile blanks every field and drops the stored password.
			cbServer.Text = string.Empty;
			cbRepository.Text = string.Empty;
			tbUser.Text = string.Empty;
			tbPassword.Text = string.Empty;
			hasPasswordBeenModified = false;
			userPassword = null;
			return;
		}

		cbServer.Text = profile.Server;
		// Adds the profile's repository as an item so it can be shown before the server's
		// repositories have been loaded.
		if (!cbRepository.Items.Contains(profile.Repository))
		{
			cbRepository.Items.Add(profile.Repository);
		}
		cbRepository.Text = profile.Repository;
		tbUser.Text = profile.User;
		// The password is shown only when the profile has a user name.
		tbPassword.Text = string.IsNullOrEmpty(profile.User) ? string.Empty : profile.Password;
		hasPasswordBeenModified = false;
		// The stored password is later used by SetConnectionProfile and Validate for as long as
		// the box has not been typed into.
		userPassword = profile.ToConnectionInfo().password.Clone();
		if (bNew)
		{
			// For a new profile only the visible box is emptied; userPassword still holds the
			// profile's password.
			tbPassword.Text = string.Empty;
		}
	}

	public void ResetValidation()
	{
		ValidationResult.Text = string.Empty;
	}

	public void SelectFirst()
	{
		cbServer.SelectAll();
		cbServer.Select();
	}

	public void EditValue()
	{
		// Acts on whichever input has focus. A combo opens its drop-down. The user box moves to
		// the password box, the password box moves to the validate button, and the button runs
		// validation. The details link shows the details and returns to the server box.
		if (cbServer.Focused)
		{
			cbServer.DroppedDown = true;
			// The close handler removes this subscription, so each open triggers it only once.
			cbServer.DropDownClosed += new EventHandler(cbServer_DropDownClosed);
		}
		else if (cbRepository.Focused)
		{
			cbRepository.DroppedDown = true;
			cbRepository.DropDownClosed += new EventHandler(cbRepository_DropDownClosed);
		}
		else if (tbUser.Focused)
		{
			tbPassword.SelectAll();
			tbPassword.Select();
		}
		else if (tbPassword.Focused)
		{
			btnValidate.Select();
		}
		else if (btnValidate.Focused)
		{
			btnValidate_Click(btnValidate, EventArgs.Empty);
		}
		else if (ValidationDetails.Focused)
		{
			// Fakes a left click on the link's first link so the usual click handler runs.
			ValidationDetails_LinkClicked(ValidationDetails, new LinkLabelLinkClickedEventArgs(ValidationDetails.Links[0], MouseButtons.Left));
			cbServer.SelectAll();
			cbServer.Select();
		}
	}

	// Callback method for the server drop down event
	private void cbServer_DropDownClosed(object sender, EventArgs e)
	{
		// Unsubscribes first, then moves to the repository box with its text selected.
		cbServer.DropDownClosed -= new EventHandler(cbServer_DropDownClosed);
		cbRepository.SelectAll();
		cbRepository.Select();
	}

	// Callback method for the repository drop down event
	private void cbRepository_DropDownClosed(object sender, EventArgs e)
	{
		cbRepository.DropDownClosed -= new EventHandler(cbRepository_DropDownClosed);
	}

	private void cbServer_VisibleChanged(object sender, EventArgs e)
	{
		// Clears any text highlight when the combo is shown or resized; the three handlers below
		// do the same.
		cbServer.SelectionLength = 0;
	}

	private void cbRepository_VisibleChanged(object sender, EventArgs e)
	{
		cbRepository.SelectionLength = 0;
	}

	private void cbServer_Resize(object sender, EventArgs e)
	{
		cbServer.SelectionLength = 0;
	}

	private void cbRepository_Resize(object sender, EventArgs e)
	{
		cbRepository.SelectionLength = 0;
	}

	private void RefreshServers(bool force)
	{
        if (force)
        {
            // force empties the list so the query below runs again.
            cbServer.Items.Clear();
        }

        // The servers are queried only when the list is empty, so calls without force keep the
        // existing items.
        if (cbServer.Items.Count == 0)
        {
            // The wait cursor covers the server query, and the previous cursor is restored
            // afterwards.
            Cursor old = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
			cbServer.Items.AddRange(ComponentModel.LFSO92.Lfso92Connection.Servers.ToArray());
			cbServer.AutoCompleteSource = AutoCompleteSource.ListItems;
			cbServer.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            Cursor.Current = old;
        }
		if (cbServer.Items.Count > 0)
		{
			// Preselecting raises SelectedIndexChanged, which clears the result and raises
			// ValueChanged.
			cbServer.SelectedIndex = 0;
		}

		// Item height times item count plus 4, capped by the space below the combo. For example,
		// ItemHeight 15 and 3 items give 49, but only 40 pixels of space below give 40.
		cbServer.DropDownHeight = Math.Min((cbServer.ItemHeight * cbServer.Items.Count + 4), (Height - cbServer.Bottom));
	}

	// Callback method for the server leave event to refresh the repository list
	private void RefreshRepositories(object sender, EventArgs e)
	{
		try
		{
			// Returns early, keeping the current list, when the text is empty or matches the last
			// loaded server.
			if (string.IsNullOrEmpty(cbServer.Text))
			{
				return;
			}

			if (cbServer.Text == lastSelectedServer)
			{
				return;
			}
			// Recorded before the query, so if the query fails the same server is not queried
			// again until a different one is chosen.
			lastSelectedServer = cbServer.Text;
			cbRepository.Items.Clear();

			cbRepository.Items.AddRange(ComponentModel.LFSO92.Lfso92Connection.GetServerRepositories(lastSelectedServer, false).ToArray());
			cbRepository.AutoCompleteSource = AutoCompleteSource.ListItems;
			cbRepository.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
		}
		catch (Exception ex)
		{
			// After the error is shown, execution continues to the selection and sizing code
			// below.
			Project.BaseProject.ShowErrorMessage(ER.NewException(ERROR.ERR_FAIL, ex));
		}

		if (cbRepository.Items.Count > 0)
		{
			cbRepository.SelectedIndex = 0;
		}

		// Math.Max reserves one row for an empty list: 0 items and ItemHeight 15 give 19 before
		// the cap.
		cbRepository.DropDownHeight = Math.Min((cbRepository.ItemHeight * Math.Max(cbRepository.Items.Count, 1) + 4), (Height - cbRepository.Bottom));
	}

	// Callback method for the password textbox key down event
	private void ClearPassword(object sender, KeyEventArgs e)
	{
		// Control, Shift and Tab are ignored so that tabbing into the box or holding a modifier
		// does not wipe the stored password.
		if (e.KeyCode == Keys.ControlKey ||
			e.KeyCode == Keys.ShiftKey ||
			e.KeyCode == Keys.Tab)
		{
			return;
		}
		if (!hasPasswordBeenModified && !hasPasswordBeenModified)
		{
			// Only the first real key press clears the box. Setting Text also fires TextChanged,
			// which clears the validation message.
			hasPasswordBeenModified = true;
			tbPassword.Text = string.Empty;
		}
	}

	// Quick user validation
	private bool Validate()
	{
		try
		{
			// Builds a temporary profile from the fields, using the same password rule as
			// SetConnectionProfile.
			ConnectionProfile profile = new ConnectionProfile();
			profile.User = tbUser.Text;
			if (hasPasswordBeenModified)
			{
				profile.Password = tbPassword.Text;
			}
			else
			{
				profile.AssignPassword(userPassword);
			}

			profile.Repository = cbRepository.Text;
			profile.Server = cbServer.Text;

			ConnectionInfo conInfo = profile.ToConnectionInfo(BatchProcessor.Properties.Resources.ApplicationName);
			ComponentModel.LFSO92.Lfso92Connection lfsoConnection = new ComponentModel.LFSO92.Lfso92Connection(conInfo);
			ComponentModel.LFSO92.Lfso92Connection.ValidationCallback validationCallbackDelegate = new ComponentModel.LFSO92.Lfso92Connection.ValidationCallback(Progress);

			// Progress receives the connection's progress updates. errorDetails is cleared only on
			// success; each catch below sets it.
			if (lfsoConnection.Validate(conInfo, validationCallbackDelegate))
			{
				errorDetails = string.Empty;
				return true;
			}
		}
		catch (LFSOException ex)
		{
			// Login errors keep only the message, while the other branches below keep the
			// exception's full ToString text.
			Exception lfEx = ER.NewException(ERROR.ERR_FAIL_LOGIN, ex, ex.Message);
			errorDetails = lfEx.Message;
		}
		catch (System.ComponentModel.Win32Exception ex)
		{
			// This one native error code is reported as a cannot-connect error.
			if (ex.NativeErrorCode == -2147467259)
			{
				Exception ex2 = ER.NewException(ERROR.ERR_CANNOT_CONNECT_TO_SERVER, ex);
				errorDetails = ex2.Message;
			}
			else
			{
				Exception ex2 = ER.NewException(ERROR.ERR_FAIL_LOGIN, ex, ex.Message);
				errorDetails = ex2.ToString();
			}
		}
		catch (Exception ex)
		{
			Exception ex2 = ER.NewException(ERROR.ERR_FAIL_LOGIN, ex, ex.Message);
			errorDetails = ex2.ToString();
		}

		return false;
	}

	// User validation button click callback
	private void btnValidate_Click(object sender, EventArgs e)
	{
		bool bValidated = Validate();

		// Set after Validate so that ValidationResults_TextChanged sees the new errorDetails when
		// choosing colour and link visibility.
		ValidationResult.Text = bValidated ?
			BatchProcessor.Properties.Resources.ValidationSuccess :
			BatchProcessor.Properties.Resources.ValidationFail;

		// With no error details, the container moves to its next property; otherwise focus goes to
		// the details link, where EditValue can open the details.
		if (string.IsNullOrEmpty(errorDetails))
		{
			if (Container != null)
			{
				Container.SelectNextProperty();
			}
		}
		else
		{
			ValidationDetails.Select();
		}
	}

	// Progress bar update
	private void Progress(int progress)
	{
		pbValidate.Value = progress;
	}

	// Server selection changed event callback
	private void cbServer_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Selection changes clear the result and notify subscribers. Typing, handled in
		// TextUpdate, only clears it, and notification waits for LostFocus.
		ValidationResult.Text = string.Empty;
		if (ValueChanged != null)
		{
			ValueChanged(this, EventArgs.Empty);
		}
	}

	// Repository selection changed event callback
	private void cbRepository_SelectedIndexChanged(object sender, EventArgs e)
	{
		ValidationResult.Text = string.Empty;
		if (ValueChanged != null)
		{
			ValueChanged(this, EventArgs.Empty);
		}
	}

	// Server text changed event callback
	private void cbServer_TextUpdate(object sender, EventArgs e)
	{
		ValidationResult.Text = string.Empty;
	}

	// Repository text changed event callback
	private void cbRepository_TextUpdate(object sender, EventArgs e)
	{
		ValidationResult.Text = string.Empty;
	}

	// user name text changed event callback
	private void tbUser_TextChanged(object sender, EventArgs e)
	{
		ValidationResult.Text = string.Empty;
	}

	// password text changed event callback
	private void tbPassword_TextChanged(object sender, EventArgs e)
	{
		ValidationResult.Text = string.Empty;
	}

	// Server text lost focus event callback
	private void cbServer_LostFocus(object sender, EventArgs e)
	{
		if (ValueChanged != null)
		{
			ValueChanged(this, EventArgs.Empty);
		}
	}

	// Repository text lost focus event callback
	private void cbRepository_LostFocus(object sender, EventArgs e)
	{
		if (ValueChanged != null)
		{
			ValueChanged(this, EventArgs.Empty);
		}
	}

	// user name text lost focus event callback
	private void tbUser_LostFocus(object sender, EventArgs e)
	{
		if (ValueChanged != null)
		{
			ValueChanged(this, EventArgs.Empty);
		}
	}

	// password text lost focus event callback
	private void tbPassword_LostFocus(object sender, EventArgs e)
	{
		if (ValueChanged != null)
		{
			ValueChanged(this, EventArgs.Empty);
		}
	}

	// Display validation results
	private void ValidationResults_TextChanged(object sender, EventArgs e)
	{
		// A non-empty result is shown in red with the details link and icon when errorDetails is
		// set, and in ControlText without them otherwise. ResetValidation's empty text hides all
		// three.
		bool error = !string.IsNullOrEmpty(errorDetails);
		ValidationResult.Visible = !string.IsNullOrEmpty(ValidationResult.Text);
		ValidationResult.ForeColor = error ? errorTextColor : SystemColors.ControlText;
		ValidationDetails.Visible = ValidationResult.Visible && error;
		ValidationDetailsImage.Visible = ValidationResult.Visible && error;
	}

	// Display validation error details
	private void ValidationDetails_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		ShowValidationDetails();
	}

	// Display validation error details
	private void ValidationDetailsImage_Click(object sender, EventArgs e)
	{
		ShowValidationDetails();
	}

	// Display validation error details
	private void ShowValidationDetails()
	{
		// Shows errorDetails in a message box owned by this control, with a fixed caption.
		Obnevio.UI.RtlMessageBox.Show(this,
			errorDetails,
			"Obnevio Scanning 10.3",
			MessageBoxButtons.OK,
			MessageBoxIcon.Information);
	}

	protected override bool ProcessDialogKey(Keys keyData)
	{
		// Ctrl+A selects all the text in whichever input has focus and consumes the key.
		if (keyData == (Keys.A | Keys.Control))
		{
			if (cbServer.Focused)
			{
				cbServer.SelectAll();
				return true;
			}

			if (cbRepository.Focused)
			{
				cbRepository.SelectAll();
				return true;
			}

			if (tbUser.Focused)
			{
				tbUser.SelectAll();
				return true;
			}

			if (tbPassword.Focused)
			{
				tbPassword.SelectAll();
				return true;
			}
		}
		else if (keyData == Keys.Delete)
		{
			// Delete is handled by hand in the combos: it removes the selection, or the character
			// after the caret, then puts the caret back. For example, "server" with the caret at 2
			// becomes "sever" with the caret still at 2. At the end of the text nothing is
			// removed, but the key is still consumed.
			if (cbServer.Focused)
			{
				if (cbServer.SelectionLength > 0)
				{
					int pos = cbServer.SelectionStart;
					cbServer.Text = cbServer.Text.Remove(cbServer.SelectionStart, cbServer.SelectionLength);
					cbServer.SelectionStart = pos;
				}
				else if (cbServer.SelectionStart < cbServer.Text.Length)
				{
					int pos = cbServer.SelectionStart;
					cbServer.Text = cbServer.Text.Remove(cbServer.SelectionStart, 1);
					cbServer.SelectionStart = pos;
				}
				return true;
			}
			if (cbRepository.Focused)
			{
				if (cbRepository.SelectionLength > 0)
				{
					int pos = cbRepository.SelectionStart;
					cbRepository.Text = cbRepository.Text.Remove(cbRepository.SelectionStart, cbRepository.SelectionLength);
					cbRepository.SelectionStart = pos;
				}
				else if (cbRepository.SelectionStart < cbRepository.Text.Length)
				{
					int pos = cbRepository.SelectionStart;
					cbRepository.Text = cbRepository.Text.Remove(cbRepository.SelectionStart, 1);
					cbRepository.SelectionStart = pos;
				}
				return true;
			}
		}
		// Any other key, or a key whose target input lacks focus, takes the default handling.
		return base.ProcessDialogKey(keyData);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
}
