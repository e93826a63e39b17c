/*
 * Shows a modal dialog that collects an old password and a new, confirmed one for a displayed user
 * and repository, then passes the change to an IChangePassword. ShowChangePassword puts the
 * connection in Tag and subscribes a static handler to the ChangePassword event. Clicking OK
 * builds a ChangePasswordArgs and raises that event. The handler calls args.ChangePassword with
 * the connection, which records either success or the thrown exception. The dialog closes with OK
 * only on success; otherwise it shows the wrapped error and stays open.
 */
using System;
using Obnevio.BatchProcessor.ComponentModel;
using System.Windows.Forms;
using Obnevio.BatchProcessor;
using Obnevio.Project;

namespace Obnevio.UI
{
    internal partial class ChangePasswordDialog : Form
    {
        public delegate void RequestChangePasswordDelegate(object sender, ChangePasswordArgs e);

        public ChangePasswordDialog()
        {
            InitializeComponent();
        }

        public event RequestChangePasswordDelegate ChangePassword;

        /// <summary>
        /// With no subscriber the args stay unsuccessful with a null Error, so the dialog stays
        /// open without any message.
        /// </summary>
        protected virtual void OnChangePassword(ChangePasswordArgs args)
        {
            if (ChangePassword != null)
            {
                ChangePassword(this, args);
            }
        }

        public string User
        {
            get { return uxUser.Text; }
            set { uxUser.Text = value; }
        }

        public string Repository
        {
            get { return uxRepository.Text; }
            set { uxRepository.Text = value; }
        }

        /// <summary>
        /// The form closes with OK only after a successful change. uxOk carries no DialogResult,
        /// because Mono closes a modal form as soon as a button sets one.
        /// </summary>
        private void uxOk_Click(object sender, EventArgs e)
        {
            // The confirmation box is not passed on, because the OK button is only enabled while
            // it matches the new password.
            ChangePasswordArgs args = new ChangePasswordArgs(
                                        uxRepository.Text, 
                                        uxUser.Text, 
                                        new SecureString(uxOldPassword.Text), 
                                        new SecureString(uxNewPassword.Text));

            OnChangePassword(args);
            if (args.Successful)
            {
                this.DialogResult = DialogResult.OK;
            }
            if (args.Successful == false)
            {
                //change the dialog result so it doesn't close
                this.DialogResult = DialogResult.None;

                // A failure without an Error leaves the dialog open without showing anything.
                if (args.Error != null)
                {
                    // The error is wrapped as PasswordChangeFailed (207), with its own message as
                    // the format argument and itself as the inner exception.
                    Exception ex = ER.NewException(ER.PasswordChangeFailed, args.Error, args.Error.Message);

                    RtlMessageBox.ShowError(this, ex.Message, "Obnevio Scanning 10.3");
                    BaseProject.ShowErrorMessage(ex);
                }
            }
        }

        public static bool ShowChangePassword(IWin32Window window, IChangePassword conn, string userName, string repository)
        {
            // With no open forms the method returns false without showing the dialog.
            if (Application.OpenForms.Count == 0)
                return false;

            using (ChangePasswordDialog dlg = new ChangePasswordDialog())
            {
                dlg.User = userName;
                dlg.Repository = repository;
                dlg.ChangePassword += dlg_ChangePassword;
                // The static handler only receives the sender, so Tag carries the connection to
                // it.
                dlg.Tag = conn;

                // Both branches clear Tag and unsubscribe the handler before the dialog is
                // disposed.
                if (dlg.ShowDialog(window) == DialogResult.OK)
                {
                    dlg.Tag = null;
                    dlg.ChangePassword -= dlg_ChangePassword;
                    return true;
                }
                else
                {
                    dlg.Tag = null;
                    dlg.ChangePassword -= dlg_ChangePassword;
                    return false;
                }
            }
        }

        private static void dlg_ChangePassword(object sender, ChangePasswordArgs e)
        {
            // A Tag that is not an IChangePassword gives a null conn. The resulting
            // NullReferenceException is raised inside the try in ChangePasswordArgs.ChangePassword
            // and recorded as the error.
            IChangePassword conn = (sender as ChangePasswordDialog).Tag as IChangePassword;
            e.ChangePassword(conn);
        }

        private void NewPasswordTextChanged(object sender, EventArgs e)
        {
            // Both password boxes share this handler. OK stays enabled while the texts are equal,
            // including when both are empty.
            uxOk.Enabled = (uxNewPassword.Text == uxConfirmNewPassword.Text);
        }
    }

    [Serializable]
    internal class ChangePasswordArgs : EventArgs
    {
        private bool successful;
        private Exception error;
        private SecureString oldPassword;
        private SecureString newPassword;
        private string repository;
        private string user;

        public ChangePasswordArgs(string repository, string user, SecureString oldPassword, SecureString newPassword)
        {
            this.repository = repository;
            this.user = user;
            this.oldPassword = oldPassword;
            this.newPassword = newPassword;
            this.successful = false;
            this.error = null;
        }

        private void SetPasswordChangeResults()
        {
            this.successful = true;
        }

        private void SetPasswordChangeResults(Exception error)
        {
            this.error = error;
            this.successful = false;
        }

        /// <summary>
        /// successful becomes true only if the changer returns normally. Any exception is caught
        /// and stored in Error instead of propagating.
        /// </summary>
        public virtual void ChangePassword(IChangePassword passwordChanger)
        {
            try
            {
                passwordChanger.ChangePassword(user, oldPassword, newPassword);
                SetPasswordChangeResults();
            }
            catch (Exception e)
            {
                SetPasswordChangeResults(e);
            }
        }

        public bool Successful
        {
            get { return successful; }
        }

        public Exception Error
        {
            get { return error; }
        }

        public string Repository
        {
            get { return repository; }
        }

        public string User
        {
            get { return user; }
        }
    }
}
