/*
 * Shows an ExceptionInfo as text and lets the user continue, end the program (optionally
 * restarting it), open a mail report, or break into the debugger. The caller sets the flag
 * properties first, because OnLoad reads them once to choose the message and which controls are
 * visible. Everything except the debug break happens in OnClosed, in this order: the mail report
 * first, then, if the dialog closed with Abort, the exit or restart.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Shared.Tools.AppError
{
	/// <summary>
	/// Shows the information about an exception. Offers ending (and restarting) the program and
	/// reporting the error by mail; both happen when the dialog closes.
	/// </summary>
	public class frmExceptionInfo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.TextBox txtDetails;
		private System.Windows.Forms.CheckBox chkReportError;
		private System.Windows.Forms.CheckBox chkRestart;
		private System.Windows.Forms.Button btnDebug;
		private System.Windows.Forms.Button btnEnd;
		private System.Windows.Forms.Button btnContinue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private ExceptionInfo exceptionInfo;
		private bool unhandledException = false;
		private bool showAppRestart = false;
		private string mailTo = string.Empty;
		private bool showReportError = false;
		private bool showDebugButton = false;

		public frmExceptionInfo(ExceptionInfo exceptionInfo)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.exceptionInfo = exceptionInfo;
			this.Text = exceptionInfo.Application + " - " + this.Text;
			// Line breaks are first reduced to "\n" and then turned into "\r\n", so lone LF breaks
			// show as new lines in the multiline TextBox and existing CRLF pairs are not doubled.
			this.txtDetails.Text = exceptionInfo.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n");
		}

		#region Properties

		/// <summary>
		/// The error was not handled by the program: the dialog says so and lets the user end it.
		/// </summary>
		public bool UnhandledException
		{
			get { return this.unhandledException; }
			set { this.unhandledException = value; }
		}

		/// <summary>
		/// Offers to start the program again when the user ends it.
		/// </summary>
		public bool ShowAppRestart
		{
			get { return this.showAppRestart; }
			set { this.showAppRestart = value; }
		}

		/// <summary>
		/// Address the error report is mailed to.
		/// </summary>
		public string MailTo
		{
			get { return this.mailTo; }
			set { this.mailTo = value; }
		}

		/// <summary>
		/// Besides showing the check box, this flag is checked again in OnClosed, so a box that is
		/// checked but hidden sends no mail.
		/// </summary>
		public bool ShowReportErrorLabel
		{
			get { return this.showReportError; }
			set { this.showReportError = value; }
		}

		/// <summary>
		/// Reads and writes the check box itself, so a caller can preselect reporting before the
		/// dialog is shown.
		/// </summary>
		public bool CheckReportErrorLabel
		{
			get { return this.chkReportError.Checked; }
			set { this.chkReportError.Checked = value; }
		}

		public bool ShowDebugButton
		{
			get { return this.showDebugButton; }
			set { this.showDebugButton = value; }
		}

		#endregion

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (this.unhandledException)
			{
				this.lblMessage.Text = "An error occurred that " + this.exceptionInfo.Application + " did not handle. You can continue, but the program may not work correctly any more; ending it is safer.";
			}
			else
			{
				this.lblMessage.Text = "An error occurred in " + this.exceptionInfo.Application + ".";
			}
			this.chkReportError.Visible = this.showReportError;
			this.btnDebug.Visible = this.showDebugButton;
			// The End button is the form's only button with DialogResult.Abort, so when it is
			// hidden, OnClosed leaves the program running.
			this.btnEnd.Visible = this.unhandledException;
			this.chkRestart.Visible = this.unhandledException && this.showAppRestart;
		}

		/// <summary>
		/// Sends the report when chosen, then ends or restarts the program when the user ended it.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (this.showReportError && this.chkReportError.Checked)
			{
				// The subject is built from the application, the version and the Type of
				// Exceptions[0], so ExceptionInfo must hold at least one entry here.
				string subject = this.exceptionInfo.Application + " " + this.exceptionInfo.Version + ": " + this.exceptionInfo.Exceptions[0].Type;
				try
				{
					// EscapeDataString percent-encodes spaces, ampersands and CRLF breaks so the
					// details survive inside the mailto URI; Process.Start hands it to the mail
					// handler, and any failure is only shown before closing goes on.
					Process.Start("mailto:" + this.mailTo + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(this.txtDetails.Text));
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			// Abort comes from the End button; Continue, Escape and the close box give OK or
			// Cancel and keep the program running.
			if (this.DialogResult == DialogResult.Abort)
			{
				// showAppRestart is tested again, so a restart box that is checked but hidden does
				// not restart.
				if (this.showAppRestart && this.chkRestart.Checked)
				{
					Application.Restart();
				}
				else
				{
					Application.Exit();
				}
				// The message loop that Main runs may not see the quit while this dialog closes, so
				// the process ends here.
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Wired to the Debug button, which OnLoad shows only when ShowDebugButton is set.
		/// </summary>
		private void btnDebug_Click(object sender, System.EventArgs e)
		{
			Debugger.Break();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.txtDetails = new System.Windows.Forms.TextBox();
			this.chkReportError = new System.Windows.Forms.CheckBox();
			this.chkRestart = new System.Windows.Forms.CheckBox();
			this.btnDebug = new System.Windows.Forms.Button();
			this.btnEnd = new System.Windows.Forms.Button();
			this.btnContinue = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblMessage.Location = new System.Drawing.Point(12, 9);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(460, 36);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "An error occurred.";
			// 
			// txtDetails
			// 
			this.txtDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDetails.Location = new System.Drawing.Point(12, 48);
			this.txtDetails.Multiline = true;
			this.txtDetails.Name = "txtDetails";
			this.txtDetails.ReadOnly = true;
			this.txtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtDetails.Size = new System.Drawing.Size(460, 228);
			this.txtDetails.TabIndex = 1;
			this.txtDetails.WordWrap = false;
			// 
			// chkReportError
			// 
			this.chkReportError.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.chkReportError.Location = new System.Drawing.Point(12, 284);
			this.chkReportError.Name = "chkReportError";
			this.chkReportError.Size = new System.Drawing.Size(460, 20);
			this.chkReportError.TabIndex = 2;
			this.chkReportError.Text = "Report this error by mail";
			this.chkReportError.Visible = false;
			// 
			// chkRestart
			// 
			this.chkRestart.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.chkRestart.Location = new System.Drawing.Point(12, 306);
			this.chkRestart.Name = "chkRestart";
			this.chkRestart.Size = new System.Drawing.Size(460, 20);
			this.chkRestart.TabIndex = 3;
			this.chkRestart.Text = "Restart the program after ending it";
			this.chkRestart.Visible = false;
			// 
			// btnDebug
			// 
			this.btnDebug.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnDebug.Location = new System.Drawing.Point(12, 332);
			this.btnDebug.Name = "btnDebug";
			this.btnDebug.Size = new System.Drawing.Size(75, 23);
			this.btnDebug.TabIndex = 4;
			this.btnDebug.Text = "Debug";
			this.btnDebug.Visible = false;
			this.btnDebug.Click += new System.EventHandler(this.btnDebug_Click);
			// 
			// btnEnd
			// 
			this.btnEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnEnd.DialogResult = System.Windows.Forms.DialogResult.Abort;
			this.btnEnd.Location = new System.Drawing.Point(281, 332);
			this.btnEnd.Name = "btnEnd";
			this.btnEnd.Size = new System.Drawing.Size(110, 23);
			this.btnEnd.TabIndex = 5;
			this.btnEnd.Text = "End program";
			this.btnEnd.Visible = false;
			// 
			// btnContinue
			// 
			this.btnContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnContinue.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnContinue.Location = new System.Drawing.Point(397, 332);
			this.btnContinue.Name = "btnContinue";
			this.btnContinue.Size = new System.Drawing.Size(75, 23);
			this.btnContinue.TabIndex = 6;
			this.btnContinue.Text = "Continue";
			// 
			// frmExceptionInfo
			// 
			this.AcceptButton = this.btnContinue;
			this.CancelButton = this.btnContinue;
			this.ClientSize = new System.Drawing.Size(484, 367);
			this.Controls.Add(this.btnContinue);
			this.Controls.Add(this.btnEnd);
			this.Controls.Add(this.btnDebug);
			this.Controls.Add(this.chkRestart);
			this.Controls.Add(this.chkReportError);
			this.Controls.Add(this.txtDetails);
			this.Controls.Add(this.lblMessage);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "frmExceptionInfo";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
