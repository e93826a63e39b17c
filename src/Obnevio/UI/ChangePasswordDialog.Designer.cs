namespace Obnevio.UI
{
    partial class ChangePasswordDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangePasswordDialog));
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label label2;
            System.Windows.Forms.Label label3;
            System.Windows.Forms.Label label4;
            System.Windows.Forms.Label label5;
            System.Windows.Forms.Label label6;
            this.uxOk = new System.Windows.Forms.Button();
            this.uxCancel = new System.Windows.Forms.Button();
            this.uxHelp = new System.Windows.Forms.Button();
            this.uxRepository = new System.Windows.Forms.Label();
            this.uxUser = new System.Windows.Forms.Label();
            this.uxOldPassword = new LfTextBox();
            this.uxNewPassword = new LfTextBox();
            this.uxConfirmNewPassword = new LfTextBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // uxOk
            // 
            resources.ApplyResources(this.uxOk, "uxOk");
            this.uxOk.Name = "uxOk";
            this.uxOk.UseVisualStyleBackColor = true;
            this.uxOk.Click += new System.EventHandler(this.uxOk_Click);
            // 
            // uxCancel
            // 
            resources.ApplyResources(this.uxCancel, "uxCancel");
            this.uxCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.uxCancel.Name = "uxCancel";
            this.uxCancel.UseVisualStyleBackColor = true;
            // 
            // uxHelp
            // 
            resources.ApplyResources(this.uxHelp, "uxHelp");
            this.uxHelp.Name = "uxHelp";
            this.uxHelp.UseVisualStyleBackColor = true;
            // 
            // uxRepository
            // 
            resources.ApplyResources(this.uxRepository, "uxRepository");
            this.uxRepository.Name = "uxRepository";
            // 
            // uxUser
            // 
            resources.ApplyResources(this.uxUser, "uxUser");
            this.uxUser.Name = "uxUser";
            // 
            // uxOldPassword
            // 
            resources.ApplyResources(this.uxOldPassword, "uxOldPassword");
            this.uxOldPassword.Name = "uxOldPassword";
            this.uxOldPassword.UseSystemPasswordChar = true;
            // 
            // uxNewPassword
            // 
            resources.ApplyResources(this.uxNewPassword, "uxNewPassword");
            this.uxNewPassword.Name = "uxNewPassword";
            this.uxNewPassword.UseSystemPasswordChar = true;
            this.uxNewPassword.TextChanged += new System.EventHandler(this.NewPasswordTextChanged);
            // 
            // uxConfirmNewPassword
            // 
            resources.ApplyResources(this.uxConfirmNewPassword, "uxConfirmNewPassword");
            this.uxConfirmNewPassword.Name = "uxConfirmNewPassword";
            this.uxConfirmNewPassword.UseSystemPasswordChar = true;
            this.uxConfirmNewPassword.TextChanged += new System.EventHandler(this.NewPasswordTextChanged);
            // 
            // ChangePasswordDialog
            // 
            this.AcceptButton = this.uxOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.uxCancel;
            this.Controls.Add(this.uxConfirmNewPassword);
            this.Controls.Add(this.uxNewPassword);
            this.Controls.Add(this.uxOldPassword);
            this.Controls.Add(label6);
            this.Controls.Add(label5);
            this.Controls.Add(label4);
            this.Controls.Add(this.uxUser);
            this.Controls.Add(this.uxRepository);
            this.Controls.Add(label3);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Controls.Add(this.uxHelp);
            this.Controls.Add(this.uxCancel);
            this.Controls.Add(this.uxOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangePasswordDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button uxOk;
        private System.Windows.Forms.Button uxCancel;
        private System.Windows.Forms.Button uxHelp;
        private System.Windows.Forms.Label uxRepository;
        private System.Windows.Forms.Label uxUser;
        private LfTextBox uxOldPassword;
        private LfTextBox uxNewPassword;
        private LfTextBox uxConfirmNewPassword;
    }
}
