using System;
using System.Windows.Forms;
using Obnevio.BatchProcessor.UI;
using Obnevio.UI;
using Obnevio.ComponentModel;
using Obnevio.BatchProcessor.Detail;

namespace Obnevio.BatchProcessor.UI
{
    public partial class TagEditControl : UserControl
    {
        public TagEditControl()
        {
            InitializeComponent();
            // Cleared after InitializeComponent has applied the resources, so the comment box
            // doesn't start with text already selected.
            uxTagComment.SelectionLength = 0;
            // Runs after InitializeComponent, because the child controls it subscribes to exist
            // only from then on.
            SubscribeToFocusEvents();
        }

        /// <summary>
        /// Create subscriptions to each of the child controls for "Got/Lost focus."
        /// </summary>
        private void SubscribeToFocusEvents()
        {
            base.GotFocus += new EventHandler(TagEditControl_GotFocus);
            base.LostFocus += new EventHandler(TagEditControl_LostFocus);

            uxTag.GotFocus += new EventHandler(TagEditControl_GotFocus);
            uxTag.LostFocus += new EventHandler(TagEditControl_LostFocus);

            uxTokenControl.GotFocus += new EventHandler(TagEditControl_GotFocus);
            uxTokenControl.LostFocus += new EventHandler(TagEditControl_LostFocus);

            // Only controls already inside the token container are hooked here, which includes
            // uxTagComment. Children added later don't raise the focus events.
            foreach (Control c in uxTokenControl.Controls)
            {
                c.GotFocus += new EventHandler(TagEditControl_GotFocus);
                c.LostFocus += new EventHandler(TagEditControl_LostFocus);
            }
        }

        /// <summary>
        /// Subscribers get this control as sender and the child that gained or lost focus in the
        /// args. As public fields, they can also be assigned or invoked from outside.
        /// </summary>
        public EventHandler<EventArgs<Control>> GotFocus;
        public EventHandler<EventArgs<Control>> LostFocus;

        /// <summary>
        /// Raises GotFocus when this control or one of its child controls gets focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TagEditControl_GotFocus(object sender, EventArgs e)
        {
            // The args carry null when the sender isn't a Control.
            if (GotFocus != null)
                GotFocus(this, new EventArgs<Control>(sender as Control));
        }

        /// <summary>
        /// Raises LostFocus when this control or one of its child controls loses focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TagEditControl_LostFocus(object sender, EventArgs e)
        {
            if (LostFocus != null)
                LostFocus(this, new EventArgs<Control>(sender as Control));
        }

        /// <summary>
        /// Moves the focus to the named component, falling back to the check box.
        /// </summary>
        /// <param name="componentName"></param>
        public void SetFocus(string componentName)
        {
            // Any name that matches nothing leaves the focus on the check box.
            Control c = uxTag;
            if (componentName == uxTag.Name)
                c = uxTag;
            else if (componentName == uxTokenControl.Name)
                c = uxTokenControl;
            else if (componentName == this.Name)
                c = this;
            else if (uxTokenControl.Controls.ContainsKey(componentName))
            {
                c = uxTokenControl.Controls[componentName];
                // Focus can't land on a disabled or hidden child, so the check box is used
                // instead.
                if (!c.Enabled || !c.Visible)
                    c = uxTag;
            }

            // Controls implementing ICustomSelectionFocus get SetSelectionFocus(false) instead of
            // a plain Focus call.
            if (c is ICustomSelectionFocus)
                ((ICustomSelectionFocus)c).SetSelectionFocus(false);
            else
                c.Focus();
        }

