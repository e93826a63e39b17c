using Obnevio.UI;

namespace Obnevio.BatchProcessor.UI
{
  partial class LFCEConnectionControl
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label uxAuthenticationSummary;
    private LfLinkLabel uxChangeProfile;
    private System.Windows.Forms.Label uxAuthenticationSummaryLabel;
    private FlowPanelWithLabels uxSummaryContainer;
    private System.Windows.Forms.Label uxServerSummaryLabel;
    private System.Windows.Forms.Label uxRepositorySummaryLabel;
    private System.Windows.Forms.Label uxServerSummary;
    private System.Windows.Forms.Label uxRepositorySummary;
    private LfLoginControl uxConnectionInfo;
    private System.Windows.Forms.Button uxApply;
    private System.Windows.Forms.Button uxCancel;
    private System.Windows.Forms.RichTextBox uxErrorDetails;
    private FlowPanel uxContainer;
    private System.Windows.Forms.Panel uxButtonContainer;
    private System.Windows.Forms.Label uxChangeProfileFaker;
    private System.Windows.Forms.Label uxConnectingLabel;
    private LfLinkLabel uxRefresh;

    #region Component Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LFCEConnectionControl));
      this.uxChangeProfileFaker = new System.Windows.Forms.Label();
      this.uxConnectingLabel = new System.Windows.Forms.Label();
      this.uxSummaryContainer = new FlowPanelWithLabels();
      this.uxServerSummary = new System.Windows.Forms.Label();
      this.uxRepositorySummary = new System.Windows.Forms.Label();
      this.uxAuthenticationSummary = new System.Windows.Forms.Label();
      this.uxServerSummaryLabel = new System.Windows.Forms.Label();
      this.uxRepositorySummaryLabel = new System.Windows.Forms.Label();
      this.uxAuthenticationSummaryLabel = new System.Windows.Forms.Label();
      this.uxContainer = new FlowPanel();
      this.uxButtonContainer = new System.Windows.Forms.Panel();
      this.uxApply = new System.Windows.Forms.Button();
      this.uxCancel = new System.Windows.Forms.Button();
      this.uxErrorDetails = new System.Windows.Forms.RichTextBox();
      this.uxConnectionInfo = new LfLoginControl();
      this.uxChangeProfile = new LfLinkLabel();
      this.uxRefresh = new LfLinkLabel();
      this.uxSummaryContainer.SuspendLayout();
      this.uxContainer.SuspendLayout();
      this.uxButtonContainer.SuspendLayout();
      this.SuspendLayout();
      // 
      // uxChangeProfileFaker
      // 
      resources.ApplyResources(this.uxChangeProfileFaker, "uxChangeProfileFaker");
      this.uxChangeProfileFaker.Name = "uxChangeProfileFaker";
      // 
      // uxConnectingLabel
      // 
      resources.ApplyResources(this.uxConnectingLabel, "uxConnectingLabel");
      this.uxConnectingLabel.AutoEllipsis = true;
      this.uxConnectingLabel.Name = "uxConnectingLabel";
      // 
      // uxSummaryContainer
      // 
      this.uxSummaryContainer.AutoSizeHeight = true;
      this.uxSummaryContainer.Control1 = this.uxServerSummary;
      this.uxSummaryContainer.Control2 = this.uxRepositorySummary;
      this.uxSummaryContainer.Control3 = this.uxAuthenticationSummary;
      this.uxSummaryContainer.Controls.Add(this.uxServerSummary);
      this.uxSummaryContainer.Controls.Add(this.uxRepositorySummary);
      this.uxSummaryContainer.Controls.Add(this.uxAuthenticationSummary);
      this.uxSummaryContainer.Controls.Add(this.uxServerSummaryLabel);
      this.uxSummaryContainer.Controls.Add(this.uxRepositorySummaryLabel);
      this.uxSummaryContainer.Controls.Add(this.uxAuthenticationSummaryLabel);
      this.uxSummaryContainer.Label1 = this.uxServerSummaryLabel;
      this.uxSummaryContainer.Label2 = this.uxRepositorySummaryLabel;
      this.uxSummaryContainer.Label3 = this.uxAuthenticationSummaryLabel;
      resources.ApplyResources(this.uxSummaryContainer, "uxSummaryContainer");
      this.uxSummaryContainer.MinimumControlWidth = 0;
      this.uxSummaryContainer.Name = "uxSummaryContainer";
      // 
      // uxServerSummary
      // 
      resources.ApplyResources(this.uxServerSummary, "uxServerSummary");
      this.uxServerSummary.AutoEllipsis = true;
      this.uxServerSummary.Name = "uxServerSummary";
      // 
      // uxRepositorySummary
      // 
      resources.ApplyResources(this.uxRepositorySummary, "uxRepositorySummary");
      this.uxRepositorySummary.AutoEllipsis = true;
      this.uxRepositorySummary.Name = "uxRepositorySummary";
      // 
      // uxAuthenticationSummary
      // 
      resources.ApplyResources(this.uxAuthenticationSummary, "uxAuthenticationSummary");
      this.uxAuthenticationSummary.AutoEllipsis = true;
      this.uxAuthenticationSummary.Name = "uxAuthenticationSummary";
      // 
      // uxServerSummaryLabel
      // 
      resources.ApplyResources(this.uxServerSummaryLabel, "uxServerSummaryLabel");
      this.uxServerSummaryLabel.Name = "uxServerSummaryLabel";
      // 
      // uxRepositorySummaryLabel
      // 
      resources.ApplyResources(this.uxRepositorySummaryLabel, "uxRepositorySummaryLabel");
      this.uxRepositorySummaryLabel.Name = "uxRepositorySummaryLabel";
      // 
      // uxAuthenticationSummaryLabel
      // 
      resources.ApplyResources(this.uxAuthenticationSummaryLabel, "uxAuthenticationSummaryLabel");
      this.uxAuthenticationSummaryLabel.Name = "uxAuthenticationSummaryLabel";
      // 
      // uxContainer
      // 
      resources.ApplyResources(this.uxContainer, "uxContainer");
      this.uxContainer.ArrangeByTabOrder = true;
      this.uxContainer.Controls.Add(this.uxButtonContainer);
      this.uxContainer.Controls.Add(this.uxErrorDetails);
      this.uxContainer.Controls.Add(this.uxConnectionInfo);
      this.uxContainer.Name = "uxContainer";
      this.uxContainer.Orientation = System.Windows.Forms.Orientation.Vertical;
      this.uxContainer.ResizeControlsToFitHorizontally = FlowPanel.AutoResize.Enlarge | FlowPanel.AutoResize.IgnoreHidden;
      // 
      // uxButtonContainer
      // 
      resources.ApplyResources(this.uxButtonContainer, "uxButtonContainer");
      this.uxButtonContainer.Controls.Add(this.uxApply);
      this.uxButtonContainer.Controls.Add(this.uxCancel);
      this.uxButtonContainer.Name = "uxButtonContainer";
      // 
      // uxApply
      // 
      resources.ApplyResources(this.uxApply, "uxApply");
      this.uxApply.Name = "uxApply";
      this.uxApply.UseVisualStyleBackColor = true;
      this.uxApply.Click += new System.EventHandler(this.uxApply_Click);
      // 
      // uxCancel
      // 
      resources.ApplyResources(this.uxCancel, "uxCancel");
      this.uxCancel.Name = "uxCancel";
      this.uxCancel.UseVisualStyleBackColor = true;
      this.uxCancel.Click += new System.EventHandler(this.uxCancel_Click);
      // 
      // uxErrorDetails
      // 
      resources.ApplyResources(this.uxErrorDetails, "uxErrorDetails");
      this.uxErrorDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.uxErrorDetails.DetectUrls = false;
      this.uxErrorDetails.ForeColor = System.Drawing.Color.FromArgb(225, 0, 40);
      this.uxErrorDetails.Name = "uxErrorDetails";
      this.uxErrorDetails.ReadOnly = true;
      // 
      // uxConnectionInfo
      // 
      resources.ApplyResources(this.uxConnectionInfo, "uxConnectionInfo");
      this.uxConnectionInfo.ApplicationName = "Quick Fields";
      this.uxConnectionInfo.Name = "uxConnectionInfo";
      this.uxConnectionInfo.ReadOnly = false;
      this.uxConnectionInfo.ShowLoginOnly = false;
      // 
      // uxChangeProfile
      // 
      resources.ApplyResources(this.uxChangeProfile, "uxChangeProfile");
      this.uxChangeProfile.Cursor = System.Windows.Forms.Cursors.Hand;
      this.uxChangeProfile.LookStupidLikeStandardLinkLabel = true;
      this.uxChangeProfile.Name = "uxChangeProfile";
      this.uxChangeProfile.SpaceClicksLink = true;
      this.uxChangeProfile.TabStop = true;
      this.uxChangeProfile.UseSystemPainting = true;
      this.uxChangeProfile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.uxChangeProfile_LinkClicked);
      // 
      // uxRefresh
      // 
      resources.ApplyResources(this.uxRefresh, "uxRefresh");
      this.uxRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
      this.uxRefresh.LookStupidLikeStandardLinkLabel = true;
      this.uxRefresh.Name = "uxRefresh";
      this.uxRefresh.SpaceClicksLink = true;
      this.uxRefresh.TabStop = true;
      this.uxRefresh.UseSystemPainting = true;
      this.uxRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.uxRefresh_LinkClicked);
      // 
      // LFCEConnectionControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.uxSummaryContainer);
      this.Controls.Add(this.uxChangeProfile);
      this.Controls.Add(this.uxRefresh);
      this.Controls.Add(this.uxChangeProfileFaker);
      this.Controls.Add(this.uxContainer);
      this.Controls.Add(this.uxConnectingLabel);
      this.Name = "LFCEConnectionControl";
      this.uxSummaryContainer.ResumeLayout(false);
      this.uxSummaryContainer.PerformLayout();
      this.uxContainer.ResumeLayout(false);
      this.uxContainer.PerformLayout();
      this.uxButtonContainer.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
