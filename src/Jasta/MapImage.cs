using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Jasta
{
	/// <summary>
	/// Shows the map image at MapScale percent and draws the track, the marked range, the mark and
	/// the waypoints on it. Coordinates map linearly between the corners (lon, lat) and Image pixels.
	/// </summary>
	public class MapImage : System.Windows.Forms.PictureBox
	{
		/// <summary>
		/// What the mouse does on the map.
		/// </summary>
		public enum MouseMode
		{
			findTrackPoint,
			meassureDistance
		}

		#region Fields ------------------------------------------------------------
		private string file = "";
		private PointF coordTopLeft = new PointF(0, 0);
		private PointF coordBottomRight = new PointF(0, 0);
		/// <summary>
		/// The map at 100 %; Image is made from it for the current scale.
		/// </summary>
		private Image imgMap = null;
		private int mapScale = 100;
		private ArrayList arTrack = null;
		private ArrayList arWaypoint = null;
		private GpsPoint ptMark = null;
		private GpsPoint ptRangeStart = null;
		private GpsPoint ptRangeEnd = null;
		private bool paintMarkCross = false;
		private bool paintWaypointFlag = false;
		private MouseMode mouseMode = MouseMode.findTrackPoint;
		private MapToolTip toolTip = null;
		private bool meassuring = false;
		private Point ptMeassureStart = Point.Empty;
		private Point ptMeassureEnd = Point.Empty;
		/// <summary>
		/// Distance in pixels within which the mouse is over a track point.
		/// </summary>
		private const int hitRange = 3;
		#endregion

		public MapImage()
		{
		}

		#region Properties --------------------------------------------------------
		public string File
		{
			get { return file; }
		}
		public PointF CoordTopLeft
		{
			get { return coordTopLeft; }
		}
		public PointF CoordBottomRight
		{
			get { return coordBottomRight; }
		}

		/// <summary>
		/// Scale in percent; Image is the map at this scale and the control takes its size.
		/// </summary>
		public int MapScale
		{
			get { return mapScale; }
			set
			{
				mapScale = value;
				ScaleImage();
			}
		}

		public bool PaintMarkCross
		{
			get { return paintMarkCross; }
			set { paintMarkCross = value; }
		}
		public bool PaintWaypointFlag
		{
			get { return paintWaypointFlag; }
			set { paintWaypointFlag = value; }
		}

		/// <summary>
		/// The marked track point; null or an empty point draws no cross.
		/// </summary>
		public GpsPoint Mark
		{
			get { return ptMark; }
			set
			{
				ptMark = value;
				Invalidate();
			}
		}
		#endregion

		#region LoadMap -----------------------------------------------------------
		/// <summary>
		/// Loads the image file (relative to the program folder when not rooted) with the given
		/// corners (lon, lat). An empty path, or a file that cannot be read, gives a blank white map.
		/// </summary>
		public void LoadMap(string path, PointF topLeft, PointF bottomRight)
		{
			Image imgOld = imgMap;
			coordTopLeft = topLeft;
			coordBottomRight = bottomRight;
			file = path;
			imgMap = null;
			if (path != string.Empty)
			{
				try
				{
					string fullPath = Path.IsPathRooted(path) ? path : Path.Combine(Application.StartupPath, path);
					using (Image img = Image.FromFile(fullPath))
					{
						imgMap = new Bitmap(img);
					}
				}
				catch (Exception ex)
				{
					ResourceManager resStrings = new ResourceManager(this.GetType().Namespace + ".strings", Assembly.GetExecutingAssembly());
					MessageBox.Show(resStrings.GetString("ERR_MAPFILE") + Environment.NewLine + path + Environment.NewLine + ex.Message,
						"Jasta", MessageBoxButtons.OK, MessageBoxIcon.Error);
					file = "";
				}
			}
			if (imgMap == null)
			{
				imgMap = BlankMap();
			}
			ScaleImage();
			if (imgOld != null)
			{
				imgOld.Dispose();
			}
		}

		/// <summary>
		/// A white map of 1000 px on its longer side, its sides in the ratio of the corners'
		/// east-west and north-south extents.
		/// </summary>
		private Bitmap BlankMap()
		{
			double w = Math.Abs(coordBottomRight.X - coordTopLeft.X) * Math.Cos((coordTopLeft.Y + coordBottomRight.Y) / 2 * Math.PI / 180);
			double h = Math.Abs(coordTopLeft.Y - coordBottomRight.Y);
			double s = (Math.Max(w, h) > 0) ? 1000 / Math.Max(w, h) : 0;
			Bitmap bmp = (s > 0)
				? new Bitmap(Math.Max(100, (int)(w * s)), Math.Max(100, (int)(h * s)))
				: new Bitmap(1000, 1000);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
			}
			return bmp;
		}

		private void ScaleImage()
		{
			if (imgMap == null)
			{
				return;
			}
			Image imgOld = Image;
			Image = (mapScale == 100) ? imgMap
				: new Bitmap(imgMap, Math.Max(1, imgMap.Width * mapScale / 100), Math.Max(1, imgMap.Height * mapScale / 100));
			Size = new Size(Image.Width, Image.Height);
			if ((imgOld != null) && (imgOld != imgMap) && (imgOld != Image))
			{
				imgOld.Dispose();
			}
			Invalidate();
		}
		#endregion

		#region GpsToPoint / PointToGps -------------------------------------------
		public Point GpsToPoint(double lon, double lat)
		{
			if (Image == null)
			{
				return Point.Empty;
			}
			return new Point(
				(int)((lon - coordTopLeft.X) / (coordBottomRight.X - coordTopLeft.X) * Image.Width),
				(int)((coordTopLeft.Y - lat) / (coordTopLeft.Y - coordBottomRight.Y) * Image.Height));
		}

		public PointF PointToGps(int x, int y)
		{
			if (Image == null)
			{
				return PointF.Empty;
			}
			return new PointF(
				(float)(coordTopLeft.X + (double)x / Image.Width * (coordBottomRight.X - coordTopLeft.X)),
				(float)(coordTopLeft.Y - (double)y / Image.Height * (coordTopLeft.Y - coordBottomRight.Y)));
		}
		#endregion

		#region Track, waypoints and marks ----------------------------------------
		public void LoadTrack(ArrayList arTrack)
		{
			this.arTrack = arTrack;
			Invalidate();
		}

		public void LoadWaypoints(ArrayList arWaypoint)
		{
			this.arWaypoint = arWaypoint;
			Invalidate();
		}

		/// <summary>
		/// The track point at idx, or null outside the track.
		/// </summary>
		public GpsPoint GetTrackPointAt(int idx)
		{
			if ((arTrack == null) || (idx < 0) || (idx >= arTrack.Count))
			{
				return null;
			}
			return arTrack[idx] as GpsPoint;
		}

		/// <summary>
		/// Marks the part of the track from start to end; nulls clear it.
		/// </summary>
		public void MarkRange(GpsPoint start, GpsPoint end)
		{
			ptRangeStart = start;
			ptRangeEnd = end;
			Invalidate();
		}
		#endregion

		#region Paint -------------------------------------------------------------
		/// <summary>
		/// Draws the track, its marked range in the segment colour; offset is added to every point.
		/// </summary>
		public void PaintTrack(Graphics g, Point offset)
		{
			if ((arTrack == null) || (arTrack.Count < 2))
			{
				return;
			}
			int idxStart = (ptRangeStart != null) ? arTrack.IndexOf(ptRangeStart) : -1;
			int idxEnd = (ptRangeEnd != null) ? arTrack.IndexOf(ptRangeEnd) : -1;
			using (Pen penTrack = new Pen(FrmMain.Settings.DrawTrackColor, FrmMain.Settings.DrawTrackWidth))
			using (Pen penRange = new Pen(FrmMain.Settings.DrawTrackSegmentColor, FrmMain.Settings.DrawTrackWidth))
			{
				GpsPoint gpsPrev = (GpsPoint)arTrack[0];
				Point ptPrev = GpsToPoint(gpsPrev.Longitude, gpsPrev.Latitude);
				ptPrev.Offset(offset.X, offset.Y);
				for (int i = 1; i < arTrack.Count; i++)
				{
					GpsPoint gpsPoint = (GpsPoint)arTrack[i];
					Point pt = GpsToPoint(gpsPoint.Longitude, gpsPoint.Latitude);
					pt.Offset(offset.X, offset.Y);
					// Separate tracks and segments are not joined.
					if ((gpsPoint.TrackNr == gpsPrev.TrackNr) && (gpsPoint.SegmentNr == gpsPrev.SegmentNr))
					{
						bool inRange = (idxStart >= 0) && (idxEnd >= 0) && (i > idxStart) && (i <= idxEnd);
						g.DrawLine(inRange ? penRange : penTrack, ptPrev, pt);
					}
					gpsPrev = gpsPoint;
					ptPrev = pt;
				}
			}
		}

		/// <summary>
		/// Draws a cross at the mark.
		/// </summary>
		public void PaintMark(Graphics g, Point offset)
		{
			if ((ptMark == null) || ptMark.IsEmpty)
			{
				return;
			}
			Point pt = GpsToPoint(ptMark.Longitude, ptMark.Latitude);
			pt.Offset(offset.X, offset.Y);
			using (Pen pen = new Pen(Color.Red, 2))
			{
				g.DrawLine(pen, pt.X - 8, pt.Y, pt.X + 8, pt.Y);
				g.DrawLine(pen, pt.X, pt.Y - 8, pt.X, pt.Y + 8);
			}
		}

		/// <summary>
		/// Draws a flag and the name at each waypoint.
		/// </summary>
		public void PaintWaypoints(Graphics g, Point offset)
		{
			if (arWaypoint == null)
			{
				return;
			}
			using (Font font = new Font("Arial", 8))
			{
				foreach (GpsPoint gpsPoint in arWaypoint)
				{
					Point pt = GpsToPoint(gpsPoint.Longitude, gpsPoint.Latitude);
					pt.Offset(offset.X, offset.Y);
					g.DrawLine(Pens.Black, pt.X, pt.Y, pt.X, pt.Y - 16);
					g.FillPolygon(Brushes.Red, new Point[] { new Point(pt.X, pt.Y - 16), new Point(pt.X + 10, pt.Y - 12), new Point(pt.X, pt.Y - 8) });
					g.DrawString(gpsPoint.Name, font, Brushes.Black, pt.X + 11, pt.Y - 14);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// FrmMain.Settings is not there in the designer.
			if (DesignMode)
			{
				return;
			}
			PaintTrack(e.Graphics, Point.Empty);
			if (paintMarkCross)
			{
				PaintMark(e.Graphics, Point.Empty);
			}
			if (paintWaypointFlag)
			{
				PaintWaypoints(e.Graphics, Point.Empty);
			}
			if (meassuring)
			{
				e.Graphics.DrawLine(Pens.Red, ptMeassureStart, ptMeassureEnd);
				e.Graphics.FillEllipse(Brushes.Red, ptMeassureStart.X - 2, ptMeassureStart.Y - 2, 5, 5);
			}
		}
		#endregion

		#region Mouse -------------------------------------------------------------
		public void SetMouseMode(MouseMode mode)
		{
			mouseMode = mode;
			meassuring = false;
			Cursor = (mode == MouseMode.meassureDistance) ? Cursors.Cross : Cursors.Default;
			ShowToolTip("");
			Invalidate();
		}

		private void ShowToolTip(string text)
		{
			if (toolTip == null)
			{
				if (text == string.Empty)
				{
					return;
				}
				toolTip = new MapToolTip(this);
			}
			toolTip.ShowTooltipText(text);
		}

		/// <summary>
		/// Index of the first track point within hitRange pixels of (x, y), or -1.
		/// </summary>
		private int FindTrackPoint(int x, int y)
		{
			if (arTrack != null)
			{
				for (int i = 0; i < arTrack.Count; i++)
				{
					GpsPoint gpsPoint = (GpsPoint)arTrack[i];
					Point pt = GpsToPoint(gpsPoint.Longitude, gpsPoint.Latitude);
					if ((Math.Abs(pt.X - x) <= hitRange) && (Math.Abs(pt.Y - y) <= hitRange))
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Bounds of the measuring line, with room for its width and start dot.
		/// </summary>
		private Rectangle MeassureRect()
		{
			Rectangle rect = Rectangle.FromLTRB(Math.Min(ptMeassureStart.X, ptMeassureEnd.X), Math.Min(ptMeassureStart.Y, ptMeassureEnd.Y),
				Math.Max(ptMeassureStart.X, ptMeassureEnd.X), Math.Max(ptMeassureStart.Y, ptMeassureEnd.Y));
			rect.Inflate(4, 4);
			return rect;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			if (mouseMode == MouseMode.findTrackPoint)
			{
				int idx = FindTrackPoint(e.X, e.Y);
				if (idx >= 0)
				{
					FrmMap frmMap = FindForm() as FrmMap;
					if (frmMap != null)
					{
						frmMap.MarkTrackPosition(idx);
					}
					if (FrmMain.MainForm != null)
					{
						FrmMain.MainForm.SelectTrackIndex(idx);
					}
				}
			}
			else
			{
				ShowToolTip("");
				meassuring = true;
				ptMeassureStart = ptMeassureEnd = e.Location;
				Invalidate(MeassureRect());
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (mouseMode == MouseMode.findTrackPoint)
			{
				GpsPoint gpsPoint = GetTrackPointAt(FindTrackPoint(e.X, e.Y));
				ShowToolTip((gpsPoint == null) ? "" : gpsPoint.Time.ToString() + Environment.NewLine
					+ gpsPoint.Speed.ToString("0.00") + " " + JastaSettings.ToString(FrmMain.Settings.UnitSpeed));
			}
			else if (meassuring && (e.Button == MouseButtons.Left))
			{
				Invalidate(MeassureRect());
				ptMeassureEnd = e.Location;
				Invalidate(MeassureRect());
				PointF gps1 = PointToGps(ptMeassureStart.X, ptMeassureStart.Y);
				PointF gps2 = PointToGps(ptMeassureEnd.X, ptMeassureEnd.Y);
				// The same model as the track distances.
				double distance = (FrmMain.Settings.CalculatingModel == 0)
					? FrmCalc.DistanceSphere(gps1.Y, gps1.X, gps2.Y, gps2.X, FrmMain.Settings.UnitLength)
					: FrmCalc.DistanceEllipsoid(gps1.Y, gps1.X, gps2.Y, gps2.X, FrmMain.Settings.UnitLength);
				if (double.IsNaN(distance))
				{
					distance = 0;
				}
				ShowToolTip(distance.ToString("0.000") + " " + JastaSettings.ToString(FrmMain.Settings.UnitLength));
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (meassuring)
			{
				meassuring = false;
				Invalidate(MeassureRect());
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			ShowToolTip("");
		}
		#endregion

		#region Dispose -----------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (toolTip != null)
				{
					toolTip.Dispose();
					toolTip = null;
				}
				if ((Image != null) && (Image != imgMap))
				{
					Image.Dispose();
				}
				if (imgMap != null)
				{
					imgMap.Dispose();
					imgMap = null;
				}
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
