/*
 * Builds the publish preferences dialog. The constructor copies the shared settings singleton into
 * the controls, and closing the form copies them back and writes them to disk. The upload-type
 * combo box picks which of three stacked panels (file, FTP, HTTP) is visible. The FTP server
 * address is normalized when it is loaded and again when it is saved.
 */
using System;

using System.Drawing;
using System.IO;
using System.Windows.Forms;

using SingaporeUploader.Utilities;
using SingaporeUploader.User;

namespace SingaporeUploader.Dialogs
{
	/// <summary>
	/// Provides the necessary UI to modify the published location and settings to SingaporeUploader
	/// </summary>
	public class Preferences : Form
	{
		private System.ComponentModel.IContainer components = null;
		private ComboBox cbUploadType;
		private Label label1;
		private Panel pnlFile;
		private Button btBrowse;
		private TextBox tbFileTarget;
		private Label label2;
		private Panel pnlFtp;
		private Label label3;
		private TextBox tbFtpPass;
		private TextBox tbFtpUser;
		private TextBox tbFtpServer;
		private Label label6;
		private Label label5;
		private Panel pnlHttp;
		private Label label4;
		private Button btOk;
		private Label label7;
		private Button btProxy;
		private CheckBox ckCreateDir;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public Preferences()
		{
			InitializeComponent();

			// Localize runs after InitializeComponent because it overwrites the designer's default
			// texts; label4 and the combo box items keep their designer text.
			Utility.SetFormIcon(this);

			Localize();

			// The save is tied to FormClosing rather than to the OK button, so it also runs when
			// the window is closed from its title bar.
			this.FormClosing += new FormClosingEventHandler(Preferences_FormClosing);

			// PublishTarget values are offset by one from the combo index: a value of 2 selects
			// index 1, "FTP". Because the change handler is already wired, this assignment also
			// brings the matching panel to the front.
			cbUploadType.SelectedIndex = (int)SingaporeUploader.User.Settings.Instance.PublishTarget - 1;

			tbFileTarget.Text = SingaporeUploader.User.Settings.Instance.FileTargetSettings.TargetDirectory;

			tbFtpServer.Text = ValidateFtpServer(SingaporeUploader.User.Settings.Instance.FtpTargetSettings.FtpServer);
			tbFtpUser.Text = SingaporeUploader.User.Settings.Instance.FtpTargetSettings.Username;
			tbFtpPass.Text = SingaporeUploader.User.Settings.Instance.FtpTargetSettings.Password;

			ckCreateDir.Checked = SingaporeUploader.User.Settings.Instance.FtpTargetSettings.CreateAlbumDirectory;
		}

		/// <summary>
		/// Applies the localized strings to the controls
		/// </summary>
		private void Localize()
		{
			label1.Text = SingaporeUploader.i18n.Language.PublishFileBy;

			label3.Text = SingaporeUploader.i18n.Language.FtpRoot;
			label7.Text = SingaporeUploader.i18n.Language.FtpExample;
			label5.Text = SingaporeUploader.i18n.Language.Username;
			label6.Text = SingaporeUploader.i18n.Language.Password;
			ckCreateDir.Text = SingaporeUploader.i18n.Language.CreateSeperateDir;

			btOk.Text = SingaporeUploader.i18n.Language.Ok;
			label2.Text = SingaporeUploader.i18n.Language.Destination;
			btProxy.Text = SingaporeUploader.i18n.Language.ProxySetting;
		}

		/// <summary>
		/// Saves the volatile settings if the form is closed
		/// </summary>
		private void Preferences_FormClosing(object sender, FormClosingEventArgs e)
		{
			// This is the inverse of the constructor's mapping, so index 1 is stored as value 2.
			// If nothing is selected (index -1), value 0 is stored.
			SingaporeUploader.User.Settings.Instance.PublishTarget = (PublishTarget)(cbUploadType.SelectedIndex + 1);
			SingaporeUploader.User.Settings.Instance.FileTargetSettings.TargetDirectory = tbFileTarget.Text;

			SingaporeUploader.User.Settings.Instance.FtpTargetSettings.FtpServer = ValidateFtpServer(tbFtpServer.Text);
			SingaporeUploader.User.Settings.Instance.FtpTargetSettings.Username = tbFtpUser.Text;
			SingaporeUploader.User.Settings.Instance.FtpTargetSettings.Password = tbFtpPass.Text;
			SingaporeUploader.User.Settings.Instance.FtpTargetSettings.CreateAlbumDirectory = ckCreateDir.Checked;
			// Save serializes the whole singleton, including fields this dialog never touches.
			Settings.Save();
		}

