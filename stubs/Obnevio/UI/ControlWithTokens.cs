// Stand-in for the vendor's Obnevio.UI token input control: it hosts an input box and a button that
// opens a menu of tokens; choosing one raises TokenSelected.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obnevio.UI
{
    public class StringArgs : EventArgs
    {
        private readonly string stringData;

        public StringArgs(string stringData)
        {
            this.stringData = stringData;
        }

        public string StringData
        {
            get { return this.stringData; }
        }
    }

    public class ControlWithTokens : UserControl
    {
        /// <summary>
        /// One entry of the token menu: the text shown and the token it stands for.
        /// </summary>
        [Serializable]
        public class TokenListMenuItem
        {
            private string text;
            private string token;

            public string Text
            {
                get { return this.text; }
                set { this.text = value; }
            }

            public string Token
            {
                get { return this.token; }
                set { this.token = value; }
            }
        }

        public delegate void TokenSelectedHandler(object sender, StringArgs args);

        /// <summary>
        /// Raised with the name of the token chosen from the menu.
        /// </summary>
        public event TokenSelectedHandler TokenSelected;

        private const int ButtonGap = 2;

        private readonly Button tokenButton;
        private readonly ContextMenuStrip tokenMenu;
        private TextBoxBase inputControl;
        private List<TokenListMenuItem> menuTokenList;
        private IList<string> tokenList;
        private bool showTokenList = true;
        private bool showTokenDialogItem;

        public ControlWithTokens()
        {
            this.tokenMenu = new ContextMenuStrip();
            this.tokenMenu.Opening += this.OnMenuOpening;
            this.tokenButton = new Button();
            this.tokenButton.Name = "uxTokenButton";
            this.tokenButton.Text = "%";
            this.tokenButton.Size = new Size(24, 20);
            // A small font keeps the text visible in a button as low as a text box.
            this.tokenButton.Font = new Font(FontFamily.GenericSansSerif, 7f);
            this.tokenButton.Padding = Padding.Empty;
            this.tokenButton.TabStop = false;
            this.tokenButton.UseVisualStyleBackColor = true;
            this.tokenButton.Click += delegate { this.tokenMenu.Show(this.tokenButton, new Point(0, this.tokenButton.Height)); };
            this.Controls.Add(this.tokenButton);
        }

        /// <summary>
        /// The box that tokens go into; the control lays it out beside the token button.
        /// </summary>
        [DefaultValue(null)]
        public TextBoxBase InputControl
        {
            get { return this.inputControl; }
            set
            {
                this.inputControl = value;
                if (value != null && !this.Controls.Contains(value))
                    this.Controls.Add(value);
                this.PerformLayout();
            }
        }

        /// <summary>
        /// Fixed menu entries, shown first.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<TokenListMenuItem> MenuTokenList
        {
            get { return this.menuTokenList; }
            set { this.menuTokenList = value; }
        }

        /// <summary>
        /// Token names offered in the menu when ShowTokenList is true.
        /// </summary>
        [DefaultValue(null)]
        public IList<string> TokenList
        {
            get { return this.tokenList; }
            set { this.tokenList = value; }
        }

        [DefaultValue(true)]
        public bool ShowTokenList
        {
            get { return this.showTokenList; }
            set { this.showTokenList = value; }
        }

        /// <summary>
        /// True adds an entry that asks for a token name.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowTokenDialogItem
        {
            get { return this.showTokenDialogItem; }
            set { this.showTokenDialogItem = value; }
        }

        /// <summary>
        /// Replaces the box's selection (or inserts at the caret) with startChar + token + endChar
        /// and puts the caret after it.
        /// </summary>
        public static void InsertTokenIntoTextBox(TextBoxBase box, string token, string startChar, string endChar)
        {
            if (box == null)
                throw new ArgumentNullException("box");
            if (String.IsNullOrEmpty(token))
                return;
            string insert = startChar + token + endChar;
            string text = box.Text ?? String.Empty;
            int start = Math.Min(box.SelectionStart, text.Length);
            int length = Math.Min(box.SelectionLength, text.Length - start);
            box.Text = text.Substring(0, start) + insert + text.Substring(start + length);
            box.SelectionStart = start + insert.Length;
            box.SelectionLength = 0;
        }

        protected virtual void OnTokenSelected(string token)
        {
            if (this.TokenSelected != null)
                this.TokenSelected(this, new StringArgs(token));
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            Rectangle area = this.ClientRectangle;
            int buttonLeft = area.Right - this.tokenButton.Width;
            int height = this.inputControl == null ? this.tokenButton.Height : Math.Min(this.inputControl.Height, area.Height);
            this.tokenButton.SetBounds(buttonLeft, area.Top, this.tokenButton.Width, Math.Max(height, 20));
            if (this.inputControl != null)
                this.inputControl.SetBounds(area.Left, area.Top, Math.Max(0, buttonLeft - ButtonGap - area.Left), this.inputControl.Multiline ? area.Height : this.inputControl.Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.tokenMenu.Dispose();
            base.Dispose(disposing);
        }

        private void OnMenuOpening(object sender, CancelEventArgs e)
        {
            this.tokenMenu.Items.Clear();
            if (this.menuTokenList != null)
            {
                foreach (TokenListMenuItem item in this.menuTokenList)
                    this.AddMenuItem(String.IsNullOrEmpty(item.Text) ? item.Token : item.Text, item.Token);
            }
            if (this.showTokenList && this.tokenList != null)
            {
                foreach (string token in this.tokenList)
                    this.AddMenuItem(token, token);
            }
            if (this.showTokenDialogItem)
            {
                if (this.tokenMenu.Items.Count > 0)
                    this.tokenMenu.Items.Add(new ToolStripSeparator());
                this.tokenMenu.Items.Add("Other token...", null, delegate { this.AskForToken(); });
            }
            if (this.tokenMenu.Items.Count == 0)
                this.tokenMenu.Items.Add("(no tokens)").Enabled = false;
        }

        private void AddMenuItem(string text, string token)
        {
            this.tokenMenu.Items.Add(text, null, delegate { this.OnTokenSelected(token); });
        }

        private void AskForToken()
        {
            using (Form form = new Form())
            {
                TextBox name = new TextBox();
                Button ok = new Button();
                Button cancel = new Button();
                form.Text = "Token";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(260, 70);
                name.SetBounds(10, 10, 240, 20);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(94, 40, 75, 23);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(175, 40, 75, 23);
                form.Controls.AddRange(new Control[] { name, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog(this) == DialogResult.OK && name.Text.Trim().Length > 0)
                    this.OnTokenSelected(name.Text.Trim());
            }
        }
    }
}
