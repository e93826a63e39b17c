using System.Security;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Passwords arrive as SecureString so plain text never has to pass through this contract.
    /// </summary>
    internal interface IChangePassword
    {
        /// <summary>
        /// Change the password of the user.
        /// </summary>
        /// <param name="user">User name.</param>
        /// <param name="oldPassword">Old password in secure string.</param>
        /// <param name="newPassword">New password in secure string.</param>
        void ChangePassword(string user, SecureString oldPassword, SecureString newPassword);
    }
}
