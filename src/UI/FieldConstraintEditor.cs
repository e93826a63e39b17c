/*
 * A dialog for editing a field's constraint text and its error message, shown next to a
 * description message and an image. Callers fill the properties before showing it and read
 * Constraint and ErrorMessage back once the OK button, whose DialogResult is OK, closes it. The
 * constructor registers the form with LfHelpProvider, the Help button shows help through it, and
 * Dispose unregisters it. The form owns whatever image it displays: both image setters store a new
 * bitmap and dispose the previous one.
 */
namespace Obnevio.BatchProcessor.UI
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Obnevio.ComponentModel;
    using Obnevio.Project;
    using Obnevio.UI;

    /// <summary>
    ///  Use this dialog to set field constriant.
    /// </summary>
    [HelpTopicAttribute(Keyword = "Field Constraints")]
    public class FieldConstraintEditor : Form
    {
        /// <summary>
        /// Container for designer components; it is disposed in Dispose only when disposing is
        /// true.
        /// </summary>
        private IContainer components;
        private Button uxOK;
        private Button uxCancel;
        private Button uxHelp;
        private Label uxServerMessage;
        /// <summary>
        /// Holds a bitmap the dialog created itself, never the caller's object, so the dialog may
        /// dispose it.
        /// </summary>
        private PictureBox uxDialogImage;
        private GroupBox groupBox1;
        /// <summary>
        /// Backs Constraint, and its Enabled flag is what IsReadOnly reports.
        /// </summary>
        private LfTextBox uxConstraint;
        private GroupBox groupBox2;
        private Label label1;
        private Label label2;
        /// <summary>
        /// Backs ErrorMessage; IsReadOnly enables and disables it together with uxConstraint.
        /// </summary>
        private LfTextBox uxConstriantError;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the FieldConstraintEditor class.
        /// </summary>
        public FieldConstraintEditor()
        {
            // Controls must exist before any property accessor runs, because every property reads
            // or writes a child control.
            InitializeComponent();
            LfHelpProvider.RegisterControl(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the constraint mask's image.
        /// </summary>
        public Image ConstraintImage
        {
            get
            {
                return this.uxDialogImage.Image;
            }
            set
            {
                // Disposes the previous copy before replacing it, so repeated assignments do not
                // leak GDI handles.
                if (this.uxDialogImage.Image != null)
                {
                    this.uxDialogImage.Image.Dispose();
                    this.uxDialogImage.Image = null;
                }

                // Stores a copy, so the caller keeps ownership of value and may dispose it
                // afterwards; value must be a non-null image.
                this.uxDialogImage.Image = new Bitmap(value);
            }
        }

        /// <summary>
        /// Gets or sets the constraint of field.
        /// </summary>
        public string Constraint
        {
            get
            {
                return this.uxConstraint.Text;
            }
            set
            {
                this.uxConstraint.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the constraint error message of field.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this.uxConstriantError.Text;
            }
            set
            {
                this.uxConstriantError.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the recode set constraint's message which comes from server.
        /// </summary>
        public string ConstraintDescriptionMessage
        {
            get
            {
                return this.uxServerMessage.Text;
            }
            set
            {
                this.uxServerMessage.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this control is read only or not.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Only uxConstraint is checked, so the result is right as long as both boxes are
                // changed through the setter.
                return !this.uxConstraint.Enabled;
            }
            set
            {
                // Read-only is expressed by disabling the boxes, which also blocks selecting and
                // copying their text.
                this.uxConstraint.Enabled = !value;
                this.uxConstriantError.Enabled = !value;
            }
        }

        #endregion

        /// <summary>
        /// Set dialog image which comes from capture.
        /// </summary>
        /// <param name="icon">The icon to set the dialog image.</param>
        public void SetDialogIcon(Icon icon)
        {
            // Asks for the 32 by 32 version of the icon; the using block disposes this temporary
            // icon once it has been converted.
            using (Icon newIcon = new Icon(icon, 32, 32))
            {
                if (this.uxDialogImage.Image != null)
                {
                    this.uxDialogImage.Image.Dispose();
                }

                // ToBitmap yields a bitmap separate from the disposed icon, which the dialog then
                // owns like any ConstraintImage value.
                this.uxDialogImage.Image = newIcon.ToBitmap();
            }
        }

        private void HandleHelp_Click(object sender, System.EventArgs e)
        {
            LfHelpProvider.ShowHelp(this);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            // Unregistration runs on every Dispose call, including finalizer calls where disposing
            // is false.
            LfHelpProvider.UnregisterControl(this);
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            // The image is the dialog's own copy (see ConstraintImage); the picture box does not
            // dispose it.
            if (disposing && this.uxDialogImage.Image != null)
            {
                this.uxDialogImage.Image.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FieldConstraintEditor));
            this.uxOK = new Button();
            this.uxCancel = new Button();
            this.uxHelp = new Button();
            this.uxServerMessage = new Label();
            this.uxDialogImage = new PictureBox();
            this.groupBox1 = new GroupBox();
            this.uxConstraint = new LfTextBox();
            this.groupBox2 = new GroupBox();
            this.uxConstriantError = new LfTextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            ((ISupportInitialize)this.uxDialogImage).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();

            // uxOK
            resources.ApplyResources(this.uxOK, "uxOK");
            this.uxOK.DialogResult = DialogResult.OK;
            this.uxOK.Name = "uxOK";
            this.uxOK.UseVisualStyleBackColor = true;

            // uxCancel
            resources.ApplyResources(this.uxCancel, "uxCancel");
            this.uxCancel.DialogResult = DialogResult.Cancel;
            this.uxCancel.Name = "uxCancel";
            this.uxCancel.UseVisualStyleBackColor = true;

            // uxHelp
            resources.ApplyResources(this.uxHelp, "uxHelp");
            this.uxHelp.Name = "uxHelp";
            this.uxHelp.UseVisualStyleBackColor = true;
            this.uxHelp.Click += new System.EventHandler(this.HandleHelp_Click);

            // uxServerMessage
            resources.ApplyResources(this.uxServerMessage, "uxServerMessage");
            this.uxServerMessage.Name = "uxServerMessage";

            // uxDialogImage
            resources.ApplyResources(this.uxDialogImage, "uxDialogImage");
            this.uxDialogImage.Name = "uxDialogImage";
            this.uxDialogImage.TabStop = false;

            // groupBox1
            this.groupBox1.Controls.Add(this.uxConstraint);
            this.groupBox1.Controls.Add(this.uxServerMessage);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;

            // uxConstraint
            resources.ApplyResources(this.uxConstraint, "uxConstraint");
            this.uxConstraint.Name = "uxConstraint";
            this.uxConstraint.UseInternalContextMenu = true;

            // groupBox2
            this.groupBox2.Controls.Add(this.uxConstriantError);
            this.groupBox2.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;

            // uxConstriantError
            resources.ApplyResources(this.uxConstriantError, "uxConstriantError");
            this.uxConstriantError.Name = "uxConstriantError";
            this.uxConstriantError.UseInternalContextMenu = true;

            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";

            // label2
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";

            // FieldConstraintEditor
            this.AcceptButton = this.uxOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.uxCancel;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.uxDialogImage);
            this.Controls.Add(this.uxHelp);
            this.Controls.Add(this.uxCancel);
            this.Controls.Add(this.uxOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FieldConstraintEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((ISupportInitialize)this.uxDialogImage).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