        /// <summary>
        /// Identifies if the checkbox is checked.
        /// Used to identify if the Metadata tag or template
        /// field is enabled.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                // Setting a different value raises CheckChanged through the check box's
                // CheckedChanged handler. Setting the same value raises nothing.
                return uxTag.Checked;
            }
            set
            {
                uxTag.Checked = value;
            }
        }

        /// <summary>
        /// Raised when the check box value changes.
        /// </summary>
        public event EventHandler CheckChanged;

        /// <summary>
        /// Handles the Check Change event by bubbling
        /// the event to the main for to handle.
        /// </summary>
        /// <param name="sender">-</param>
        /// <param name="e">-</param>
        private void HandleCheckChanged(object sender, EventArgs e)
        {
            // The sender is this control, not the check box.
            if (CheckChanged != null)
                CheckChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets/returns if the comment is editable 
        /// or not.
        /// </summary>
        public bool CommentVisible
        {
            get
            {
                // Maps to the token container's Enabled, not its Visible, and so also covers the
                // comment box inside it.
                return uxTokenControl.Enabled;
            }
            set
            {
                uxTokenControl.Enabled = value;
            }
        }

        /// <summary>
        /// Indicates the comment for a given tag.
        /// </summary>
        public string TagComment
        {
            get
            {
                return uxTagComment.Text;
            }
            set
            {
                // Setting the text here doesn't raise TagCommentChanged. Only leaving the comment
                // box does.
                uxTagComment.Text = value;
            }
        }

        /// <summary>
        /// Gets the logic container for contextual tokens.
        /// </summary>
        [CLSCompliant(false)]
        public ControlWithTokens TokenControl
        {
            get
            {
                return uxTokenControl;
            }
        }

        /// <summary>
        /// References the check box's text (The tag name or template field's name)
        /// This should not be confused with the internal tag name which
        /// references storage only.
        /// </summary>
        public string TagName
        {
            get
            {
                return uxTag.Text;
            }
            set
            {
                uxTag.Text = value;
            }
        }

        /// <summary>
        /// References the internal name of a Metadata Tag.
        /// </summary>
        public string TagInvariantName
        {
            // Only stored here. It never reaches any child control.
            get;
            set;
        }
       
        /// <summary>
        /// Holds the description for the tag, shown as the check box's tool tip.
        /// </summary>
        public string Description
        {
            get
            {
                // The description lives only in the tool tip, so reading it returns the text last
                // given to SetToolTip.
                return tagToolTip.GetToolTip(uxTag);
            }
            set
            {
                tagToolTip.SetToolTip(uxTag, value);
            }
        }
        /// <summary>
        /// Represents a property to override the image in the check box.
        /// </summary>
        public System.Drawing.Image TagImage
        {
            get
            {
                return uxTag.Image;
            }
            set
            {
                uxTag.Image = value;
            }
        }

        /// <summary>
        /// Indicates the comment on the tag item has been
        /// change and may need to be saved depending on the
        /// change tracking.
        /// </summary>
        public event EventHandler TagCommentChanged;

        /// <summary>
        /// Triggers the Tag Comment Changed event.
        /// </summary>
        protected virtual void OnTagCommentChanged()
        {
            if (TagCommentChanged != null)
                TagCommentChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Triggers when the text box loses focus
        /// in order to raise the Tag Comment Changed event.
        /// </summary>
        /// <param name="sender">-</param>
        /// <param name="e">-</param>
        private void HandleCommentChanged(object sender, EventArgs e)
        {
            // Wired to the comment box's LostFocus, so this fires each time focus leaves the box,
            // whether or not the text changed.
            OnTagCommentChanged();
        }

        /// <summary>
        /// Triggers when a token is selected from the token picker list.
        /// Inserts the token into the Tag Comment control.
        /// </summary>
        /// <param name="sender">-</param>
        /// <param name="args">-</param>
        private void HandleTokenSelected(object sender, StringArgs args)
        {
            // The token is wrapped in the start and end characters from the resources before it
            // goes into the comment box.
            ControlWithTokens.InsertTokenIntoTextBox(uxTagComment, args.StringData,
                Properties.Resources.TokenStartChar,
                Properties.Resources.TokenEndChar);
        }
    }
}
