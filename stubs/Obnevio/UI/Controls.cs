// Stand-in for the vendor's Obnevio.UI widget library: the text box with an optional built-in context
// menu, the link label that can be clicked from code, and the back-end item marker interface.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obnevio.UI
{
    public class LfTextBox : TextBox
    {
        private bool useInternalContextMenu;

        /// <summary>
        /// True gives the box its own Undo/Cut/Copy/Paste/Delete/Select All menu.
        /// </summary>
        [DefaultValue(false)]
        public bool UseInternalContextMenu
        {
            get { return this.useInternalContextMenu; }
            set
            {
                if (this.useInternalContextMenu == value)
                    return;
                this.useInternalContextMenu = value;
                ContextMenuStrip old = this.ContextMenuStrip;
                this.ContextMenuStrip = value ? this.CreateContextMenu() : null;
                if (old != null)
                    old.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.useInternalContextMenu && this.ContextMenuStrip != null)
                this.ContextMenuStrip.Dispose();
            base.Dispose(disposing);
        }

        private ContextMenuStrip CreateContextMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripItem undo = menu.Items.Add("&Undo", null, delegate { this.Undo(); });
            menu.Items.Add(new ToolStripSeparator());
            ToolStripItem cut = menu.Items.Add("Cu&t", null, delegate { this.Cut(); });
            ToolStripItem copy = menu.Items.Add("&Copy", null, delegate { this.Copy(); });
            ToolStripItem paste = menu.Items.Add("&Paste", null, delegate { this.Paste(); });
            ToolStripItem delete = menu.Items.Add("&Delete", null, delegate { this.SelectedText = String.Empty; });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Select &All", null, delegate { this.SelectAll(); });
            menu.Opening += delegate
            {
                bool selected = this.SelectionLength > 0;
                bool hidden = this.UseSystemPasswordChar || this.PasswordChar != '\0';
                undo.Enabled = this.CanUndo && !this.ReadOnly;
                cut.Enabled = selected && !this.ReadOnly && !hidden;
                copy.Enabled = selected && !hidden;
                paste.Enabled = !this.ReadOnly && Clipboard.ContainsText();
                delete.Enabled = selected && !this.ReadOnly;
            };
            return menu;
        }
    }

    public class LfLinkLabel : LinkLabel
    {
        private bool lookStupidLikeStandardLinkLabel;
        private bool spaceClicksLink;
        private bool useSystemPainting;

        public LfLinkLabel()
        {
            this.LinkBehavior = LinkBehavior.HoverUnderline;
        }

        /// <summary>
        /// True underlines the link always, as a standard link label does; false only under the mouse.
        /// </summary>
        [DefaultValue(false)]
        public bool LookStupidLikeStandardLinkLabel
        {
            get { return this.lookStupidLikeStandardLinkLabel; }
            set
            {
                this.lookStupidLikeStandardLinkLabel = value;
                this.LinkBehavior = value ? LinkBehavior.AlwaysUnderline : LinkBehavior.HoverUnderline;
            }
        }

        /// <summary>
        /// True makes the space key click the link, like Enter.
        /// </summary>
        [DefaultValue(false)]
        public bool SpaceClicksLink
        {
            get { return this.spaceClicksLink; }
            set { this.spaceClicksLink = value; }
        }

        /// <summary>
        /// True draws the text with the system's text renderer rather than GDI+.
        /// </summary>
        [DefaultValue(false)]
        public bool UseSystemPainting
        {
            get { return this.useSystemPainting; }
            set
            {
                this.useSystemPainting = value;
                this.UseCompatibleTextRendering = !value;
            }
        }

        /// <summary>
        /// Raises LinkClicked for the first link, whether or not the label is visible or enabled.
        /// </summary>
        public void PerformClick()
        {
            this.OnLinkClicked(new LinkLabelLinkClickedEventArgs(this.Links.Count > 0 ? this.Links[0] : null));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.spaceClicksLink && e.KeyCode == Keys.Space && e.Modifiers == Keys.None)
            {
                this.PerformClick();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }

    /// <summary>
    /// Marks an object that stands for an item of the back end.
    /// </summary>
    public interface IBackendItemWithKey
    {
    }
}
