// Stand-in for the vendor's repository folder browser (LFSOFolderBrowser): a modal dialog with the folder
// tree of the repository given as DatabaseObject; returns the chosen path ("\A\B") or an empty string.
// With the environment variable LFSO_FOLDER_BROWSER_SELECT set, the dialog selects that path when shown and
// closes itself with OK (or Cancel when the path does not exist), so tests can drive it.
namespace LFSOFolderBrowser
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using LFSO110Lib;

    public class LFFolderBrowserCtrl : IDisposable
    {
        private Form form;
        private TreeView tree;
        private LFFolderClass chosen;

        public object DatabaseObject { get; set; }
        public string Language { get; set; }
        public Control Parent { get; set; }
        public string InitialPath { get; set; }

        public string DisplayFolderBrowser()
        {
            ILFDatabase database = DatabaseObject as ILFDatabase;
            if (database == null)
                throw new InvalidOperationException("DatabaseObject must be a connected repository.");

            BuildForm(database);
            string autoSelect = Environment.GetEnvironmentVariable("LFSO_FOLDER_BROWSER_SELECT");
            if (!string.IsNullOrEmpty(autoSelect))
            {
                form.Shown += delegate
                {
                    TreeNode node = Select(autoSelect, database.Name);
                    form.DialogResult = node != null ? DialogResult.OK : DialogResult.Cancel;
                };
            }
            else if (!string.IsNullOrEmpty(InitialPath))
            {
                form.Shown += delegate { Select(InitialPath, database.Name); };
            }

            IWin32Window owner = Parent == null ? null : (IWin32Window)Parent.FindForm() ?? Parent;
            if (form.ShowDialog(owner) != DialogResult.OK || chosen == null)
                return string.Empty;
            return chosen.FullPath;
        }

        private void BuildForm(ILFDatabase database)
        {
            CultureInfo culture = string.IsNullOrEmpty(Language) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(Language);
            form = new Form
            {
                Text = "Browse for Folder - " + database.Name, Width = 360, Height = 420, StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false,
                RightToLeft = culture.TextInfo.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No
            };
            tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            tree.BeforeExpand += (s, e) => Fill(e.Node);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            form.Controls.Add(tree);
            form.Controls.Add(buttons);
            form.FormClosing += (s, e) => chosen = form.DialogResult == DialogResult.OK && tree.SelectedNode != null ? (LFFolderClass)tree.SelectedNode.Tag : null;
            form.AcceptButton = ok;
            form.CancelButton = cancel;

            TreeNode root = NewNode((LFFolderClass)database.RootFolder, database.Name);
            tree.Nodes.Add(root);
            root.Expand();
        }

        private static TreeNode NewNode(LFFolderClass folder, string text)
        {
            var node = new TreeNode(text) { Tag = folder };
            node.Nodes.Add(new TreeNode());
            return node;
        }

        private static void Fill(TreeNode node)
        {
            if (node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
                return;
            node.Nodes.Clear();
            foreach (LFFolderClass child in ((LFFolderClass)node.Tag).SubFolders())
                node.Nodes.Add(NewNode(child, child.Name));
        }

        /// <summary>Expands down to "\A\B", "A\B" or "Repository\A\B" and selects it; null when missing.</summary>
        private TreeNode Select(string path, string repositoryName)
        {
            var parts = path.Split('\\').Where(p => p.Trim().Length > 0).ToList();
            if (parts.Count > 0 && !path.StartsWith("\\") && string.Equals(parts[0], repositoryName, StringComparison.OrdinalIgnoreCase))
                parts.RemoveAt(0);
            TreeNode node = tree.Nodes[0];
            foreach (string part in parts)
            {
                Fill(node);
                node.Expand();
                node = node.Nodes.Cast<TreeNode>().FirstOrDefault(n => string.Equals(n.Text, part.Trim(), StringComparison.OrdinalIgnoreCase));
                if (node == null)
                    return null;
            }
            tree.SelectedNode = node;
            return node;
        }

        public void Dispose()
        {
            if (form != null)
            {
                form.Dispose();
                form = null;
            }
        }
    }
}