		private string ValidateFtpServer(string pre) {
			if (!pre.StartsWith("ftp://", StringComparison.CurrentCultureIgnoreCase)) {
				pre = "ftp://" + pre;
			}
			if (!pre.EndsWith("/", StringComparison.CurrentCultureIgnoreCase)) {
				pre += "/";
			}
			return pre;
		}

		/// <summary>
		/// Shows the panel belonging to the selected publish method
		/// </summary>
		private void cbUploadType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The cases follow the item order "File Copy", "FTP", "HTTP". All three panels share
			// one location and size, so BringToFront decides which one shows. Any other index
			// leaves the panels as they are.
			switch (cbUploadType.SelectedIndex) {
				case 0:
					pnlFile.BringToFront();
					break;
				case 1:
					pnlFtp.BringToFront();
					break;
				case 2:
					pnlHttp.BringToFront();
					break;
			}
		}

		private void btBrowse_Click(object sender, EventArgs e)
		{
			// If the folder dialog is cancelled, the current text is kept.
			using (FolderBrowserDialog fbd = new FolderBrowserDialog()) {
				if (fbd.ShowDialog(this) == DialogResult.OK) {
					tbFileTarget.Text = fbd.SelectedPath;
				}
			}
		}

		/// <summary>
		/// Only shows help text and changes no setting.
		/// </summary>
		private void btProxy_Click(object sender, EventArgs e) {
			MessageBox.Show(SingaporeUploader.i18n.Language.ProxyHelp, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.cbUploadType = new ComboBox();
			this.label1 = new Label();
			this.pnlFile = new Panel();
			this.btBrowse = new Button();
			this.tbFileTarget = new TextBox();
			this.label2 = new Label();
			this.pnlFtp = new Panel();
			this.ckCreateDir = new CheckBox();
			this.label7 = new Label();
			this.tbFtpPass = new TextBox();
			this.tbFtpUser = new TextBox();
			this.tbFtpServer = new TextBox();
			this.label6 = new Label();
			this.label5 = new Label();
			this.label3 = new Label();
			this.pnlHttp = new Panel();
			this.label4 = new Label();
			this.btOk = new Button();
			this.btProxy = new Button();
			this.pnlFile.SuspendLayout();
			this.pnlFtp.SuspendLayout();
			this.pnlHttp.SuspendLayout();
			this.SuspendLayout();
			// 
			// cbUploadType
			// 
			this.cbUploadType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbUploadType.FormattingEnabled = true;
			this.cbUploadType.Items.AddRange(new object[] {
				"File Copy",
				"FTP",
				"HTTP"});
			this.cbUploadType.Location = new Point(95, 7);
			this.cbUploadType.Name = "cbUploadType";
			this.cbUploadType.Size = new Size(210, 23);
			this.cbUploadType.TabIndex = 0;
			this.cbUploadType.SelectedIndexChanged += new EventHandler(this.cbUploadType_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(9, 10);
			this.label1.Name = "label1";
			this.label1.Size = new Size(77, 15);
			this.label1.TabIndex = 1;
			this.label1.Text = "Publish File by:";
			// 
			// pnlFile
			// 
			this.pnlFile.BackColor = Color.Beige;
			this.pnlFile.Controls.Add(this.btBrowse);
			this.pnlFile.Controls.Add(this.tbFileTarget);
			this.pnlFile.Controls.Add(this.label2);
			this.pnlFile.Location = new Point(12, 38);
			this.pnlFile.Name = "pnlFile";
			this.pnlFile.Size = new Size(293, 157);
			this.pnlFile.TabIndex = 2;
			// 
			// btBrowse
			// 
			this.btBrowse.Location = new Point(261, 33);
			this.btBrowse.Name = "btBrowse";
			this.btBrowse.Size = new Size(29, 22);
			this.btBrowse.TabIndex = 2;
			this.btBrowse.Text = "...";
			this.btBrowse.TextAlign = ContentAlignment.TopCenter;
			this.btBrowse.UseVisualStyleBackColor = true;
			this.btBrowse.Click += new EventHandler(this.btBrowse_Click);
			// 
			// tbFileTarget
			// 
			this.tbFileTarget.Location = new Point(16, 32);
			this.tbFileTarget.Name = "tbFileTarget";
			this.tbFileTarget.Size = new Size(239, 23);
			this.tbFileTarget.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(13, 16);
			this.label2.Name = "label2";
			this.label2.Size = new Size(63, 15);
			this.label2.TabIndex = 0;
			this.label2.Text = "Destination";
			// 
			// pnlFtp
			// 
			this.pnlFtp.BackColor = Color.Beige;
			this.pnlFtp.Controls.Add(this.ckCreateDir);
			this.pnlFtp.Controls.Add(this.label7);
			this.pnlFtp.Controls.Add(this.tbFtpPass);
			this.pnlFtp.Controls.Add(this.tbFtpUser);
			this.pnlFtp.Controls.Add(this.tbFtpServer);
			this.pnlFtp.Controls.Add(this.label6);
			this.pnlFtp.Controls.Add(this.label5);
			this.pnlFtp.Controls.Add(this.label3);
			this.pnlFtp.Location = new Point(12, 38);
			this.pnlFtp.Name = "pnlFtp";
			this.pnlFtp.Size = new Size(293, 157);
			this.pnlFtp.TabIndex = 3;
			// 
			// ckCreateDir
			// 
			this.ckCreateDir.AutoSize = true;
			this.ckCreateDir.Location = new Point(16, 126);
			this.ckCreateDir.Name = "ckCreateDir";
			this.ckCreateDir.Size = new Size(236, 19);
			this.ckCreateDir.TabIndex = 8;
			this.ckCreateDir.Text = "Create a seperate directory for each album.";
			this.ckCreateDir.UseVisualStyleBackColor = true;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new Point(80, 39);
			this.label7.Name = "label7";
			this.label7.Size = new Size(172, 15);
			this.label7.TabIndex = 7;
			this.label7.Text = "eg: ftp://ftp.example.com/Galleries";
			// 
			// tbFtpPass
			// 
			this.tbFtpPass.Location = new Point(80, 97);
			this.tbFtpPass.Name = "tbFtpPass";
			this.tbFtpPass.Size = new Size(200, 23);
			this.tbFtpPass.TabIndex = 6;
			// 
			// tbFtpUser
			// 
			this.tbFtpUser.Location = new Point(80, 65);
			this.tbFtpUser.Name = "tbFtpUser";
			this.tbFtpUser.Size = new Size(200, 23);
			this.tbFtpUser.TabIndex = 5;
			// 
			// tbFtpServer
			// 
			this.tbFtpServer.Location = new Point(80, 13);
			this.tbFtpServer.Name = "tbFtpServer";
			this.tbFtpServer.Size = new Size(200, 23);
			this.tbFtpServer.TabIndex = 4;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new Point(18, 100);
			this.label6.Name = "label6";
			this.label6.Size = new Size(53, 15);
			this.label6.TabIndex = 3;
			this.label6.Text = "Password:";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new Point(13, 68);
			this.label5.Name = "label5";
			this.label5.Size = new Size(58, 15);
			this.label5.TabIndex = 2;
			this.label5.Text = "Username:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(20, 16);
			this.label3.Name = "label3";
			this.label3.Size = new Size(51, 15);
			this.label3.TabIndex = 0;
			this.label3.Text = "FTP Root:";
			// 
			// pnlHttp
			// 
			this.pnlHttp.BackColor = Color.Beige;
			this.pnlHttp.Controls.Add(this.label4);
			this.pnlHttp.Location = new Point(12, 38);
			this.pnlHttp.Name = "pnlHttp";
			this.pnlHttp.Size = new Size(293, 157);
			this.pnlHttp.TabIndex = 3;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(13, 13);
			this.label4.Name = "label4";
			this.label4.Size = new Size(117, 15);
			this.label4.TabIndex = 0;
			this.label4.Text = "** Watch This Space **";
			// 
			// btOk
			// 
			this.btOk.DialogResult = DialogResult.OK;
			this.btOk.Location = new Point(230, 201);
			this.btOk.Name = "btOk";
			this.btOk.Size = new Size(75, 26);
			this.btOk.TabIndex = 4;
			this.btOk.Text = "OK";
			this.btOk.UseVisualStyleBackColor = true;
			// 
			// btProxy
			// 
			this.btProxy.Location = new Point(12, 201);
			this.btProxy.Name = "btProxy";
			this.btProxy.Size = new Size(94, 26);
			this.btProxy.TabIndex = 5;
			this.btProxy.Text = "Proxy Settings";
			this.btProxy.UseVisualStyleBackColor = true;
			this.btProxy.Click += new EventHandler(this.btProxy_Click);
			// 
			// Preferences
			// 
			this.AutoScaleDimensions = new SizeF(6F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(317, 239);
			this.Controls.Add(this.btProxy);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cbUploadType);
			this.Controls.Add(this.pnlFile);
			this.Controls.Add(this.pnlFtp);
			this.Controls.Add(this.pnlHttp);
			this.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Preferences";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Preferences";
			this.pnlFile.ResumeLayout(false);
			this.pnlFile.PerformLayout();
			this.pnlFtp.ResumeLayout(false);
			this.pnlFtp.PerformLayout();
			this.pnlHttp.ResumeLayout(false);
			this.pnlHttp.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
