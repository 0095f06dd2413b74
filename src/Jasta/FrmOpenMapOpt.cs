/*
 * Three-way choice shown when the track lies outside the configured map. The caller reads the two
 * properties after OK; when both are false, the configured-map option was chosen. Cancel closes
 * through the button's DialogResult without changing the choice.
 */
using System;
using System.Windows.Forms;

namespace Jasta
{
	/// <summary>
	/// Asked when the track lies outside the configured map: open the empty map, the online map
	/// or the configured map anyway.
	/// </summary>
	public class FrmOpenMapOpt : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblAsk;
		private System.Windows.Forms.RadioButton rbEmptyMap;
		private System.Windows.Forms.RadioButton rbGoogleMaps;
		private System.Windows.Forms.RadioButton rbMap;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmOpenMapOpt()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The question text comes from the strings resource; the designer leaves this label
			// without text.
			this.lblAsk.Text = strings.ASK_USEEMPTYMAP;
		}

		/// <summary>
		/// Checked by default, so pressing Enter at once chooses the empty map.
		/// </summary>
		public bool OptionEmptyMapSelected
		{
			get { return this.rbEmptyMap.Checked; }
		}

		/// <summary>
		/// Selects the online-map option; this and OptionEmptyMapSelected are never true together,
		/// since the radio buttons share one container.
		/// </summary>
		public bool OptionGoogleMapsSelected
		{
			get { return this.rbGoogleMaps.Checked; }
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
			this.lblAsk = new System.Windows.Forms.Label();
			this.rbEmptyMap = new System.Windows.Forms.RadioButton();
			this.rbGoogleMaps = new System.Windows.Forms.RadioButton();
			this.rbMap = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAsk
			// 
			this.lblAsk.Location = new System.Drawing.Point(12, 9);
			this.lblAsk.Name = "lblAsk";
			this.lblAsk.Size = new System.Drawing.Size(360, 48);
			this.lblAsk.TabIndex = 0;
			// 
			// rbEmptyMap
			// 
			this.rbEmptyMap.Checked = true;
			this.rbEmptyMap.Location = new System.Drawing.Point(12, 62);
			this.rbEmptyMap.Name = "rbEmptyMap";
			this.rbEmptyMap.Size = new System.Drawing.Size(360, 20);
			this.rbEmptyMap.TabIndex = 1;
			this.rbEmptyMap.TabStop = true;
			this.rbEmptyMap.Text = "Use the empty map";
			// 
			// rbGoogleMaps
			// 
			this.rbGoogleMaps.Location = new System.Drawing.Point(12, 86);
			this.rbGoogleMaps.Name = "rbGoogleMaps";
			this.rbGoogleMaps.Size = new System.Drawing.Size(360, 20);
			this.rbGoogleMaps.TabIndex = 2;
			this.rbGoogleMaps.Text = "Show the area on the online map";
			// 
			// rbMap
			// 
			this.rbMap.Location = new System.Drawing.Point(12, 110);
			this.rbMap.Name = "rbMap";
			this.rbMap.Size = new System.Drawing.Size(360, 20);
			this.rbMap.TabIndex = 3;
			this.rbMap.Text = "Use the configured map anyway";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 142);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 142);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// FrmOpenMapOpt
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 177);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.rbMap);
			this.Controls.Add(this.rbGoogleMaps);
			this.Controls.Add(this.rbEmptyMap);
			this.Controls.Add(this.lblAsk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmOpenMapOpt";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Map";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
