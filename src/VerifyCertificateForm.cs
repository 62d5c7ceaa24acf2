/*
 * Shows a fixed dialog about the signature of the named item. When a certificate is given, the
 * dialog shows the signer's simple name. Without one it shows a bold not-signed message with a
 * warning icon and swaps in the always-trust text. Button1 closes with DialogResult.No and button2
 * with Yes, and AlwaysTrust exposes the checkbox for the caller to read afterwards.
 */
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.SmartComponents
{
    public class VerifyCertificateForm : Form
    {
    private IContainer components;
    private Label label3;
    private Button button1;
    private Button button2;
    private Label label1;
    private Label labelPublisher;
    private PictureBox pictureBox1;
    private Label _labelSigner;
    private CheckBox _checkBoxAlways;

    public VerifyCertificateForm(X509Certificate2 cert, string name)
    {
      this.InitializeComponent();
      // label1's resource text is used as a format string, with name as argument {0}.
      this.label1.Text = string.Format(this.label1.Text, name);
      if (cert != null)
      {
        this._labelSigner.Text = cert.GetNameInfo(X509NameType.SimpleName, false);
      }
      else
      {
        this.labelPublisher.Font = new Font(this.labelPublisher.Font, FontStyle.Bold);
        this.labelPublisher.Text = Resources.CodeBehindNotSigned;
        this._labelSigner.Visible = false;
        this.pictureBox1.Image = Images.Warning;
        this._checkBoxAlways.Text = Resources.AlwaysTrust;
      }
    }

    public bool AlwaysTrust => this._checkBoxAlways.Checked;

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof (VerifyCertificateForm));
      this._labelSigner = new Label();
      this.label3 = new Label();
      this.button1 = new Button();
      this.button2 = new Button();
      this._checkBoxAlways = new CheckBox();
      this.label1 = new Label();
      this.labelPublisher = new Label();
      this.pictureBox1 = new PictureBox();
      ((ISupportInitialize) this.pictureBox1).BeginInit();
      this.SuspendLayout();
      resources.ApplyResources(this._labelSigner, "_labelSigner");
      this._labelSigner.Name = "_labelSigner";
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      resources.ApplyResources(this.button1, "button1");
      this.button1.DialogResult = DialogResult.No;
      this.button1.Name = "button1";
      this.button1.UseVisualStyleBackColor = true;
      resources.ApplyResources(this.button2, "button2");
      this.button2.DialogResult = DialogResult.Yes;
      this.button2.Name = "button2";
      this.button2.UseVisualStyleBackColor = true;
      resources.ApplyResources(this._checkBoxAlways, "_checkBoxAlways");
      this._checkBoxAlways.Name = "_checkBoxAlways";
      this._checkBoxAlways.UseVisualStyleBackColor = true;
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      resources.ApplyResources(this.labelPublisher, "labelPublisher");
      this.labelPublisher.Name = "labelPublisher";
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ControlBox = false;
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.labelPublisher);
      this.Controls.Add(this.label1);
      this.Controls.Add(this._checkBoxAlways);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.label3);
      this.Controls.Add(this._labelSigner);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.Name = nameof (VerifyCertificateForm);
      ((ISupportInitialize) this.pictureBox1).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }
  }
}
