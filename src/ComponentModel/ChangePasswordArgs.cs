using System;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// defines the args of event changePassword.  This event will allow user to prompt for password when attempting to login and the
    /// repository indicates the user changePasswordt and later to change password.
    /// </summary>
    public class ChangePasswordArgs
    {
        /// <summary>
        /// defines the change password event
        /// </summary>
        /// <param name="source">the object invoking this event</param>
        /// <param name="args">the arguments passed back and forward between this library and the client</param>
        public delegate void ChangeConnectionPassword(object source, ChangePasswordArgs args);

        /// <summary>
        /// Filled in by the handler to report whether the change worked and, if not, why.
        /// </summary>
        bool successful;
        System.Exception error;
        Obnevio.SecureString oldPassword;
        Obnevio.SecureString newPassword;
        string repository;
        string user;

        /// <summary>
        /// defines a new instance of the change password event args
        /// </summary>
        /// <param name="repository">The repository being connected to</param>
        /// <param name="user">The user name for the connection</param>
        /// <param name="oldPassword">The old password for the connection</param>
        /// <param name="newPassword">The new password for the connection</param>
        public ChangePasswordArgs(string repository, string user, Obnevio.SecureString oldPassword, Obnevio.SecureString newPassword)
        {
            // The passwords are kept as given, not copied, so the caller and the handler share the
            // same SecureString instances.
            this.repository = repository;
            this.user = user;
            this.oldPassword = oldPassword;
            this.newPassword = newPassword;
            // A new request starts out as not successful with no error until the handler reports a
            // result.
            this.successful = false;
            this.error = null;
        }

        /// <summary>
        /// indicates whether the password was successfully changed
        /// </summary>
        public bool Successful { get { return successful; } set { successful = value; } }

        /// <summary>
        /// The reason why the password change failed
        /// </summary>
        public System.Exception Error { get { return error; } set { error = value; } }
        
        /// <summary>
        /// The repository that indicates the password should be changed
        /// </summary>
        public string Repository { get { return repository; } }
        
        /// <summary>
        /// The user that indicates the password should be changed
        /// </summary>
        public string User { get { return user; } }

        /// <summary>
        /// The old password
        /// </summary>
        public Obnevio.SecureString OldPassword { get { return oldPassword; } }

        /// <summary>
        /// The new password
        /// </summary>
        public Obnevio.SecureString NewPassword { get { return newPassword; } }

        /// <summary>
        /// sets the change password results
        /// </summary>
        /// <param name="error">The reason the change password failed</param>
        public void SetPasswordChangeResults(System.Exception error)
        {
            // Always marks the change as failed, even when error is null; success has to be set
            // through Successful.
            this.error = error;
            this.successful = false;
        }
    }
}
