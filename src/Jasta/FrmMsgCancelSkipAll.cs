/*
 * Asks the user how to handle one track point that failed to load, showing the point's XML and the
 * error message. Each button's Click handler stores a GpxFileInfo.FileStatus before the form
 * closes, and the caller reads it through Status. Skip and Skip all both close with
 * DialogResult.Ignore, so only Status tells them apart.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace Jasta
{
	/// <summary>
	/// Tells that a track point could not be read and asks whether to cancel loading, skip the
	/// point or skip every bad point from now on.
	/// </summary>
	public class FrmMsgCancelSkipAll : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPoint;
		private System.Windows.Forms.TextBox txtPoint;
		private System.Windows.Forms.Label lblError;
		private System.Windows.Forms.TextBox txtError;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSkip;
		private System.Windows.Forms.Button btnSkipAll;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Closing the window without a button counts as Cancel.
		/// </summary>
		private GpxFileInfo.FileStatus status = GpxFileInfo.FileStatus.Error;

		/// <summary>
		/// Both arguments must be non-null: the text boxes show the point's OuterXml and the
		/// exception's Message.
		/// </summary>
		public FrmMsgCancelSkipAll(XmlNode point, Exception error)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.txtPoint.Text = point.OuterXml;
			this.txtError.Text = error.Message;
		}

		/// <summary>
		/// Error for Cancel, Skip or SkipAll after the dialog has closed.
		/// </summary>
		public GpxFileInfo.FileStatus Status
		{
			get { return this.status; }
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Esc also ends up here, because CancelButton clicks btnCancel.
			this.status = GpxFileInfo.FileStatus.Error;
		}

		private void btnSkip_Click(object sender, System.EventArgs e)
		{
			// Enter ends up here, because btnSkip is the AcceptButton.
			this.status = GpxFileInfo.FileStatus.Skip;
		}

		private void btnSkipAll_Click(object sender, System.EventArgs e)
		{
			this.status = GpxFileInfo.FileStatus.SkipAll;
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
			this.lblPoint = new System.Windows.Forms.Label();
			this.txtPoint = new System.Windows.Forms.TextBox();
			this.lblError = new System.Windows.Forms.Label();
			this.txtError = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnSkip = new System.Windows.Forms.Button();
			this.btnSkipAll = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblPoint
			// 
			this.lblPoint.Location = new System.Drawing.Point(12, 9);
			this.lblPoint.Name = "lblPoint";
			this.lblPoint.Size = new System.Drawing.Size(400, 18);
			this.lblPoint.TabIndex = 0;
			this.lblPoint.Text = "This track point could not be read:";
			// 
			// txtPoint
			// 
			this.txtPoint.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.txtPoint.Location = new System.Drawing.Point(12, 30);
			this.txtPoint.Multiline = true;
			this.txtPoint.Name = "txtPoint";
			this.txtPoint.ReadOnly = true;
			this.txtPoint.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtPoint.Size = new System.Drawing.Size(400, 100);
			this.txtPoint.TabIndex = 1;
			// 
			// lblError
			// 
			this.lblError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblError.Location = new System.Drawing.Point(12, 138);
			this.lblError.Name = "lblError";
			this.lblError.Size = new System.Drawing.Size(400, 18);
			this.lblError.TabIndex = 2;
			this.lblError.Text = "Error:";
			// 
			// txtError
			// 
			this.txtError.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.txtError.Location = new System.Drawing.Point(12, 159);
			this.txtError.Multiline = true;
			this.txtError.Name = "txtError";
			this.txtError.ReadOnly = true;
			this.txtError.Size = new System.Drawing.Size(400, 40);
			this.txtError.TabIndex = 3;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(175, 209);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnSkip
			// 
			this.btnSkip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSkip.DialogResult = System.Windows.Forms.DialogResult.Ignore;
			this.btnSkip.Location = new System.Drawing.Point(256, 209);
			this.btnSkip.Name = "btnSkip";
			this.btnSkip.Size = new System.Drawing.Size(75, 23);
			this.btnSkip.TabIndex = 5;
			this.btnSkip.Text = "Skip";
			this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
			// 
			// btnSkipAll
			// 
			this.btnSkipAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSkipAll.DialogResult = System.Windows.Forms.DialogResult.Ignore;
			this.btnSkipAll.Location = new System.Drawing.Point(337, 209);
			this.btnSkipAll.Name = "btnSkipAll";
			this.btnSkipAll.Size = new System.Drawing.Size(75, 23);
			this.btnSkipAll.TabIndex = 6;
			this.btnSkipAll.Text = "Skip all";
			this.btnSkipAll.Click += new System.EventHandler(this.btnSkipAll_Click);
			// 
			// FrmMsgCancelSkipAll
			// 
			this.AcceptButton = this.btnSkip;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(424, 244);
			this.Controls.Add(this.btnSkipAll);
			this.Controls.Add(this.btnSkip);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.txtError);
			this.Controls.Add(this.lblError);
			this.Controls.Add(this.txtPoint);
			this.Controls.Add(this.lblPoint);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmMsgCancelSkipAll";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Track point error";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
