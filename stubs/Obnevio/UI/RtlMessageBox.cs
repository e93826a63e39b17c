// Stand-in for the vendor's Obnevio.UI message box: a MessageBox that reads right to left for
// right-to-left cultures. Without an interactive desktop the message goes to standard error instead.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Obnevio.UI
{
    public static class RtlMessageBox
    {
        /// <summary>
        /// Without an interactive desktop, writes the message to standard error and returns OK.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (!Stubs.Desktop.IsInteractive)
            {
                Console.Error.WriteLine(String.IsNullOrEmpty(caption) ? text : caption + ": " + text);
                return DialogResult.OK;
            }
            MessageBoxOptions options = 0;
            Control control = owner as Control;
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft || (control != null && control.RightToLeft == RightToLeft.Yes))
                options = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
            return MessageBox.Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, options);
        }

        public static DialogResult ShowError(IWin32Window owner, string text, string caption)
        {
            return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

namespace Stubs
{
    internal static class Desktop
    {
        /// <summary>
        /// False when OBNEVIO_NO_DIALOGS is set, when the process is not interactive, or on Unix
        /// without DISPLAY. Mono always reports UserInteractive false, so there only DISPLAY counts.
        /// </summary>
        public static bool IsInteractive
        {
            get
            {
                if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("OBNEVIO_NO_DIALOGS")))
                    return false;
                if (Type.GetType("Mono.Runtime") == null && !Environment.UserInteractive)
                    return false;
                if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                    return !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
                return true;
            }
        }
    }
}
