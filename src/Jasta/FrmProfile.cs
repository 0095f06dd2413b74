/*
 * Shows a track's altitude profile in a scrollable panel, with a status bar for the marked point,
 * and lets the drawn profile be copied to the clipboard or saved as an image file. The constructor
 * turns the texts the designer loads into the status bar panels into format strings. LoadTrack
 * hands the track to the ProfileImage and fills in the climb and descent totals. The Mark property
 * moves the highlight, scrolls the panel when the point is off screen and refreshes the status
 * bar. Copy and save both paint the profile onto a bitmap copy, because the picture's own image is
 * only a white background.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jasta
{
    public class FrmProfile : System.Windows.Forms.Form
    {
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.StatusBarPanel statusBarPanelHeight;

        /// <summary>
        /// These hold the panel texts as the designer loads them. Each is later passed to
        /// string.Format with one value, so the template survives while the visible panel text
        /// changes.
        /// </summary>
        private string fmtStatusbarHeight="";
        private string fmtStatusbarGrad="";
        private string fmtStatusbarUpDistance="";
        private string fmtStatusbarDownDistance="";
        private ProfilePanel panel;
        private ProfileImage pic;
        private System.Windows.Forms.StatusBarPanel statusBarPanelUpDistance;
        private System.Windows.Forms.StatusBarPanel statusBarPanelDownDistance;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.StatusBarPanel statusBarPanelGrad;
        private System.ComponentModel.IContainer components;

        public FrmProfile()
        {
            InitializeComponent();
            // The height template gets its unit name once, here, so the "<ul>" marker must be
            // replaced before the template is saved below. The distance panels instead get their
            // unit appended each time they are written.
            statusBarPanelHeight.Text = statusBarPanelHeight.Text.Replace("<ul>", JastaSettings.ToString(FrmMain.Settings.UnitHeight));
            fmtStatusbarHeight = statusBarPanelHeight.Text;
            fmtStatusbarGrad = statusBarPanelGrad.Text;
            fmtStatusbarUpDistance = statusBarPanelUpDistance.Text;
            fmtStatusbarDownDistance = statusBarPanelDownDistance.Text;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region Vom Windows Form-Designer generierter Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmProfile));
			GpsPoint gpsPoint5 = new GpsPoint();
			this.panel = new Jasta.ProfilePanel();
			this.pic = new Jasta.ProfileImage();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanelHeight = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelGrad = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelUpDistance = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelDownDistance = new System.Windows.Forms.StatusBarPanel();
			this.btnCopy = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.panel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelHeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelGrad)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelUpDistance)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelDownDistance)).BeginInit();
			this.SuspendLayout();
			// 
			// panel
			// 
			resources.ApplyResources(this.panel, "panel");
			this.panel.Controls.Add(this.pic);
			this.panel.Name = "panel";
			// 
			// pic
			// 
			resources.ApplyResources(this.pic, "pic");
			this.pic.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pic.Mark = gpsPoint5;
			this.pic.Name = "pic";
			this.pic.TabStop = false;
			// 
			// statusBar1
			// 
			resources.ApplyResources(this.statusBar1, "statusBar1");
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
			this.statusBarPanelHeight,
			this.statusBarPanelGrad,
			this.statusBarPanelUpDistance,
			this.statusBarPanelDownDistance});
			this.statusBar1.ShowPanels = true;
			// 
			// statusBarPanelHeight
			// 
			this.statusBarPanelHeight.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			resources.ApplyResources(this.statusBarPanelHeight, "statusBarPanelHeight");
			// 
			// statusBarPanelGrad
			// 
			resources.ApplyResources(this.statusBarPanelGrad, "statusBarPanelGrad");
			// 
			// statusBarPanelUpDistance
			// 
			this.statusBarPanelUpDistance.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			resources.ApplyResources(this.statusBarPanelUpDistance, "statusBarPanelUpDistance");
			// 
			// statusBarPanelDownDistance
			// 
			this.statusBarPanelDownDistance.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			resources.ApplyResources(this.statusBarPanelDownDistance, "statusBarPanelDownDistance");
			// 
			// btnCopy
			// 
			resources.ApplyResources(this.btnCopy, "btnCopy");
			this.btnCopy.Name = "btnCopy";
			this.toolTip.SetToolTip(this.btnCopy, resources.GetString("btnCopy.ToolTip"));
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// btnSave
			// 
			resources.ApplyResources(this.btnSave, "btnSave");
			this.btnSave.Name = "btnSave";
			this.toolTip.SetToolTip(this.btnSave, resources.GetString("btnSave.ToolTip"));
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// FrmProfile
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnCopy);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.panel);
			this.Name = "FrmProfile";
			this.panel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelHeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelGrad)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelUpDistance)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelDownDistance)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		public void LoadTrack(ArrayList arTrack)
        {
            // Clearing the mark first resets the highlight and writes zeros to all four panels.
            // The distance panels are then overwritten with the totals for the new track, so this
            // order matters.
            Mark = null;
            pic.LoadTrack(arTrack);
            statusBarPanelUpDistance.Text = string.Format(fmtStatusbarUpDistance, pic.UpwardDistance.ToString("0.000"));
            statusBarPanelUpDistance.Text += " [" + JastaSettings.ToString(FrmMain.Settings.UnitLength) + "]";
            statusBarPanelDownDistance.Text = string.Format(fmtStatusbarDownDistance, pic.DownwardDistance.ToString("0.000"));
            statusBarPanelDownDistance.Text += " [" + JastaSettings.ToString(FrmMain.Settings.UnitLength) + "]";
        }

        /// <summary>
        /// The getter returns whatever ProfileImage holds, which is never null because its setter
        /// replaces null with a zeroed point.
        /// </summary>
        public GpsPoint Mark
        {
            get
            {
                return pic.Mark;
            }
            set
            {
                pic.Mark = value;
                // A null mark shows zeros in every panel. Otherwise the altitude, stored in
                // meters, is converted to the chosen height unit, and the point's up and down
                // distances are shown with the length unit appended.
                if(value != null)
                {
                    if(!IsPointVisible(value))
                    {
                        ScrollTo(value);
                    }
                    statusBarPanelHeight.Text = string.Format(fmtStatusbarHeight, FrmCalc.ConvDistance(value.Altitude, UnitsLength.Meter, FrmMain.Settings.UnitHeight).ToString("0.000"));
                    statusBarPanelGrad.Text = string.Format(fmtStatusbarGrad, value.Gradient.ToString("0.00"));
                    statusBarPanelUpDistance.Text = string.Format(fmtStatusbarUpDistance, value.DistanceTrackUp.ToString("0.000"));
                    statusBarPanelUpDistance.Text += " [" + JastaSettings.ToString(FrmMain.Settings.UnitLength) + "]";
                    statusBarPanelDownDistance.Text = string.Format(fmtStatusbarDownDistance, value.DistanceTrackDown.ToString("0.000"));
                    statusBarPanelDownDistance.Text += " [" + JastaSettings.ToString(FrmMain.Settings.UnitLength) + "]";
                }
                else
                {
                    statusBarPanelHeight.Text = string.Format(fmtStatusbarHeight, 0.ToString("0.000"));
                    statusBarPanelGrad.Text = string.Format(fmtStatusbarGrad, 0.ToString("0.00"));
                    statusBarPanelUpDistance.Text = string.Format(fmtStatusbarUpDistance, 0.ToString("0.000"));
                    statusBarPanelUpDistance.Text += " [" + JastaSettings.ToString(FrmMain.Settings.UnitLength) + "]";
                    statusBarPanelDownDistance.Text = string.Format(fmtStatusbarDownDistance, 0.ToString("0.000"));
                    statusBarPanelDownDistance.Text += " [" + JastaSettings.ToString(FrmMain.Settings.UnitLength) + "]";
                }
            }
        }

        /// <summary>
        /// Only the horizontal position follows the point. DistanceToPoint always yields Y = 0, so
        /// the panel centres on X and its vertical offset clamps to the top.
        /// </summary>
        public void ScrollTo(GpsPoint gpsPoint)
        {
            Point pt = pic.DistanceToPoint(gpsPoint.HDistanceTrack);

            panel.ScrollToPoint(pt);
        }

        /// <summary>
        /// Visibility is judged by the point's X pixel only, compared against the panel's scroll
        /// offset.
        /// </summary>
        public bool IsPointVisible(GpsPoint gpsPoint)
        {
            Point pt = pic.DistanceToPoint(gpsPoint.HDistanceTrack);

            return panel.IsPointVisible(pt);
        }

        private void btnCopy_Click(object sender, System.EventArgs e)
        {
            // The bitmap is copied at the image's own size and the profile is painted into it. The
            // Graphics is released before the bitmap goes to the clipboard.
            Bitmap bitmap = new Bitmap(pic.Image, pic.Image.Width, pic.Image.Height);
            Graphics gm = Graphics.FromImage(bitmap);
            pic.PaintProfile(gm);
            gm.Dispose();

            DataObject data = new DataObject();
            data.SetData(DataFormats.Bitmap, false, bitmap);

            // Passing true asks the clipboard to keep the bitmap after this application exits.
            Clipboard.SetDataObject(data, true);
        }

        private void btnSave_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.InitialDirectory = Environment.CurrentDirectory;
            dlgSave.RestoreDirectory = true;
            dlgSave.Filter = "JPG files (*.jpg)|*.jpg|GIF files (*.gif)|*.gif|PNG files (*.png)|*.png|BMP files (*.bmp)|*.bmp|TIFF files (*.tiff)|*.tiff|WMF files (*.wmf)|*.wmf";
            dlgSave.FilterIndex = 1;
            dlgSave.AddExtension = true;
            dlgSave.RestoreDirectory = true;
            if(dlgSave.ShowDialog() == DialogResult.OK)
            {
                // FilterIndex is one-based and follows the order of the Filter entries. JPEG is
                // kept if no case matches.
                System.Drawing.Imaging.ImageFormat imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                switch(dlgSave.FilterIndex)
                {
                    case 1:
                        imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;
                    case 2:
                        imageFormat = System.Drawing.Imaging.ImageFormat.Gif;
                        break;
                    case 3:
                        imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                        break;
                    case 4:
                        imageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                        break;
                    case 5:
                        imageFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                        break;
                    case 6:
                        imageFormat = System.Drawing.Imaging.ImageFormat.Wmf;
                        break;
                }

                Bitmap bitmap = new Bitmap(pic.Image, pic.Image.Width, pic.Image.Height);
                Graphics gm = Graphics.FromImage(bitmap);
                pic.PaintProfile(gm);

                // The bitmap and its Graphics are disposed only after FrmMain.SaveImage returns.
                FrmMain.SaveImage(bitmap, dlgSave.FileName, imageFormat);
                gm.Dispose();
                bitmap.Dispose();
            }
        }

    }
}
