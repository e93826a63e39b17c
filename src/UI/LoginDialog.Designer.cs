namespace Obnevio.BatchProcessor.UI;

partial class LoginDialog
{
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	#region Windows Form Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginDialog));
		this.OKButton = new System.Windows.Forms.Button();
		this.Cancel = new System.Windows.Forms.Button();
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.UserPassword = new Obnevio.UI.LfTextBox();
		this.UserName = new Obnevio.UI.LfTextBox();
		this.WindowAuthentication = new System.Windows.Forms.RadioButton();
		this.LfAuthentication = new System.Windows.Forms.RadioButton();
		this.helpButton = new System.Windows.Forms.Button();
		this.label3 = new System.Windows.Forms.Label();
		this.uxRepository = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// OKButton
		// 
		resources.ApplyResources(this.OKButton, "OKButton");
		this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.OKButton.Name = "OKButton";
		this.OKButton.UseVisualStyleBackColor = true;
		// 
		// Cancel
		// 
		resources.ApplyResources(this.Cancel, "Cancel");
		this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.Cancel.Name = "Cancel";
		this.Cancel.UseVisualStyleBackColor = true;
		// 
		// label1
		// 
		resources.ApplyResources(this.label1, "label1");
		this.label1.Name = "label1";
		// 
		// label2
		// 
		resources.ApplyResources(this.label2, "label2");
		this.label2.Name = "label2";
		// 
		// UserPassword
		// 
		resources.ApplyResources(this.UserPassword, "UserPassword");
		this.UserPassword.Name = "UserPassword";
		// 
		// UserName
		// 
		resources.ApplyResources(this.UserName, "UserName");
		this.UserName.Name = "UserName";
		// 
		// WindowAuthentication
		// 
		resources.ApplyResources(this.WindowAuthentication, "WindowAuthentication");
		this.WindowAuthentication.Checked = true;
		this.WindowAuthentication.Name = "WindowAuthentication";
		this.WindowAuthentication.TabStop = true;
		this.WindowAuthentication.UseVisualStyleBackColor = true;
		this.WindowAuthentication.CheckedChanged += new System.EventHandler(this.WindowAuthentication_CheckedChanged);
		// 
		// LfAuthentication
		// 
		resources.ApplyResources(this.LfAuthentication, "LfAuthentication");
		this.LfAuthentication.Name = "LfAuthentication";
		this.LfAuthentication.UseVisualStyleBackColor = true;
		this.LfAuthentication.CheckedChanged += new System.EventHandler(this.LfAuthentication_CheckedChanged);
		// 
		// helpButton
		// 
		resources.ApplyResources(this.helpButton, "helpButton");
		this.helpButton.Name = "helpButton";
		this.helpButton.UseVisualStyleBackColor = true;
		// 
		// label3
		// 
		resources.ApplyResources(this.label3, "label3");
		this.label3.Name = "label3";
		// 
		// uxRepository
		// 
		resources.ApplyResources(this.uxRepository, "uxRepository");
		this.uxRepository.AutoEllipsis = true;
		this.uxRepository.Name = "uxRepository";
		// 
		// LoginDialog
		// 
		this.AcceptButton = this.OKButton;
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.Cancel;
		this.Controls.Add(this.uxRepository);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.helpButton);
		this.Controls.Add(this.LfAuthentication);
		this.Controls.Add(this.WindowAuthentication);
		this.Controls.Add(this.UserName);
		this.Controls.Add(this.UserPassword);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.Cancel);
		this.Controls.Add(this.OKButton);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "LoginDialog";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.Load += new System.EventHandler(this.LoginDialog_Load);
		this.ResumeLayout(false);
		this.PerformLayout();

	}

	#endregion

	private System.Windows.Forms.Button OKButton;
	private System.Windows.Forms.Button Cancel;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label2;
	private Obnevio.UI.LfTextBox UserPassword;
	private Obnevio.UI.LfTextBox UserName;
	private System.Windows.Forms.RadioButton WindowAuthentication;
	private System.Windows.Forms.RadioButton LfAuthentication;
	private System.Windows.Forms.Button helpButton;
	private System.Windows.Forms.Label label3;
	private System.Windows.Forms.Label uxRepository;
}
