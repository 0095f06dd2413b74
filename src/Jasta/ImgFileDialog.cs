using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Shared.Forms
{
	/// <summary>
	/// FileDialog for image files of one extension, with a preview of the selected image. A name
	/// relative to the program folder is looked up there; OK with an empty name gives FileName "".
	/// </summary>
	public class ImgFileDialog : FileDialog
	{
		private System.Windows.Forms.PictureBox pictureBoxPreview;

		public ImgFileDialog(Form owner, bool save, string ext, string fileName)
			: base(owner, save, null, ext, fileName == "" ? "" : Path.Combine(Application.StartupPath, fileName.Replace('\\', Path.DirectorySeparatorChar)),
				ext.ToUpper() + " (*." + ext + ")|*." + ext, 1)
		{
			InitializeComponent();
			this.AddExtra(this.pictureBoxPreview);
			this.allowEmptyName = true;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.pictureBoxPreview = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBoxPreview
			// 
			this.pictureBoxPreview.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBoxPreview.Name = "pictureBoxPreview";
			this.pictureBoxPreview.Size = new System.Drawing.Size(200, 220);
			this.pictureBoxPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBoxPreview.TabStop = false;
			// 
			// ImgFileDialog
			// 
			this.Name = "ImgFileDialog";
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>Shows the selected image; nothing for a folder or an unreadable file.</summary>
		protected override void OnFileSelected(string path)
		{
			Image old = this.pictureBoxPreview.Image;
			this.pictureBoxPreview.Image = null;
			if (old != null)
			{
				old.Dispose();
			}
			try
			{
				// Read from memory so that the file stays free.
				this.pictureBoxPreview.Image = path == null ? null : Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
			}
			catch (Exception)
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.pictureBoxPreview.Image != null)
			{
				this.pictureBoxPreview.Image.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
