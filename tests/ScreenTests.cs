/*
 * Drives the Windows Forms screens against the Demo repository: login, change password, the
 * profile editor, the repository info controls, LFCEConnectionControl, the field constraint
 * editor, the tag edit control, and the property-grid editors for a profile and a folder. Each
 * test shows its screen on a host form, finds child controls by name through Find, and raises
 * protected On... handlers through Raise. The constructor installs PumpContext as the
 * synchronization context and captures Console.Error in messages. WaitFor drains that context and
 * the message queue until a condition holds. Dispose restores the error writer, the environment
 * variable and the context, and closes the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obnevio.BatchProcessor;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.Design;
using Obnevio.BatchProcessor.UI;
using Obnevio.UI;
using Xunit;

// Drives the screens as a user would: fills fields, raises key and focus events, clicks, reads back.
[Collection("Screens")]
public class ScreenTests : IDisposable
{
    /// <summary>
    /// Shown in the constructor and disposed in Dispose; screens are shown with it as owner or
    /// added to its controls.
    /// </summary>
    readonly Form host = new Form();
    readonly PumpContext context = new PumpContext();
    /// <summary>
    /// Collects everything written to Console.Error during a test; the assertions search it for
    /// message text.
    /// </summary>
    readonly StringWriter messages = new StringWriter();
    readonly TextWriter oldError = Console.Error;
    /// <summary>
    /// Saved so Dispose can restore the variable to its value from before the test, null included.
    /// </summary>
    readonly string noDialogs = Environment.GetEnvironmentVariable("OBNEVIO_NO_DIALOGS");

    public ScreenTests()
    {
        // The tests expect message text to arrive in messages while this variable is set.
        Environment.SetEnvironmentVariable("OBNEVIO_NO_DIALOGS", "1");
        // Mono's Windows Forms context posts to the thread that first made a control, which may be
        // another test's thread: the workers' completions are pumped here instead.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        SynchronizationContext.SetSynchronizationContext(context);
        // Redirects Console.Error for the whole process until Dispose restores it.
        Console.SetError(messages);
        host.Show();
    }

    public void Dispose()
    {
        // The host goes first, which disposes the controls added to it, before the connection is
        // closed and the process-wide settings are restored.
        host.Dispose();
        ConnectionManager.CloseConnection(Guid.Empty);
        Console.SetError(oldError);
        Environment.SetEnvironmentVariable("OBNEVIO_NO_DIALOGS", noDialogs);
        SynchronizationContext.SetSynchronizationContext(null);
        WindowsFormsSynchronizationContext.AutoInstall = true;
    }

    [Fact]
    public void LoginDialogSwitchesBetweenWindowsAndRepositoryLogin()
    {
        using (var dialog = new LoginDialog { Repository = "Demo" })
        {
            dialog.Show(host);
            Assert.False(Find<TextBox>(dialog, "UserName").Enabled);      // Windows authentication first
            dialog.User = "scanner";
            Find<TextBox>(dialog, "UserPassword").Text = "scan";
            Assert.True(Find<TextBox>(dialog, "UserName").Enabled);
            Assert.Equal(new[] { "scanner", "scan", "Demo" }, new[] { dialog.User, dialog.Password, Find<Label>(dialog, "uxRepository").Text });
            Find<RadioButton>(dialog, "WindowAuthentication").Checked = true;
            // Choosing Windows authentication empties both the user and the password.
            Assert.Equal("", dialog.User + dialog.Password);
            Find<Button>(dialog, "OKButton").PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
        }
    }

    [Fact]
    public void ChangePasswordDialogChangesThePasswordOrStaysOpenWithTheError()
    {
        var connection = new Obnevio.BatchProcessor.ComponentModel.LFSO92.Lfso92Connection(new ConnectionInfo("localhost", "Demo", "clerk", "first1", false));
        var attempts = new List<string>();
        // Runs on each Application.Idle while the modal dialog is open; the dialog is found by its
        // type name among the open, visible forms.
        EventHandler answer = delegate
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "ChangePasswordDialog" && f.Visible);
            // Does nothing before the dialog exists or after two attempts.
            if (dialog == null || attempts.Count == 2)
                return;
            // First a wrong old password, then the right one.
            Find<TextBox>(dialog, "uxOldPassword").Text = attempts.Count == 0 ? "wrong" : "first1";
            Find<TextBox>(dialog, "uxNewPassword").Text = "second2";
            Find<TextBox>(dialog, "uxConfirmNewPassword").Text = "second2";
            Find<Button>(dialog, "uxOk").PerformClick();
            // Records whether the dialog stayed open after the click, together with everything
            // written to Console.Error so far.
            attempts.Add(dialog.Visible + ": " + messages);
        };
        Application.Idle += answer;
        try
        {
            // The modal dialog's message loop raises Idle and so drives answer; ShowChangePassword
            // must return true after the second attempt.
            Assert.True(ChangePasswordDialog.ShowChangePassword(host, connection, "clerk", "Demo"));
        }
        finally
        {
            Application.Idle -= answer;
        }
        // After the wrong old password, the dialog was still visible and the error text had been
        // written.
        Assert.StartsWith("True: ", attempts[0]);
        Assert.Contains("Your password could not be changed because", attempts[0]);
        Assert.Contains("old password is not correct. Type:", attempts[0]);
        // The new password now validates, and the old one throws LFSOException.
        Assert.True(ConnectionManager.Validate(new ConnectionInfo("localhost", "Demo", "clerk", "second2", false), null));
        Assert.Throws<LFSOException>(() => ConnectionManager.Validate(new ConnectionInfo("localhost", "Demo", "clerk", "first1", false), null));
    }

    [Fact]
    public void ConnectionProfileEditorValidatesAndFillsTheProfile()
    {
        var manager = new ConnectionProfileManager();
        // Taken is occupied first, so the editor can be checked to reject a duplicate name.
        manager.AddUserProfile(new ConnectionProfile(Environment.UserName + "__@Taken", "localhost", "Demo"));
        using (var editor = new ConnectionProfileEditor(manager, false))
        {
            editor.Show(host);
            Button ok = Find<Button>(editor, "btnOK");
            ComboBox server = Find<ComboBox>(editor, "cbServer");
            ComboBox repository = Find<ComboBox>(editor, "cbRepository");
            server.SelectedItem = "localhost";
            // OnLeave is raised by hand because setting SelectedItem does not move the focus.
            Raise(server, "OnLeave", EventArgs.Empty);
            repository.SelectedItem = "Demo";
            Find<TextBox>(editor, "tbUser").Text = "scanner";
            // A key press comes before the new text, as in typing;
            // RepositoryInfoKeepsTheStoredPasswordWhenShiftIsPressed shows that a key other than
            // Shift clears a stored password.
            Raise(Find<TextBox>(editor, "tbPassword"), "OnKeyDown", new KeyEventArgs(Keys.S));
            Find<TextBox>(editor, "tbPassword").Text = "scan";
            Find<Button>(editor, "btnValidate").PerformClick();
            Assert.False(ok.Enabled);                                   // no name yet
            TextBox name = Find<TextBox>(editor, "tbProfileName");
            var check = new CancelEventArgs();
            name.Text = "Taken";
            // OnValidating is raised by hand; a duplicate name sets Cancel and writes the message
            // to Console.Error.
            Raise(name, "OnValidating", check);
            Assert.True(check.Cancel);
            Assert.Contains("Another profile named Taken already exists.", messages.ToString());
            name.Text = "Scans";
            // A fresh CancelEventArgs is needed, since the previous one still has Cancel set.
            Raise(name, "OnValidating", check = new CancelEventArgs());
            Assert.False(check.Cancel);
            Assert.True(ok.Enabled);
            ok.PerformClick();
            Assert.Equal(DialogResult.OK, editor.DialogResult);
            ConnectionProfile profile = editor.Profile;
            // ProfileName gets the user-name prefix and __@ in front of the typed name.
            Assert.Equal(new[] { Environment.UserName + "__@Scans", "localhost", "Demo", "scanner", "scan" }, new[] { profile.ProfileName, profile.Server, profile.Repository, profile.User, profile.Password });
        }
    }

    [Fact]
    public void RepositoryInfoKeepsTheStoredPasswordWhenShiftIsPressed()
    {
        using (var info = new Obnevio.BatchProcessor.UI.RepositoryInfo())
        {
            host.Controls.Add(info);
            info.LoadFromProfile(new ConnectionProfile("P", "localhost", "Demo", "scanner", "scan", false), false);
            TextBox password = Find<TextBox>(info, "tbPassword");
            // Shift alone leaves the loaded password in place; any other key clears it.
            Raise(password, "OnKeyDown", new KeyEventArgs(Keys.ShiftKey | Keys.Shift));
            Assert.Equal("scan", password.Text);
            Raise(password, "OnKeyDown", new KeyEventArgs(Keys.X));
            Assert.Equal("", password.Text);
        }
    }

    [Fact]
    public void ProfileAndFolderAreEditedInAPropertyGrid()
    {
        var profile = new ConnectionProfile("_GP__@Shared", "localhost", "Demo", "admin", "admin", false);
        var document = new DocumentClass();
        using (var grid = new PropertyGrid { Dock = DockStyle.Fill })
        {
            host.Controls.Add(grid);
            grid.SelectedObject = profile;
            PropertyDescriptorCollection properties = TypeDescriptor.GetConverter(profile).GetProperties(profile);
            // The first six properties must appear in this order.
            Assert.Equal(new[] { "SimpleProfileName", "Server", "Repository", "User", "Password", "WindowsAuthentication" }, properties.Cast<PropertyDescriptor>().Take(6).Select(p => p.Name));
            // The Server property's converter offers standard values that include localhost.
            Assert.Contains("localhost", properties["Server"].Converter.GetStandardValues().Cast<string>());

            var editor = (UITypeEditor)TypeDescriptor.GetEditor(profile, typeof(UITypeEditor));
            // The service's answer fills in the editor dialog and clicks OK, so EditValue returns
            // without waiting for input.
            var service = new EditorService(dialog =>
            {
                dialog.Show(host);
                Find<TextBox>(dialog, "tbUser").Text = "reader";
                TextBox password = Find<TextBox>(dialog, "tbPassword");
                Raise(password, "OnKeyDown", new KeyEventArgs(Keys.R));
                password.Text = "read";
                Find<Button>(dialog, "btnValidate").PerformClick();
                Find<Button>(dialog, "btnOK").PerformClick();
            });
            // EditValue returns the same profile object with the new user and password written
            // into it; the name is unchanged.
            Assert.Same(profile, editor.EditValue(null, service, profile));
            Assert.Equal(new[] { "_GP__@Shared", "reader", "read" }, new[] { profile.ProfileName, profile.User, profile.Password });

            grid.SelectedObject = document;
            // Walks up from the selected item to the root so that every item can be searched.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            GridItem folder = Items(root).First(i => i.Label == "Folder");
            var folderEditor = (UITypeEditor)folder.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
            // The result of EditValue is discarded: the folder editor must change document.Folder
            // in place, since Folder has no setter.
            Choosing(@"\Scans\Invoices", () => folderEditor.EditValue((ITypeDescriptorContext)folder, service, document.Folder));
            Assert.Equal(@"\Scans\Invoices", document.Folder.Name);
        }
    }

    [Fact]
    public void RepositoryInfoControlValidatesTheLogin()
    {
        using (var control = new RepositoryInfoControl())
        {
            host.Controls.Add(control);
            // The server box starts on localhost before any profile is loaded.
            Assert.Equal("localhost", Find<ComboBox>(control, "cbServer").Text);
            control.LoadFromProfile(new ConnectionProfile("P", "localhost", "Demo", "scanner", "scan", false), false);
            Find<Button>(control, "btnValidate").PerformClick();
            Label result = Find<Label>(control, "ValidationResult");
            Assert.Equal("Connection validated successfully.", result.Text);
            Size text = TextRenderer.MeasureText(result.Text, result.Font);
            // The result label must be at least as large as one line of its text, or the message
            // would be clipped.
            Assert.True(result.Width >= text.Width && result.Height >= text.Height, result.Size + " for one line of " + text);

            TextBox password = Find<TextBox>(control, "tbPassword");
            Raise(password, "OnKeyDown", new KeyEventArgs(Keys.B));
            password.Text = "bad";
            Find<Button>(control, "btnValidate").PerformClick();
            Assert.Equal("Validation failed.", result.Text);
            // ValidateUser returns false once validation has failed, and the details control is
            // shown.
            Assert.False(control.ValidateUser());
            Assert.True(Find<Control>(control, "ValidationDetails").Visible);
            var target = new ConnectionProfile();
            control.SetConnectionProfile(target);
            // SetConnectionProfile copies the entered values, the failing password included.
            Assert.Equal(new[] { "localhost", "Demo", "scanner", "bad" }, new[] { target.Server, target.Repository, target.User, target.Password });

            // Reloading a profile lists its repository once; a null profile drops the stored password.
            control.LoadFromProfile(new ConnectionProfile("P", "localhost", "Demo", "scanner", "scan", false), false);
            Assert.Single(Find<ComboBox>(control, "cbRepository").Items.Cast<string>(), r => r == "Demo");
            control.LoadFromProfile(null, false);
            control.SetConnectionProfile(target);
            Assert.Equal("", target.Password);
        }
    }

    [Fact]
    public void LfceConnectionControlLoadsMetadataAndChangesProfile()
    {
        using (var control = new LFCEConnectionControl())
        {
            host.Controls.Add(control);
            // MetadataLoaded fires once per kind of metadata, and the list records their order.
            var loaded = new List<LFCEConnectionControl.MetadataType>();
            int changes = 0;
            control.MetadataLoaded += (s, e) => loaded.Add(e.Value);
            control.ConnectionChanged += (s, e) => changes++;
            control.InitializeWithProfile(new ConnectionProfile("P", "localhost", "Demo", "admin", "admin", false), false);
            Assert.Equal(new[] { "localhost", "Demo", "admin" }, new[] { "uxServerSummary", "uxRepositorySummary", "uxAuthenticationSummary" }.Select(n => Find<Label>(control, n).Text));
            // OnFormShown starts the loads; their completions are posted to PumpContext, so
            // WaitFor must pump until all four arrive.
            control.OnFormShown();
            WaitFor(() => loaded.Count == 4);
            // Rights, templates, tags and fields must arrive in that order.
            Assert.Equal(new[] { LFCEConnectionControl.MetadataType.Rights, LFCEConnectionControl.MetadataType.Templates, LFCEConnectionControl.MetadataType.Tags, LFCEConnectionControl.MetadataType.Fields }, loaded.ToArray());
            Assert.True(control.IsValid && control.HasDeleteRight && control.HasMoveRight);
            // Template names come back in alphabetical order here, unlike the order
            // provider.Templates gives.
            Assert.Equal(new[] { "Address", "General", "Invoice" }, control.TemplateNames);
            Assert.Contains(control.Tags, t => t.Name == "Confidential");
            Assert.Contains(control.GetTemplateFields("Invoice"), f => f.Name == "Customer");

            Find<LfLinkLabel>(control, "uxChangeProfile").PerformClick();
            Assert.True(Find<Control>(control, "uxConnectionInfo").Visible);
            Find<TextBox>(control, "uxUser").Text = "scanner";
            Find<TextBox>(control, "uxPassword").Text = "scan";
            loaded.Clear();
            Find<Button>(control, "uxApply").PerformClick();
            WaitFor(() => loaded.Count == 4);
            Assert.Equal("scanner", control.CurrentProfile.User);
            // scanner lacks the delete right that admin had.
            Assert.False(control.HasDeleteRight);

            Find<LfLinkLabel>(control, "uxChangeProfile").PerformClick();
            Find<Button>(control, "uxApply").PerformClick();            // nothing changed
            // After the initial profile, one change of credentials and one apply with nothing
            // changed, ConnectionChanged has been raised once in all.
            Assert.Equal(1, changes);
            loaded.Clear();
            Find<LfLinkLabel>(control, "uxRefresh").PerformClick();
            WaitFor(() => loaded.Count == 4);

            // The folder browser returns the path preset through Choosing.
            Assert.Equal(@"\Scans", Choosing(@"\Scans", () => control.ShowLFFolderBrowser(@"\", control)));

            control.InitializeWithProfile(null, false);                 // no profile: the login panel alone
            Assert.False(Find<LfLinkLabel>(control, "uxRefresh").Visible);
        }
    }

    [Fact]
    public void FieldConstraintEditorShowsAndReturnsTheConstraint()
    {
        using (var editor = new FieldConstraintEditor { Constraint = "INV-\\d{4}", ErrorMessage = "Use INV-nnnn.", ConstraintDescriptionMessage = "Set by the server" })
        {
            editor.SetDialogIcon(SystemIcons.Information);
            editor.Show(host);
            Find<TextBox>(editor, "uxConstraint").Text = "INV-\\d{5}";
            Assert.Equal(new Size(32, 32), editor.ConstraintImage.Size);
            editor.IsReadOnly = true;
            // Setting IsReadOnly disables the error-message box even after the dialog is shown.
            Assert.False(Find<TextBox>(editor, "uxConstriantError").Enabled);
            Find<Button>(editor, "uxOK").PerformClick();
            Assert.Equal(DialogResult.OK, editor.DialogResult);
            // The constraint typed before the switch to read-only is kept, and OK returns all
            // three texts.
            Assert.Equal(new[] { "INV-\\d{5}", "Use INV-nnnn.", "Set by the server" }, new[] { editor.Constraint, editor.ErrorMessage, editor.ConstraintDescriptionMessage });
        }
    }

    [Fact]
    public void TagEditControlTicksCommentsAndInsertsTokens()
    {
        using (var control = new TagEditControl { TagName = "Urgent" })
        {
            var events = new List<string>();
            control.CheckChanged += (s, e) => events.Add("checked");
            control.TagCommentChanged += (s, e) => events.Add("comment " + control.TagComment);
            control.GotFocus += (s, e) => events.Add("focus " + e.Value.Name);
            control.IsChecked = true;
            TextBox comment = Find<TextBox>(control, "uxTagComment");
            comment.Text = "Call ";
            // The caret is put at the end of "Call " so the token is inserted there.
            comment.SelectionStart = 5;
            // OnTokenSelected takes the token name as a string; Raise looks the method up by that
            // exact argument type.
            Raise(control.TokenControl, "OnTokenSelected", "Username");
            Raise(comment, "OnLostFocus", EventArgs.Empty);
            Raise(control, "OnGotFocus", EventArgs.Empty);
            // Only one comment event is expected, carrying the token in %(...) form, and GotFocus
            // reports the control itself.
            Assert.Equal(new[] { "checked", "comment Call %(Username)", "focus " + control.Name }, events);
        }
    }

    // The folder browser stand-in picks this path by itself while the action runs.
    static object Choosing(string path, Func<object> browse)
    {
        Environment.SetEnvironmentVariable("LFSO_FOLDER_BROWSER_SELECT", path);
        try
        {
            return browse();
        }
        finally
        {
            // Clears the preset even when the browse throws.
            Environment.SetEnvironmentVariable("LFSO_FOLDER_BROWSER_SELECT", null);
        }
    }

    /// <summary>
    /// Flattens a grid item tree depth-first, each item before its children.
    /// </summary>
    static IEnumerable<GridItem> Items(GridItem parent)
    {
        return parent.GridItems.Cast<GridItem>().SelectMany(i => new[] { i }.Concat(Items(i)));
    }

    static T Find<T>(Control parent, string name) where T : Control
    {
        // Searches all descendants; Single throws when no control or more than one has the name,
        // and the cast throws for a wrong type.
        return (T)parent.Controls.Find(name, true).Single();
    }

    // Raises a control's event the way user input would, through its protected On... method.
    static void Raise(object control, string method, object args)
    {
        // The lookup needs the argument's exact runtime type to match the parameter; if no method
        // matches, GetMethod gives null and the Invoke call then throws.
        control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null).Invoke(control, new[] { args });
    }

    void WaitFor(Func<bool> done)
    {
        // Polls every 5 ms for up to 20 seconds; the condition is tested before the deadline, so a
        // late success still passes.
        for (DateTime end = DateTime.Now.AddSeconds(20); !done(); Thread.Sleep(5))
        {
            Assert.True(DateTime.Now < end, "timed out");
            // Posted callbacks run first, then pending Windows messages.
            context.Pump();
            Application.DoEvents();
        }
    }

    // Runs the background workers' completions on the test thread while a test waits.
    class PumpContext : SynchronizationContext
    {
        readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

        /// <summary>
        /// Only Post is queued; Send keeps the base behaviour of running the callback at once.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state)
        {
            posted.Enqueue(() => callback(state));
        }

        /// <summary>
        /// Drains the queue on the calling thread, including callbacks posted while earlier ones
        /// run.
        /// </summary>
        public void Pump()
        {
            Action action;
            while (posted.TryDequeue(out action))
                action();
        }
    }

    // The property grid's dialog service: answers a dialog instead of the user.
    class EditorService : IServiceProvider, IWindowsFormsEditorService
    {
        readonly Action<Form> answer;

        public EditorService(Action<Form> answer)
        {
            this.answer = answer;
        }

        public object GetService(Type serviceType)
        {
            // Hands out itself only for the editor service; any other service request gets null.
            return serviceType == typeof(IWindowsFormsEditorService) ? this : null;
        }

        public DialogResult ShowDialog(Form dialog)
        {
            // No modal loop runs here, so answer must set the dialog's DialogResult, by clicking a
            // button, before it is read.
            answer(dialog);
            return dialog.DialogResult;
        }

        public void CloseDropDown() { }

        public void DropDownControl(Control control) { }
    }

    // A document class as a host holds it: its folder is edited in the property grid.
    public class DocumentClass : IObnevioDocumentClass
    {
        /// <summary>
        /// One factory per document class, handed out through ConnectionFactory.
        /// </summary>
        readonly IConnectionFactory factory = new Lfs80ConnectionFactory();

        /// <summary>
        /// Get-only, so an editor can only change this folder in place.
        /// </summary>
        public FolderProperties Folder { get; } = new FolderProperties();

        /// <summary>
        /// Browsable(false) hides the connection members and Fields from the property grid, leaving
        /// Folder to be edited.
        /// </summary>
        [Browsable(false)]
        public IConnectionFactory ConnectionFactory => factory;

        [Browsable(false)]
        public ConnectionInfo ConnectionInfo => new ConnectionInfo("localhost", "Demo", "admin", "admin", false);

        [Browsable(false)]
        public IList<FieldProperties> Fields => new List<FieldProperties>();

        /// <summary>
        /// These interface members do nothing here.
        /// </summary>
        public void ChangeVolume() { }

        public void BrowseForFolder() { }

        public void ChangeTemplate() { }
    }
}
