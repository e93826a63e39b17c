using System.Collections.Generic;
using Obnevio.ComponentModel;

namespace Obnevio.BatchProcessor.UI;

partial class RepositoryInfoControl
{
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	#region Component Designer generated code

	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RepositoryInfoControl));
		this.pbValidate = new System.Windows.Forms.ProgressBar();
		this.btnValidate = new System.Windows.Forms.Button();
		this.tbPassword = new Obnevio.UI.LfTextBox();
		this.label5 = new System.Windows.Forms.Label();
		this.tbUser = new Obnevio.UI.LfTextBox();
		this.label4 = new System.Windows.Forms.Label();
		this.cbServer = new System.Windows.Forms.ComboBox();
		this.label2 = new System.Windows.Forms.Label();
		this.cbRepository = new System.Windows.Forms.ComboBox();
		this.label3 = new System.Windows.Forms.Label();
		this.ValidationResult = new System.Windows.Forms.Label();
		this.ValidationDetails = new System.Windows.Forms.LinkLabel();
		this.ValidationDetailsImage = new System.Windows.Forms.PictureBox();
		((System.ComponentModel.ISupportInitialize)(this.ValidationDetailsImage)).BeginInit();
		this.SuspendLayout();
		// 
		// pbValidate
		// 
		resources.ApplyResources(this.pbValidate, "pbValidate");
		this.pbValidate.Name = "pbValidate";
		// 
		// btnValidate
		// 
		resources.ApplyResources(this.btnValidate, "btnValidate");
		this.btnValidate.Name = "btnValidate";
		this.btnValidate.UseVisualStyleBackColor = true;
		this.btnValidate.Click += new System.EventHandler(this.btnValidate_Click);
		// 
		// tbPassword
		// 
		resources.ApplyResources(this.tbPassword, "tbPassword");
		this.tbPassword.Name = "tbPassword";
		this.tbPassword.TextChanged += new System.EventHandler(this.tbPassword_TextChanged);
		// 
		// label5
		// 
		resources.ApplyResources(this.label5, "label5");
		this.label5.Name = "label5";
		// 
		// tbUser
		// 
		resources.ApplyResources(this.tbUser, "tbUser");
		this.tbUser.Name = "tbUser";
		this.tbUser.TextChanged += new System.EventHandler(this.tbUser_TextChanged);
		// 
		// label4
		// 
		resources.ApplyResources(this.label4, "label4");
		this.label4.Name = "label4";
		// 
		// cbServer
		// 
		resources.ApplyResources(this.cbServer, "cbServer");
		this.cbServer.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
		this.cbServer.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
		this.cbServer.Name = "cbServer";
		this.cbServer.SelectedIndexChanged += new System.EventHandler(this.cbServer_SelectedIndexChanged);
		this.cbServer.TextUpdate += new System.EventHandler(this.cbServer_TextUpdate);
		// 
		// label2
		// 
		resources.ApplyResources(this.label2, "label2");
		this.label2.Name = "label2";
		// 
		// cbRepository
		// 
		resources.ApplyResources(this.cbRepository, "cbRepository");
		this.cbRepository.FormattingEnabled = true;
		this.cbRepository.Name = "cbRepository";
		this.cbRepository.SelectedIndexChanged += new System.EventHandler(this.cbRepository_SelectedIndexChanged);
		this.cbRepository.TextUpdate += new System.EventHandler(this.cbRepository_TextUpdate);
		// 
		// label3
		// 
		resources.ApplyResources(this.label3, "label3");
		this.label3.Name = "label3";
		// 
		// ValidationResult
		// 
		resources.ApplyResources(this.ValidationResult, "ValidationResult");
		this.ValidationResult.BackColor = System.Drawing.Color.Transparent;
		this.ValidationResult.MinimumSize = new System.Drawing.Size(20, 13);
		this.ValidationResult.Name = "ValidationResult";
		this.ValidationResult.TextChanged += new System.EventHandler(this.ValidationResults_TextChanged);
		// 
		// ValidationDetails
		// 
		resources.ApplyResources(this.ValidationDetails, "ValidationDetails");
		this.ValidationDetails.Cursor = System.Windows.Forms.Cursors.Hand;
		this.ValidationDetails.Name = "ValidationDetails";
		this.ValidationDetails.TabStop = true;
		this.ValidationDetails.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ValidationDetails_LinkClicked);
		// 
		// ValidationDetailsImage
		// 
		resources.ApplyResources(this.ValidationDetailsImage, "ValidationDetailsImage");
		this.ValidationDetailsImage.Cursor = System.Windows.Forms.Cursors.Hand;
		this.ValidationDetailsImage.Image = global::Obnevio.BatchProcessor.Properties.Resources.feedback;
		this.ValidationDetailsImage.Name = "ValidationDetailsImage";
		this.ValidationDetailsImage.TabStop = false;
		this.ValidationDetailsImage.Click += new System.EventHandler(this.ValidationDetailsImage_Click);
		// 
		// RepositoryInfoControl
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.Color.Transparent;
		this.Controls.Add(this.ValidationDetailsImage);
		this.Controls.Add(this.ValidationDetails);
		this.Controls.Add(this.ValidationResult);
		this.Controls.Add(this.cbRepository);
		this.Controls.Add(this.tbPassword);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.btnValidate);
		this.Controls.Add(this.cbServer);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label5);
		this.Controls.Add(this.pbValidate);
		this.Controls.Add(this.tbUser);
		this.Controls.Add(this.label4);
		this.MinimumSize = new System.Drawing.Size(198, 150);
		this.Name = "RepositoryInfoControl";
		((System.ComponentModel.ISupportInitialize)(this.ValidationDetailsImage)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}

	#endregion

	private System.Windows.Forms.ProgressBar pbValidate;
	private System.Windows.Forms.Button btnValidate;
	private Obnevio.UI.LfTextBox tbPassword;
	private System.Windows.Forms.Label label5;
	private Obnevio.UI.LfTextBox tbUser;
	private System.Windows.Forms.Label label4;
	private System.Windows.Forms.ComboBox cbServer;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.ComboBox cbRepository;
	private System.Windows.Forms.Label label3;
	private string errorDetails;
	private System.Drawing.Color errorTextColor = System.Drawing.Color.Red;
	private System.Windows.Forms.Label ValidationResult;
	private System.Windows.Forms.LinkLabel ValidationDetails;
	private bool readOnly;
	private System.Windows.Forms.PictureBox ValidationDetailsImage;
	private IPropertySelector container;
	private List<string> serverList;
	private List<string> repositoryList;
	private string lastSelectedServer;
	private bool hasPasswordBeenModified;
	private SecureString userPassword = null;
}
