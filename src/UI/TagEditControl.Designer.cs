namespace Obnevio.BatchProcessor.UI
{
    partial class TagEditControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TagEditControl));
            this.uxTag = new System.Windows.Forms.CheckBox();
            this.tagToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.uxTagComment = new Obnevio.UI.LfTextBox();
            this.uxTokenControl = new Obnevio.UI.ControlWithTokens();
            this.uxTokenControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // uxTag
            // 
            resources.ApplyResources(this.uxTag, "uxTag");
            this.uxTag.Image = ((System.Drawing.Image)(global::Obnevio.BatchProcessor.Properties.Resources.NotImplemented));
            this.uxTag.Name = "uxTag";
            this.uxTag.UseVisualStyleBackColor = true;
            this.uxTag.CheckedChanged += new System.EventHandler(this.HandleCheckChanged);
            // 
            // uxTagComment
            // 
            this.uxTagComment.AllowDrop = true;
            resources.ApplyResources(this.uxTagComment, "uxTagComment");
            this.uxTagComment.Name = "uxTagComment";
            this.uxTagComment.LostFocus += new System.EventHandler(this.HandleCommentChanged);
            // 
            // uxTokenControl
            // 
            resources.ApplyResources(this.uxTokenControl, "uxTokenControl");
            this.uxTokenControl.BackColor = System.Drawing.Color.Transparent;
            this.uxTokenControl.Controls.Add(this.uxTagComment);
            this.uxTokenControl.InputControl = this.uxTagComment;
            this.uxTokenControl.MenuTokenList = ((System.Collections.Generic.List<Obnevio.UI.ControlWithTokens.TokenListMenuItem>)(resources.GetObject("uxTokenControl.MenuTokenList")));
            this.uxTokenControl.Name = "uxTokenControl";
            this.uxTokenControl.ShowTokenDialogItem = false;
            this.uxTokenControl.ShowTokenList = true;
            this.uxTokenControl.TokenList = null;
            this.uxTokenControl.TokenSelected += new Obnevio.UI.ControlWithTokens.TokenSelectedHandler(this.HandleTokenSelected);
            // 
            // TagEditControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.uxTokenControl);
            this.Controls.Add(this.uxTag);
            this.Name = "TagEditControl";
            this.uxTokenControl.ResumeLayout(false);
            this.uxTokenControl.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.CheckBox uxTag;
        private System.Windows.Forms.ToolTip tagToolTip;
        private Obnevio.UI.LfTextBox uxTagComment;
        private Obnevio.UI.ControlWithTokens uxTokenControl;
    }
}
