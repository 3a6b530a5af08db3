// Stand-in for the maker's shared sign-in dialog (namespace Elralin.Norlib), which is not rebuilt:
// it asks for a user name and a password and checks the password against nothing.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Elralin.Norlib
{
	public class LoginWindow : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label UserNameLabel;
		private System.Windows.Forms.Label PasswordLabel;
		private System.Windows.Forms.TextBox UserNameBox;
		private System.Windows.Forms.TextBox PasswordBox;
		private System.Windows.Forms.Button LoginOKButton;
		private System.Windows.Forms.Button LoginCancelButton;

		private readonly string MissingText;

		/// <summary>
		/// Holds the user name under "User" once OK has closed the dialog.
		/// </summary>
		public Dictionary<string,string> OutputHash;

		public LoginWindow(Dictionary<string,string> FormText)
		{
			InitializeComponent();
			this.OutputHash = new Dictionary<string,string>();

			//Populate form text
			this.Text = FormText["Login"];
			this.UserNameLabel.Text = FormText["UserName"];
			this.PasswordLabel.Text = FormText["Password"];
			this.LoginOKButton.Text = FormText["OK"];
			this.LoginCancelButton.Text = FormText["Cancel"];
			this.MissingText = FormText["LoginMissing"];
		}

		private void LoginOKButton_Click(object sender, EventArgs e)
		{
			// Both boxes must be filled; the password is checked against nothing.
			if ((UserNameBox.Text.Trim().Length == 0) || (PasswordBox.Text.Length == 0))
			{
				MessageBox.Show(MissingText);
				return;
			}
			OutputHash["User"] = UserNameBox.Text.Trim();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void LoginCancelButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.UserNameLabel = new System.Windows.Forms.Label();
			this.PasswordLabel = new System.Windows.Forms.Label();
			this.UserNameBox = new System.Windows.Forms.TextBox();
			this.PasswordBox = new System.Windows.Forms.TextBox();
			this.LoginOKButton = new System.Windows.Forms.Button();
			this.LoginCancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// UserNameLabel
			// 
			this.UserNameLabel.AutoSize = true;
			this.UserNameLabel.Location = new System.Drawing.Point(12, 15);
			this.UserNameLabel.Name = "UserNameLabel";
			this.UserNameLabel.TabIndex = 0;
			// 
			// UserNameBox
			// 
			this.UserNameBox.Location = new System.Drawing.Point(110, 12);
			this.UserNameBox.Name = "UserNameBox";
			this.UserNameBox.Size = new System.Drawing.Size(200, 23);
			this.UserNameBox.TabIndex = 1;
			// 
			// PasswordLabel
			// 
			this.PasswordLabel.AutoSize = true;
			this.PasswordLabel.Location = new System.Drawing.Point(12, 47);
			this.PasswordLabel.Name = "PasswordLabel";
			this.PasswordLabel.TabIndex = 2;
			// 
			// PasswordBox
			// 
			this.PasswordBox.Location = new System.Drawing.Point(110, 44);
			this.PasswordBox.Name = "PasswordBox";
			this.PasswordBox.PasswordChar = '*';
			this.PasswordBox.Size = new System.Drawing.Size(200, 23);
			this.PasswordBox.TabIndex = 3;
			// 
			// LoginOKButton
			// 
			this.LoginOKButton.Location = new System.Drawing.Point(154, 80);
			this.LoginOKButton.Name = "LoginOKButton";
			this.LoginOKButton.Size = new System.Drawing.Size(75, 25);
			this.LoginOKButton.TabIndex = 4;
			this.LoginOKButton.UseVisualStyleBackColor = true;
			this.LoginOKButton.Click += new System.EventHandler(LoginOKButton_Click);
			// 
			// LoginCancelButton
			// 
			this.LoginCancelButton.Location = new System.Drawing.Point(235, 80);
			this.LoginCancelButton.Name = "LoginCancelButton";
			this.LoginCancelButton.Size = new System.Drawing.Size(75, 25);
			this.LoginCancelButton.TabIndex = 5;
			this.LoginCancelButton.UseVisualStyleBackColor = true;
			this.LoginCancelButton.Click += new System.EventHandler(LoginCancelButton_Click);
			// 
			// LoginWindow
			// 
			this.AcceptButton = this.LoginOKButton;
			this.CancelButton = this.LoginCancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(324, 117);
			this.Controls.Add(this.UserNameLabel);
			this.Controls.Add(this.UserNameBox);
			this.Controls.Add(this.PasswordLabel);
			this.Controls.Add(this.PasswordBox);
			this.Controls.Add(this.LoginOKButton);
			this.Controls.Add(this.LoginCancelButton);
			this.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
