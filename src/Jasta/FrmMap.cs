/*
 * Shows a loaded map picture inside a scrolling panel, with controls for zoom, overlays, mouse
 * mode, saving, copying, track color and opening a web map. Callers load the image with its corner
 * coordinates first, then tracks and waypoints. All map state (image, scale, mark, track) lives in
 * the MapImage; this form forwards to it and keeps the panel scrolled so the mark or the start of
 * the track is in view. Save and Copy render the same way: they crop the visible part of the
 * image, then draw the track, mark and waypoints over it using the panel's scroll offset.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Threading;


namespace Jasta
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing.Imaging;

	public class FrmMap : System.Windows.Forms.Form
	{
		/// <summary>
		/// Map picture holding the bitmap, its corner coordinates, scale, track, waypoints and
		/// mark; most methods here read it or forward to it.
		/// </summary>
		private MapImage pic;
		/// <summary>
		/// Scrolling container for pic; the offset of its DisplayRectangle is the scroll position
		/// that Save, Copy and the visibility test use.
		/// </summary>
		private MapPanel panelMap;
		private System.Windows.Forms.Button btnScaleM;
		private System.Windows.Forms.Button btnScaleP;
		private System.Windows.Forms.Button btnScaleOrg;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel sbPanelScale;
		private System.Windows.Forms.StatusBarPanel sbPanelCoord;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.CheckBox chkMark;
		private System.Windows.Forms.Button btnCopy;
		private System.Windows.Forms.CheckBox chkWaypoint;
		private System.Windows.Forms.CheckBox checkFindPos;
		private System.Windows.Forms.CheckBox checkMeassure;
		private System.Windows.Forms.Button btnColor;
		private System.Windows.Forms.Button btnGoogleMaps;


		public FrmMap()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The panel texts set in the designer act as format strings, so they are saved here
			// before the panels are cleared; UpdateScaleGui fills the scale one ({0} is the scale)
			// and pic_MouseMove fills the coordinate one.
			fmtStatusBarPanelScale = sbPanelScale.Text;
			sbPanelScale.Text = "";
			fmtStatusBarPanelCoord = sbPanelCoord.Text;
			sbPanelCoord.Text = "";
		}
		#region LoadMap -----------------------------------------------------------
		public void LoadMap(string path, PointF coordTopLeft, PointF coordBottomRight)
		{
			Cursor crs = Cursor.Current;
			// DoEvents lets the wait cursor and the loading message paint before the blocking load
			// starts.
			Cursor.Current = Cursors.WaitCursor;
			sbPanelCoord.Text = "Loading " + path + "...";
			Application.DoEvents();
			pic.LoadMap(path, coordTopLeft, coordBottomRight);
			sbPanelCoord.Text = "";
			// Which scale buttons are enabled depends on the new image's size, so they are
			// refreshed after the load.
			UpdateScaleGui();
			Cursor.Current = crs;
		}
		#endregion

		public string File
		{
			get { return pic.File; }
		}

		public PointF CoordTopLeft
		{
			get
			{
				return pic.CoordTopLeft;
			}
		}
		public PointF CoordBottomRight
		{
			get
			{
				return pic.CoordBottomRight;
			}
		}

		#region LoadTrack ---------------------------------------------------------
		public void LoadTrack(ArrayList arTrack)
		{
			// The mark and the marked range belong to the old track, so they are cleared before
			// the new track replaces it.
			Mark = null;
			MarkRange(null, null);
			pic.LoadTrack(arTrack);
			if ((arTrack != null) && (arTrack.Count > 0))
			{
				// The view moves to the first track point only when that point is off screen, so a
				// visible start keeps the user's scroll position.
				if (!IsPointVisible(arTrack[0] as GpsPoint))
				{
					ScrollTo(arTrack[0] as GpsPoint);
				}
			}
		}
		#endregion
		#region LoadWaypoints -----------------------------------------------------
		public void LoadWaypoints(ArrayList arPoint)
		{
			pic.LoadWaypoints(arPoint);
		}
		#endregion
		#region Mark --------------------------------------------------------------
		public GpsPoint Mark
		{
			get
			{
				return (pic.Mark);
			}
			// Setting null clears the mark without scrolling; a non-null mark outside the viewport
			// is scrolled toward the center of the panel.
			set
			{
				pic.Mark = value;
				if ((value != null) && (!IsPointVisible(value)))
				{
					ScrollTo(value);
				}
			}
		}
		public void MarkRange(GpsPoint pt1, GpsPoint pt2)
		{
			pic.MarkRange(pt1, pt2);
		}
		#endregion

		#region MarkTrackPosition -------------------------------------------------
		public void MarkTrackPosition(int idx)
		{
			// A null result from pic leaves the current mark unchanged.
			GpsPoint pt = pic.GetTrackPointAt(idx);
			if (pt != null)
			{
				Mark = pt;
			}
		}
		#endregion

		#region ScrollTo ----------------------------------------------------------
		public void ScrollTo(GpsPoint gpsPoint)
		{
			// Points outside the map's coordinate box are ignored; otherwise the point is
			// converted to pixels and centered, within the scroll limits.
			if (IsPointOnMap(gpsPoint))
			{
				Point pt = pic.GpsToPoint(gpsPoint.Longitude, gpsPoint.Latitude);
				panelMap.ScrollToPoint(pt);
			}
		}
		#endregion
		#region IsPointVisible ----------------------------------------------------
		public bool IsPointVisible(GpsPoint gpsPoint)
		{
			return panelMap.IsPointVisible(pic.GpsToPoint(gpsPoint.Longitude, gpsPoint.Latitude));
		}
		#endregion
		#region IsPointOnMap ------------------------------------------------------
		public bool IsPointOnMap(GpsPoint gpsPoint)
		{
			// Longitude grows to the right and latitude grows upward, so the top-left corner holds
			// the smallest longitude and the largest latitude; all four bounds are inclusive.
			// Example: with corners (10, 50) and (11, 49), (10.5, 49.5) is on the map but latitude
			// 50.1 is not.
			return ((gpsPoint.Longitude >= pic.CoordTopLeft.X)
				&& (gpsPoint.Longitude <= pic.CoordBottomRight.X)
				&& (gpsPoint.Latitude <= pic.CoordTopLeft.Y)
				&& (gpsPoint.Latitude >= pic.CoordBottomRight.Y));
		}
		#endregion


		#region Dispose -----------------------------------------------------------
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Windows Form Designer generated code ------------------------------
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMap));
			GpsPoint gpsPointEmpty = new GpsPoint();
			this.pic = new Jasta.MapImage();
			this.panelMap = new Jasta.MapPanel();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.sbPanelScale = new System.Windows.Forms.StatusBarPanel();
			this.sbPanelCoord = new System.Windows.Forms.StatusBarPanel();
			this.btnScaleM = new System.Windows.Forms.Button();
			this.btnScaleP = new System.Windows.Forms.Button();
			this.btnScaleOrg = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btnSave = new System.Windows.Forms.Button();
			this.chkMark = new System.Windows.Forms.CheckBox();
			this.btnCopy = new System.Windows.Forms.Button();
			this.chkWaypoint = new System.Windows.Forms.CheckBox();
			this.checkFindPos = new System.Windows.Forms.CheckBox();
			this.checkMeassure = new System.Windows.Forms.CheckBox();
			this.btnColor = new System.Windows.Forms.Button();
			this.btnGoogleMaps = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
			this.panelMap.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sbPanelScale)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbPanelCoord)).BeginInit();
			this.SuspendLayout();
			// 
			// pic
			// 
			this.pic.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.pic, "pic");
			this.pic.MapScale = 100;
			this.pic.Mark = gpsPointEmpty;
			this.pic.Name = "pic";
			this.pic.PaintMarkCross = true;
			this.pic.PaintWaypointFlag = true;
			this.pic.TabStop = false;
			this.pic.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pic_MouseMove);
			// 
			// panelMap
			// 
			resources.ApplyResources(this.panelMap, "panelMap");
			this.panelMap.Controls.Add(this.pic);
			this.panelMap.Name = "panelMap";
			// 
			// statusBar
			// 
			resources.ApplyResources(this.statusBar, "statusBar");
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.sbPanelScale,
																						  this.sbPanelCoord});
			this.statusBar.ShowPanels = true;
			// 
			// sbPanelScale
			// 
			resources.ApplyResources(this.sbPanelScale, "sbPanelScale");
			// 
			// sbPanelCoord
			// 
			resources.ApplyResources(this.sbPanelCoord, "sbPanelCoord");
			// 
			// btnScaleM
			// 
			resources.ApplyResources(this.btnScaleM, "btnScaleM");
			this.btnScaleM.Name = "btnScaleM";
			this.toolTip.SetToolTip(this.btnScaleM, resources.GetString("btnScaleM.ToolTip"));
			this.btnScaleM.Click += new System.EventHandler(this.btnScaleM_Click);
			// 
			// btnScaleP
			// 
			resources.ApplyResources(this.btnScaleP, "btnScaleP");
			this.btnScaleP.Name = "btnScaleP";
			this.toolTip.SetToolTip(this.btnScaleP, resources.GetString("btnScaleP.ToolTip"));
			this.btnScaleP.Click += new System.EventHandler(this.btnScaleP_Click);
			// 
			// btnScaleOrg
			// 
			resources.ApplyResources(this.btnScaleOrg, "btnScaleOrg");
			this.btnScaleOrg.Name = "btnScaleOrg";
			this.toolTip.SetToolTip(this.btnScaleOrg, resources.GetString("btnScaleOrg.ToolTip"));
			this.btnScaleOrg.Click += new System.EventHandler(this.btnScaleOrg_Click);
			// 
			// btnSave
			// 
			resources.ApplyResources(this.btnSave, "btnSave");
			this.btnSave.Name = "btnSave";
			this.toolTip.SetToolTip(this.btnSave, resources.GetString("btnSave.ToolTip"));
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// chkMark
			// 
			resources.ApplyResources(this.chkMark, "chkMark");
			this.chkMark.Checked = true;
			this.chkMark.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkMark.Name = "chkMark";
			this.toolTip.SetToolTip(this.chkMark, resources.GetString("chkMark.ToolTip"));
			this.chkMark.CheckedChanged += new System.EventHandler(this.chkMark_CheckedChanged);
			// 
			// btnCopy
			// 
			resources.ApplyResources(this.btnCopy, "btnCopy");
			this.btnCopy.Name = "btnCopy";
			this.toolTip.SetToolTip(this.btnCopy, resources.GetString("btnCopy.ToolTip"));
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// chkWaypoint
			// 
			resources.ApplyResources(this.chkWaypoint, "chkWaypoint");
			this.chkWaypoint.Checked = true;
			this.chkWaypoint.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkWaypoint.Name = "chkWaypoint";
			this.toolTip.SetToolTip(this.chkWaypoint, resources.GetString("chkWaypoint.ToolTip"));
			this.chkWaypoint.CheckedChanged += new System.EventHandler(this.chkWaypoint_CheckedChanged);
			// 
			// checkFindPos
			// 
			resources.ApplyResources(this.checkFindPos, "checkFindPos");
			this.checkFindPos.Checked = true;
			this.checkFindPos.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkFindPos.Name = "checkFindPos";
			this.toolTip.SetToolTip(this.checkFindPos, resources.GetString("checkFindPos.ToolTip"));
			this.checkFindPos.CheckedChanged += new System.EventHandler(this.checkFindPos_CheckedChanged);
			// 
			// checkMeassure
			// 
			resources.ApplyResources(this.checkMeassure, "checkMeassure");
			this.checkMeassure.Name = "checkMeassure";
			this.toolTip.SetToolTip(this.checkMeassure, resources.GetString("checkMeassure.ToolTip"));
			this.checkMeassure.CheckedChanged += new System.EventHandler(this.checkMeassure_CheckedChanged);
			// 
			// btnColor
			// 
			resources.ApplyResources(this.btnColor, "btnColor");
			this.btnColor.Name = "btnColor";
			this.toolTip.SetToolTip(this.btnColor, resources.GetString("btnColor.ToolTip"));
			this.btnColor.Click += new System.EventHandler(this.btnColor_Click);
			// 
			// btnGoogleMaps
			// 
			resources.ApplyResources(this.btnGoogleMaps, "btnGoogleMaps");
			this.btnGoogleMaps.Name = "btnGoogleMaps";
			this.toolTip.SetToolTip(this.btnGoogleMaps, resources.GetString("btnGoogleMaps.ToolTip"));
			this.btnGoogleMaps.Click += new System.EventHandler(this.btnGoogleMaps_Click);
			// 
			// FrmMap
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnGoogleMaps);
			this.Controls.Add(this.btnColor);
			this.Controls.Add(this.checkFindPos);
			this.Controls.Add(this.chkWaypoint);
			this.Controls.Add(this.chkMark);
			this.Controls.Add(this.checkMeassure);
			this.Controls.Add(this.btnCopy);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnScaleOrg);
			this.Controls.Add(this.btnScaleM);
			this.Controls.Add(this.btnScaleP);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.panelMap);
			this.Name = "FrmMap";
			((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
			this.panelMap.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sbPanelScale)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbPanelCoord)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Fields ------------------------------------------------------------
		/// <summary>
		/// Format strings copied from the designer's panel texts in the constructor.
		/// </summary>
		string fmtStatusBarPanelCoord = "";
		string fmtStatusBarPanelScale = "";
		#endregion

		#region pic_MouseMove ------------------------------------------------------
		private void pic_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Format arguments are {0}/{1} decimal latitude/longitude, {2}-{4} latitude degrees,
			// minutes and seconds, and {5}-{7} the same for longitude. 48.2575 gives 048, 15
			// (0.2575*60 = 15.45) and 27 (927 % 60). They come from the value's size, with south
			// and west's minus sign on the degrees: -48.2575 gives -048, 15 and 27.
			PointF gpsPt = pic.PointToGps(e.X, e.Y);
			PointF size = new PointF(Math.Abs(gpsPt.X), Math.Abs(gpsPt.Y));
			// The decimal values use the current culture's number format.
			sbPanelCoord.Text = string.Format(
				fmtStatusBarPanelCoord,
				gpsPt.Y.ToString("000.00000"),
				gpsPt.X.ToString("000.00000"),
				(gpsPt.Y < 0 ? "-" : "") + Math.Floor(size.Y).ToString("000"), 
				Math.Floor((size.Y-Math.Floor(size.Y))*60).ToString("00"), 
				Math.Floor((size.Y-Math.Floor(size.Y))*3600%60).ToString("00"), 
				(gpsPt.X < 0 ? "-" : "") + Math.Floor(size.X).ToString("000"), 
				Math.Floor((size.X-Math.Floor(size.X))*60).ToString("00"), 
				Math.Floor((size.X-Math.Floor(size.X))*3600%60).ToString("00"));

		}
		#endregion

		#region UpdateScaleGui ----------------------------------------------------
		private void UpdateScaleGui()
		{
			// Zooming in is allowed only below 400% and only for images smaller than 2000 pixels
			// in both directions; zooming out only while the scale is above 5; reset only while
			// the scale is not 100.
			btnScaleP.Enabled = ((pic.Image != null) && (pic.MapScale < 400) && (pic.Image.Width < 2000) && (pic.Image.Height < 2000));
			btnScaleOrg.Enabled = (pic.Image != null) && (pic.MapScale != 100);
			btnScaleM.Enabled = (pic.Image != null) && (pic.MapScale > 5);
			sbPanelScale.Text = string.Format(fmtStatusBarPanelScale, pic.MapScale.ToString());
		}
		#endregion
		#region btnScaleP_Click ---------------------------------------------------
		private void btnScaleP_Click(object sender, System.EventArgs e)
		{
			// Doubling goes 100 → 200 → 400, and the test stops it there. For a large image
			// nothing doubles, and any scale of 100 or more is set back to 100.
			if (pic.MapScale < 400)
			{
				if ((pic.Image.Width < 2000) && (pic.Image.Height < 2000))
				{
					pic.MapScale *= 2;
				}
				else
				{
					if (pic.MapScale > 99)
					{
						pic.MapScale = 100;
					}
				}

			}
			UpdateScaleGui();
		}
		#endregion
		#region btnScaleM_Click ---------------------------------------------------
		private void btnScaleM_Click(object sender, System.EventArgs e)
		{
			// Integer halving: 100 → 50 → 25 → 12 → 6 → 3, and it stops at 3. Doubling from 3
			// gives 6, 12, 24 and so on, so 100 is reached again only through the reset button.
			if (pic.MapScale > 5)
			{
				pic.MapScale /= 2;
			}
			UpdateScaleGui();
		}
		#endregion
		#region btnScaleOrg_Click -------------------------------------------------
		private void btnScaleOrg_Click(object sender, System.EventArgs e)
		{
			pic.MapScale = 100;
			btnScaleOrg.Enabled = (pic.MapScale != 100);
			sbPanelScale.Text = "Scale " + pic.MapScale.ToString() + "%";
			UpdateScaleGui();
		}
		#endregion
		#region chkMark_CheckedChanged --------------------------------------------
		private void chkMark_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only a paint flag changes; Invalidate makes pic redraw with it. Save and Copy read
			// the checkbox states directly for the same overlays.
			pic.PaintMarkCross = chkMark.Checked;
			pic.Invalidate();
		}
		#endregion
		#region chkWaypoint_CheckedChanged ----------------------------------------
		private void chkWaypoint_CheckedChanged(object sender, System.EventArgs e)
		{
			pic.PaintWaypointFlag = chkWaypoint.Checked;
			pic.Invalidate();
		}
		#endregion
		#region checkMeassure_CheckedChanged --------------------------------------
		private void checkMeassure_CheckedChanged(object sender, System.EventArgs e)
		{
			// The two checkboxes act as a radio pair that sets pic's mouse mode. The Focused test
			// limits the reaction to the box the user clicked: when this handler sets the other
			// box, that box's handler runs but is not focused, so it does nothing. A click on the
			// box that is already checked sets it back to checked.
			if (checkMeassure.Focused)
			{
				pic.SetMouseMode(MapImage.MouseMode.meassureDistance);
				checkMeassure.Checked = true;
				checkFindPos.Checked = false;
			}
		}
		#endregion
		#region checkFindPos_CheckedChanged ---------------------------------------
		private void checkFindPos_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkFindPos.Focused)
			{
				pic.SetMouseMode(MapImage.MouseMode.findTrackPoint);
				checkFindPos.Checked = true;
				checkMeassure.Checked = false;
			}
		}
		#endregion
		#region Save --------------------------------------------------------------
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			if (pic.Image == null) return;
			// DisplayRectangle.X and Y are zero or negative while scrolled, so their negation is
			// the scroll offset in pixels; scrolled 300 to the right, X is -300 and the left edge
			// of the view is pixel 300. These corners give the proposed file name "lat lon to lat
			// lon", with six decimals.
			PointF pfLT = pic.PointToGps(-panelMap.DisplayRectangle.X, -panelMap.DisplayRectangle.Y);
			PointF pfRB = pic.PointToGps(-panelMap.DisplayRectangle.X + panelMap.ClientSize.Width, -panelMap.DisplayRectangle.Y + panelMap.ClientSize.Height);
			SaveFileDialog diaSave = new SaveFileDialog();
			diaSave.InitialDirectory = System.Environment.CurrentDirectory;
			diaSave.RestoreDirectory = true ;
			diaSave.Filter = "JPG files (*.jpg)|*.jpg|GIF files (*.gif)|*.gif|PNG files (*.png)|*.png|BMP files (*.bmp)|*.bmp|TIFF files (*.tiff)|*.tiff|WMF files (*.wmf)|*.wmf" ;
			diaSave.FilterIndex = 1 ;
			diaSave.FileName = pfLT.Y.ToString("0.000000") + " " + pfLT.X.ToString("0.000000") + 
				" to " + pfRB.Y.ToString("0.000000") + " " + pfRB.X.ToString("0.000000");
			diaSave.AddExtension = true;
			diaSave.RestoreDirectory = true ;
			if (diaSave.ShowDialog()==DialogResult.OK)
			{
				System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Jpeg;
				// FilterIndex starts at 1 and follows the order of the Filter list; JPEG is the
				// fallback.
				switch (diaSave.FilterIndex)
				{
					case 1:
						format = System.Drawing.Imaging.ImageFormat.Jpeg;
						break;
					case 2:
						format = System.Drawing.Imaging.ImageFormat.Gif;
						break;
					case 3:
						format = System.Drawing.Imaging.ImageFormat.Png;
						break;
					case 4:
						format = System.Drawing.Imaging.ImageFormat.Bmp;
						break;
					case 5:
						format = System.Drawing.Imaging.ImageFormat.Tiff;
						break;
					case 6:
						format = System.Drawing.Imaging.ImageFormat.Wmf;
						break;
				}

				// Draws the panel's client-sized slice of the image at the origin, then draws the
				// overlays shifted by the scroll offset so they line up with it; btnCopy_Click
				// repeats these steps.
				Bitmap bmpImg = new Bitmap(panelMap.ClientSize.Width, panelMap.ClientSize.Height);
				System.Drawing.Graphics gphScroll = System.Drawing.Graphics.FromImage(bmpImg);
				gphScroll.DrawImage(pic.Image, new Rectangle(0, 0, bmpImg.Width, bmpImg.Height), 
					-panelMap.DisplayRectangle.X, -panelMap.DisplayRectangle.Y,
					bmpImg.Width, bmpImg.Height, GraphicsUnit.Pixel);
				pic.PaintTrack(gphScroll, 
					new Point(panelMap.DisplayRectangle.X, panelMap.DisplayRectangle.Y));
				if (chkMark.Checked)
				{
					pic.PaintMark(gphScroll,
						new Point(panelMap.DisplayRectangle.X, panelMap.DisplayRectangle.Y));
				}
				if (chkWaypoint.Checked)
				{
					pic.PaintWaypoints(gphScroll,
						new Point(panelMap.DisplayRectangle.X, panelMap.DisplayRectangle.Y));
				}
				// The Graphics is released before saving, and the bitmap is disposed after
				// FrmMain.SaveImage returns.
				gphScroll.Dispose();
				FrmMain.SaveImage(bmpImg, diaSave.FileName, format);
				bmpImg.Dispose();
			}
		}
		#endregion
		#region Copy --------------------------------------------------------------
		private void btnCopy_Click(object sender, System.EventArgs e)
		{
			if (pic.Image == null) return;
			Bitmap bmpImg = new Bitmap(panelMap.ClientSize.Width, panelMap.ClientSize.Height);
			System.Drawing.Graphics gphScroll = System.Drawing.Graphics.FromImage(bmpImg);
			gphScroll.DrawImage(pic.Image, new Rectangle(0, 0, bmpImg.Width, bmpImg.Height), 
				-panelMap.DisplayRectangle.X, -panelMap.DisplayRectangle.Y,
				bmpImg.Width, bmpImg.Height, GraphicsUnit.Pixel);
			pic.PaintTrack(gphScroll, 
				new Point(panelMap.DisplayRectangle.X, panelMap.DisplayRectangle.Y));
			if (chkMark.Checked)
			{
				pic.PaintMark(gphScroll,
					new Point(panelMap.DisplayRectangle.X, panelMap.DisplayRectangle.Y));
			}
			if (chkWaypoint.Checked)
			{
				pic.PaintWaypoints(gphScroll,
					new Point(panelMap.DisplayRectangle.X, panelMap.DisplayRectangle.Y));
			}
			gphScroll.Dispose();
			DataObject objCopy = new DataObject();
			objCopy.SetData(System.Windows.Forms.DataFormats.Bitmap, false, bmpImg);
			// The true flag asks the clipboard to keep the data after the program exits.
			Clipboard.SetDataObject(objCopy, true);
			// The bitmap is not disposed: Mono's clipboard keeps it and reads it only when it is pasted.
		}
		#endregion

		#region btnColor_Click -----------------------------------------------------
		private void btnColor_Click(object sender, System.EventArgs e)
		{
            ColorDialog dlgColor = new ColorDialog();
			dlgColor.AllowFullOpen = false;
			// The dialog starts from the stored color of the track segments.
			dlgColor.Color = Jasta.FrmMain.Settings.DrawTrackSegmentColor;
			if (dlgColor.ShowDialog() == DialogResult.OK)
			{
				FrmMain.Settings.DrawTrackSegmentColor = dlgColor.Color;
				// The chosen color is stored for track segments, and a version with brightness
				// factor 1.5 becomes the general track color; pic then repaints with both colors.
				FrmMain.Settings.DrawTrackColor = ColorHSL.ModifyBrightness(dlgColor.Color, 1.5);
				pic.Invalidate();
			}
		}
		#endregion

		#region  -----------------------------------------------------------------

		public static void OpenGoogleMaps(PointF ptfTopLeft, PointF ptfBottomRight)
		{
			// Measures the east-west width of the area along its top latitude. The zoom level
			// rises by one each time that width halves: 5 at 1024 km or more, 6 below 1024, up to
			// 15 below 2 km. Example: 100 km passes the test for 128 but not the one for 64,
			// giving zoom 9.
			double dbDistance = FrmCalc.DistanceEllipsoid(
				ptfTopLeft.Y, ptfTopLeft.X, 
				ptfTopLeft.Y, ptfBottomRight.X, 
				UnitsLength.Kilometer);
			int zoom = 5;
			if (dbDistance < 1024)	zoom = 6;
			if (dbDistance < 512)	zoom = 7;
			if (dbDistance < 256)	zoom = 8;
			if (dbDistance < 128)	zoom = 9;
			if (dbDistance < 64)	zoom = 10;
			if (dbDistance < 32)	zoom = 11;
			if (dbDistance < 16)	zoom = 12;
			if (dbDistance < 8)		zoom = 13;
			if (dbDistance < 4)		zoom = 14;
			if (dbDistance < 2)		zoom = 15;

			// ToString uses the current culture, so a decimal comma is replaced by a point for the
			// query string; the program version and the two-letter UI language are added.
			System.Diagnostics.Process.Start("http://maps.example/google/maps/jastamap.php" +
						"?lat1=" + ptfTopLeft.Y.ToString().Replace(",", ".") + 
						"&lon1=" + ptfTopLeft.X.ToString().Replace(",", ".") + 
						"&lat2=" + ptfBottomRight.Y.ToString().Replace(",", ".") + 
						"&lon2=" + ptfBottomRight.X.ToString().Replace(",", ".") + 
						"&zoom=" + zoom.ToString() +
						"&ver=" + Application.ProductVersion +
						"&lang=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower());
		}

		private void btnGoogleMaps_Click(object sender, System.EventArgs e)
		{
			// Sends the corners of the whole loaded map, not just the visible area.
			FrmMap.OpenGoogleMaps(CoordTopLeft, CoordBottomRight);
		}
		#endregion
	}


}
