/*
 * Shows the picture from a chosen folder whose file write time is the earliest at or after a given
 * track time, scaled to fit the box and turned by its EXIF orientation or by the user. Setting
 * ImageDir lists the folder's .jpg and .gif files once into fia. ShowImage searches that list and
 * sets ImagePath, whose setter updates the time label, the file button text and the displayed
 * bitmap. dtTrack holds the last searched time, with DateTime.MinValue meaning none, and is
 * carried across folder and subfolder changes so the search runs again. The rotate field is shared
 * by the EXIF reading, the rotate buttons and every redraw.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Shared.Tools.Exif;

namespace Jasta
{
	/// <summary>
	/// Zusammenfassung für FrmPicture.
	/// </summary>
	public class FrmPicture : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// File write time of the current picture, DateTime.MinValue when none is shown.
		/// </summary>
		private DateTime	dtFile = DateTime.MinValue;
		/// <summary>
		/// Track time last searched for; DateTime.MinValue means none, and the folder and subfolder
		/// handlers search again only when it is later than that.
		/// </summary>
		private DateTime	dtTrack = DateTime.MinValue;
		private string		imageDir = string.Empty;
		/// <summary>
		/// Full path of the shown picture; the ImagePath setter keeps it empty when the file does
		/// not exist.
		/// </summary>
		private string		imagePath = string.Empty;
		private DirectoryInfo di;
		/// <summary>
		/// FileInfo list of the .jpg and .gif files under di, taken once by UpdateDirectoryInfo;
		/// files added later are not seen until the folder or the subfolder box changes.
		/// </summary>
		private ArrayList	fia;
	
		// MS-Gui
		private System.Windows.Forms.TextBox	edtImgDir;
		private System.Windows.Forms.Label	lblImgDir;
		private System.Windows.Forms.Label	lblImgTime;
		private System.Windows.Forms.Label	lblTrackTime;
		private System.Windows.Forms.Button btnImageFile;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnImageDir;
		private System.Windows.Forms.CheckBox chkSubdir;
		private System.Windows.Forms.Button btnRotateLeft;
		private System.Windows.Forms.Button btnRotateRight;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Panel panelImage;
		private System.Windows.Forms.PropertyGrid propertyGridDetails;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.PictureBox pictureBox;

		/// <summary>
		/// Turn applied to the loaded picture on each redraw: reset for a new path, set from EXIF,
		/// then stepped by the rotate buttons.
		/// </summary>
		private RotateFlipType rotate;


		public FrmPicture()
		{
			InitializeComponent();
		}

		public string ImageDir
		{
			get
			{
				return imageDir;
			}

			// ClearImage runs before the new folder is listed, so dtTrack is reset; a caller that
			// wants to search again must save the time first, as btnImageDir_Click does.
			set
			{
				if (value != imageDir)
				{
					ClearImage();
					this.edtImgDir.Text = this.imageDir = value;
					UpdateDirectoryInfo();
				}
			}
		}

		private void UpdateBtnImageFileText()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(GetType().Namespace + ".strings", System.Reflection.Assembly.GetExecutingAssembly());
			// A picture in the folder or below shows its name relative to the folder; one chosen
			// from elsewhere shows its whole path.
			string text = imagePath.Length > 0 ? (imagePath.StartsWith(ImageDir + Path.DirectorySeparatorChar) ? imagePath.Remove(0, ImageDir.Length) : imagePath) : resources.GetString("LBL_NOFILE");

			// The text is measured in the button font against the client width less 12 pixels;
			// when too wide, "..." is appended and the character just before it is removed until
			// it fits or 4 characters remain, e.g. "abcdefg" becomes "abcdefg..." and then
			// "abcdef...".
			Graphics gr = Graphics.FromHwnd(Handle);
			Size si = gr.MeasureString(text, btnImageFile.Font).ToSize();
			if (si.Width > btnImageFile.ClientSize.Width - 12)
				text += "...";
			while (si.Width > btnImageFile.ClientSize.Width - 12 && text.Length > 4)
			{
				text = text.Remove(text.Length - 4, 1);
				si = gr.MeasureString(text, btnImageFile.Font).ToSize();
			}
			gr.Dispose();
			btnImageFile.Text = text;
		}

protected string ImagePath
		{
			get
			{
				return imagePath;
			}

			set
			{
				// A new path clears the grid and resets rotate, so the picture starts unturned
				// until EXIF is read.
				if (value != imagePath)
				{
					propertyGridDetails.SelectedObject = null;
					imagePath = value;
					rotate = RotateFlipType.RotateNoneFlipNone;
					if (File.Exists(imagePath))
					{
						FileInfo fi = new FileInfo(imagePath);
						dtFile = fi.LastWriteTime;
						lblImgTime.Text = fi.LastWriteTime.ToString();
					}
					else
					{        
						dtFile = DateTime.MinValue;
						lblImgTime.Text = "";
						// A path to a missing file is stored as empty, so the rest of the form
						// treats it as no picture.
						imagePath = "";
					}
					// Anzeige Dateiname aktualisieren
					UpdateBtnImageFileText();

					// Bild aktualisieren
					UpdateImage(true);
				}
			}
		}

		/// <summary>
		/// Rebuilds the shown bitmap from the file on each call; updateExif true also puts the EXIF
		/// data into the grid and sets rotate from its orientation, while false keeps the current
		/// rotate so manual turns survive resizing.
		/// </summary>
		private void UpdateImage(bool updateExif)
		{
			// The previous bitmap is disposed before a new one is built.
			if (pictureBox.Image != null)
			{
				pictureBox.Image.Dispose();
				pictureBox.Image = null;
			}

			// Nothing is loaded while minimized; the rotate buttons are then disabled below.
			if (imagePath.Length > 0 && File.Exists(imagePath) && WindowState != FormWindowState.Minimized)
			{
				Cursor cr = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				Image img = null;
				try
				{
					img = Image.FromFile(imagePath);
				}
				catch (OutOfMemoryException)
				{
					// GDI+ answers so for a file that holds no picture; none is shown.
				}
				if (img!=null)
				{
					if (updateExif)
					{
						ExifInfo info = new ExifInfo(img);
						propertyGridDetails.SelectedObject = info;
						 
						// Each orientation pair shares one rotation and no flip is applied; any
						// other value keeps the current rotate.
						switch(info.Orientation)
						{
							case ImgOrientation.Top_left :
							case ImgOrientation.Top_right :
								rotate = RotateFlipType.RotateNoneFlipNone;
								break;
							case ImgOrientation.Left_top :
							case ImgOrientation.Left_bottom :
								rotate = RotateFlipType.Rotate270FlipNone;
								break;
							case ImgOrientation.Bottom_right :
							case ImgOrientation.Bottom_left :
								rotate = RotateFlipType.Rotate180FlipNone;
								break;
							case ImgOrientation.Right_top :
							case ImgOrientation.Right_bottom :
								rotate = RotateFlipType.Rotate90FlipNone;
								break;
							default :
								break;
						}
					}

					// Turning before scaling makes the fit use the turned width and height.
					img.RotateFlip(rotate);
					int w = pictureBox.Width;
					int h = pictureBox.Height;

					// The smaller of the width and height ratios wins, so the whole picture fits
					// with its aspect kept; e.g. a 400x300 box and an 800x1000 picture give 0.5
					// and 0.3, so h=300 and w=800*0.3=240.
					if (Convert.ToDouble(pictureBox.Width) / Convert.ToDouble(img.Size.Width) <
						Convert.ToDouble(pictureBox.Height) / Convert.ToDouble(img.Size.Height))
					{
						w = pictureBox.Width;
						h = Convert.ToInt32(Convert.ToDouble(img.Size.Height) *
												(Convert.ToDouble(pictureBox.Width) / Convert.ToDouble(img.Size.Width)));
					}
					else
					{
						h = pictureBox.Height;
						w = Convert.ToInt32(Convert.ToDouble(img.Size.Width) *
												(Convert.ToDouble(pictureBox.Height) / Convert.ToDouble(img.Size.Height)));
					}
					// A Bitmap needs positive sizes, so a tiny box or extreme aspect still gives
					// at least 1 pixel.
					if (h == 0)
						h = 1;
					if (w == 0)
						w = 1;

					// Drawing into a new bitmap lets the loaded image be disposed, so the display
					// does not keep the file open.
					Bitmap bmp = new Bitmap(w, h);
					Graphics gBmp = Graphics.FromImage(bmp);
					gBmp.DrawImage(img, 0, 0, bmp.Width, bmp.Height);
					gBmp.Dispose();
					pictureBox.Image = bmp;
					img.Dispose();
				}
				Cursor.Current = cr;
			}
			// The rotate buttons are enabled only while a picture is shown.
			btnRotateLeft.Enabled = btnRotateRight.Enabled = pictureBox.Image != null;
		}

		/// <summary>
		/// Drops the old listing, then lists ImageDir again, including subfolders when chkSubdir is
		/// checked; an empty ImageDir leaves di and fia null.
		/// </summary>
		private void UpdateDirectoryInfo() 
		{
			if (this.di != null) 
			{
				di = null;
				fia = null;
			}

			if (ImageDir != string.Empty) 
			{
				di = new DirectoryInfo(ImageDir);
			}
			if (di != null)
				fia = GetAllFiles(di, this.chkSubdir.Checked);
		}

		/// <summary>
		/// Extensions are compared in lower case, so ".JPG" counts; files of the top folder come
		/// first, then each subfolder's, depth first.
		/// </summary>
		private ArrayList GetAllFiles(DirectoryInfo baseDir, bool includeSubDirs) 
		{
			ArrayList alist = new ArrayList();
			foreach (FileInfo fi in baseDir.GetFiles())
			{
				if ((fi.Extension.ToLower() == ".jpg") ||
					(fi.Extension.ToLower() == ".gif"))
					alist.Add(fi);
			}
			if (includeSubDirs) 
			{
				foreach (DirectoryInfo subDi in baseDir.GetDirectories()) 
				{
					alist.AddRange(GetAllFiles(subDi, includeSubDirs));
				}
			}
			return alist;
		}

		/// <summary>
		/// Findet nächstes Bild zur vorgegebenen Zeit.
		/// </summary>
		public void ShowImage(DateTime dt)
		{
			dtTrack = dt;
			lblTrackTime.Text = dtTrack.ToString();

			string newImg = string.Empty;
			DateTime newTime = DateTime.MinValue;
			// Keeps the file with the smallest write time at or after dt, the first in list order
			// winning ties; newTime starts at MinValue, so the first match always replaces it.
			// E.g. dt 10:00 with files at 09:58, 10:03 and 10:07 picks 10:03; with no match newImg
			// stays empty and the picture is cleared.
			if (di != null) 
			{
				foreach (FileInfo fi in fia)
				{
					if (fi.LastWriteTime >= dt)
					{
						TimeSpan tt = fi.LastWriteTime - dt;
						TimeSpan old = newTime - dt;
					
						if (Math.Abs(tt.Ticks) < Math.Abs(old.Ticks))
						{
							newImg = fi.FullName;
							newTime = fi.LastWriteTime;
						}
					}
				}
			}
			ImagePath = newImg;
		}


		public void ClearImage()
		{
			// The track time is reset too, so later folder or subfolder changes do not search.
			dtTrack = DateTime.MinValue;
			lblTrackTime.Text = "";
			ImagePath = string.Empty;
		}

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPicture));
			this.edtImgDir = new System.Windows.Forms.TextBox();
			this.lblImgDir = new System.Windows.Forms.Label();
			this.btnImageDir = new System.Windows.Forms.Button();
			this.lblImgTime = new System.Windows.Forms.Label();
			this.lblTrackTime = new System.Windows.Forms.Label();
			this.btnImageFile = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.chkSubdir = new System.Windows.Forms.CheckBox();
			this.btnRotateLeft = new System.Windows.Forms.Button();
			this.btnRotateRight = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.panelImage = new System.Windows.Forms.Panel();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.propertyGridDetails = new System.Windows.Forms.PropertyGrid();
			this.panelImage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// edtImgDir
			// 
			resources.ApplyResources(this.edtImgDir, "edtImgDir");
			this.edtImgDir.Name = "edtImgDir";
			this.edtImgDir.ReadOnly = true;
			// 
			// lblImgDir
			// 
			resources.ApplyResources(this.lblImgDir, "lblImgDir");
			this.lblImgDir.Name = "lblImgDir";
			// 
			// btnImageDir
			// 
			resources.ApplyResources(this.btnImageDir, "btnImageDir");
			this.btnImageDir.Name = "btnImageDir";
			this.toolTip.SetToolTip(this.btnImageDir, resources.GetString("btnImageDir.ToolTip"));
			this.btnImageDir.Click += new System.EventHandler(this.btnImageDir_Click);
			// 
			// lblImgTime
			// 
			resources.ApplyResources(this.lblImgTime, "lblImgTime");
			this.lblImgTime.Name = "lblImgTime";
			// 
			// lblTrackTime
			// 
			resources.ApplyResources(this.lblTrackTime, "lblTrackTime");
			this.lblTrackTime.Name = "lblTrackTime";
			// 
			// btnImageFile
			// 
			resources.ApplyResources(this.btnImageFile, "btnImageFile");
			this.btnImageFile.Name = "btnImageFile";
			this.toolTip.SetToolTip(this.btnImageFile, resources.GetString("btnImageFile.ToolTip"));
			this.btnImageFile.Click += new System.EventHandler(this.btnImageFile_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// chkSubdir
			// 
			resources.ApplyResources(this.chkSubdir, "chkSubdir");
			this.chkSubdir.Name = "chkSubdir";
			this.chkSubdir.CheckedChanged += new System.EventHandler(this.chkSubdir_CheckedChanged);
			// 
			// btnRotateLeft
			// 
			resources.ApplyResources(this.btnRotateLeft, "btnRotateLeft");
			this.btnRotateLeft.Name = "btnRotateLeft";
			this.toolTip.SetToolTip(this.btnRotateLeft, resources.GetString("btnRotateLeft.ToolTip"));
			this.btnRotateLeft.Click += new System.EventHandler(this.btnRotateLeft_Click);
			// 
			// btnRotateRight
			// 
			resources.ApplyResources(this.btnRotateRight, "btnRotateRight");
			this.btnRotateRight.Name = "btnRotateRight";
			this.toolTip.SetToolTip(this.btnRotateRight, resources.GetString("btnRotateRight.ToolTip"));
			this.btnRotateRight.Click += new System.EventHandler(this.btnRotateRight_Click);
			// 
			// panelImage
			// 
			resources.ApplyResources(this.panelImage, "panelImage");
			this.panelImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelImage.Controls.Add(this.pictureBox);
			this.panelImage.Controls.Add(this.splitter1);
			this.panelImage.Controls.Add(this.propertyGridDetails);
			this.panelImage.Name = "panelImage";
			// 
			// pictureBox
			// 
			resources.ApplyResources(this.pictureBox, "pictureBox");
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.TabStop = false;
			// 
			// splitter1
			// 
			resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.splitter1.TabStop = false;
			// 
			// propertyGridDetails
			// 
			resources.ApplyResources(this.propertyGridDetails, "propertyGridDetails");
			this.propertyGridDetails.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGridDetails.Name = "propertyGridDetails";
			// 
			// FrmPicture
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panelImage);
			this.Controls.Add(this.btnRotateRight);
			this.Controls.Add(this.btnRotateLeft);
			this.Controls.Add(this.chkSubdir);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnImageFile);
			this.Controls.Add(this.lblTrackTime);
			this.Controls.Add(this.lblImgTime);
			this.Controls.Add(this.btnImageDir);
			this.Controls.Add(this.lblImgDir);
			this.Controls.Add(this.edtImgDir);
			this.Name = "FrmPicture";
			this.SizeChanged += new System.EventHandler(this.FrmPicture_SizeChanged);
			this.panelImage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void btnImageFile_Click(object sender, System.EventArgs e)
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(GetType().Namespace + ".strings", System.Reflection.Assembly.GetExecutingAssembly());

			OpenFileDialog ofd = new OpenFileDialog();
			ofd.InitialDirectory = ImageDir;
			ofd.RestoreDirectory = false;
			ofd.Filter = "JPG files (*.jpg)|*.jpg|GIF files (*.gif)|*.gif|All files (*.*)|*.*";
			ofd.FilterIndex = 1;
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				if (!File.Exists(ofd.FileName))
					MessageBox.Show(this, resources.GetString("ERR_FILENOTEXIST"));
				else
				{
					FileInfo fi = new FileInfo(ofd.FileName);
					// Only when a track time is known may the user stamp the chosen file's write
					// time on disk with it.
					if (dtTrack != DateTime.MinValue)
						if (MessageBox.Show(this, resources.GetString("ASK_SETFILETIME"), "Jasta", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							fi.LastWriteTime = dtTrack;
							// The label is set here because the ImagePath setter does nothing when
							// the same file is chosen again.
							lblImgTime.Text = fi.LastWriteTime.ToString();
						}
					ImagePath = ofd.FileName;
				}
			}
			ofd.Dispose();
		}

		private void btnImageDir_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			// The dialog is given the folder with a trailing backslash.
			fbd.SelectedPath = ImageDir.EndsWith("\\") ? ImageDir : ImageDir + "\\";
			if (fbd.ShowDialog() == DialogResult.OK)
			{
				// Saved first because setting ImageDir calls ClearImage, which resets dtTrack.
				DateTime dt = this.dtTrack;
				ImageDir = fbd.SelectedPath;

				// Wenn Trackzeitpunkt bekannt, dann neues Bild suchen
				if (dt > DateTime.MinValue) 
				{
					ShowImage(dt);
				}				
			}
		}

		private void chkSubdir_CheckedChanged(object sender, System.EventArgs e)
		{
			DateTime dt = this.dtTrack;
			// The list is rebuilt with or without subfolders, and the last track time is searched
			// again.
			UpdateDirectoryInfo();

			// Wenn Trackzeitpunkt bekannt, dann neues Bild suchen
			if (dt > DateTime.MinValue) 
			{
				ShowImage(dt);
			}				
		}

		private void FrmPicture_SizeChanged(object sender, System.EventArgs e)
		{
			// The button text is measured again, and the picture is refitted without rereading
			// EXIF, so a manual rotation is kept.
			UpdateBtnImageFileText();
			UpdateImage(false);
		}

		private void pictureBox_SizeChanged(object sender, System.EventArgs e)
		{
		}

		private void btnRotateLeft_Click(object sender, System.EventArgs e)
		{
			// Steps a quarter turn counterclockwise: none, 270, 180, 90, none; rotate only ever
			// holds these four values here.
			switch (rotate)
			{
				case RotateFlipType.RotateNoneFlipNone:
					rotate = RotateFlipType.Rotate270FlipNone;
					break;
				case RotateFlipType.Rotate90FlipNone:
					rotate = RotateFlipType.RotateNoneFlipNone;
					break;
				case RotateFlipType.Rotate180FlipNone:
					rotate = RotateFlipType.Rotate90FlipNone;
					break;
				case RotateFlipType.Rotate270FlipNone:
					rotate = RotateFlipType.Rotate180FlipNone;
					break;
			}
			
			UpdateImage(false);
		}

		private void btnRotateRight_Click(object sender, System.EventArgs e)
		{
			// Steps a quarter turn clockwise: none, 90, 180, 270, none.
			switch (rotate)
			{
				case RotateFlipType.RotateNoneFlipNone:
					rotate = RotateFlipType.Rotate90FlipNone;
					break;
				case RotateFlipType.Rotate90FlipNone:
					rotate = RotateFlipType.Rotate180FlipNone;
					break;
				case RotateFlipType.Rotate180FlipNone:
					rotate = RotateFlipType.Rotate270FlipNone;
					break;
				case RotateFlipType.Rotate270FlipNone:
					rotate = RotateFlipType.RotateNoneFlipNone;
					break;
			}
			
			UpdateImage(false);
		}
	}
}
