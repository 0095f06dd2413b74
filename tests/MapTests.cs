/*
 * Tests the map window opened from the main window's Map box: where points land, the colours drawn
 * for the track, the selection and the marks, zooming, the coordinate and tip readouts, saving the
 * picture, and opening an online map instead. Pixel checks take a DrawToBitmap shot of the
 * MapImage and place points with its GpsToPoint, so they follow the map's own projection. Mouse
 * actions go through xdotool at screen coordinates from PointToScreen. Tests that change the map
 * in Options run inside App.KeepConfig, and the colour test restores the track colours itself,
 * since both write shared settings.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Jasta.Tests
{
	public class MapTests
	{
		/// <summary>Starts the main window on the first track of tracks11.gpx (lat 47.500-47.504, lon 8.500-8.502).</summary>
		static FrmMain Start()
		{
			FrmMain form = App.Start(App.Data("tracks11.gpx"));
			App.Get<ComboBox>(form, "cbTracks").SelectedIndex = 0;
			App.Pump(100);
			return form;
		}

		/// <summary>Checks the main window's Map box as a user does.</summary>
		static FrmMap OpenMap(FrmMain form)
		{
			App.MouseClick(App.Get<CheckBox>(form, "chkMap"));
			App.Pump(300);
			return App.Get<FrmMap>(form, "frmMap");
		}

		static MapImage Pic(FrmMap map) { return App.Get<MapImage>(map, "pic"); }

		/// <summary>
		/// GpsToPoint takes longitude first.
		/// </summary>
		static Point At(MapImage pic, GpsPoint p) { return pic.GpsToPoint(p.Longitude, p.Latitude); }

		static Point Mid(MapImage pic, GpsPoint a, GpsPoint b)
		{
			Point p = At(pic, a), q = At(pic, b);
			// The pixel midpoint of two points lies on the line drawn between them.
			return new Point((p.X + q.X) / 2, (p.Y + q.Y) / 2);
		}

		/// <summary>The map as drawn on screen.</summary>
		static Bitmap Shot(MapImage pic)
		{
			Bitmap bmp = new Bitmap(pic.Width, pic.Height);
			pic.DrawToBitmap(bmp, new Rectangle(0, 0, pic.Width, pic.Height));
			return bmp;
		}

		/// <summary>
		/// Alpha is masked off so colours compare as 0xRRGGBB.
		/// </summary>
		static int Rgb(Bitmap bmp, Point p) { return bmp.GetPixel(p.X, p.Y).ToArgb() & 0xFFFFFF; }

		/// <summary>Whether the colour is drawn at p or next to it (lines fall on whole pixels).</summary>
		static bool Near(Bitmap bmp, Point p, int rgb)
		{
			// Checks the 3×3 block around p.
			for (int x = p.X - 1; x <= p.X + 1; x++)
				for (int y = p.Y - 1; y <= p.Y + 1; y++)
					if (Rgb(bmp, new Point(x, y)) == rgb) return true;
			return false;
		}

		static string ScreenAt(Control c, Point p)
		{
			Point s = c.PointToScreen(p);
			return s.X + " " + s.Y;
		}

		/// <summary>Selects the rows as a user does by clicking the first and shift-clicking the last.</summary>
		static void Select(FrmMain form, int first, int last)
		{
			ListView list = App.Get<ListView>(form, "lvPoint");
			list.SelectedItems.Clear();
			// Each row from first to last is set Selected and the first gets the focus. The pump
			// then lets the map follow the selection.
			for (int i = first; i <= last; i++) list.Items[i].Selected = true;
			list.Items[first].Focused = true;
			App.Pump(200);
		}

		static Form Tip(MapImage pic) { return App.Get<Form>(pic, "toolTip"); }

		static string TipText(MapImage pic) { return App.Get<string>(Tip(pic), "toolTipText"); }

		/// <summary>Sets the map file and its corners in the Options dialog; the settings file it writes is put back by the caller.</summary>
		static void SetMapInOptions(FrmMain form, string file, PointF topLeft, PointF bottomRight)
		{
			App.When<FrmOpt>(d => { d.Map = file; d.MapTopLeft = topLeft; d.MapBottomRight = bottomRight; App.Click(d, "OK"); });
			App.Click(form, "Options");
			App.Pump(200);
		}

		/// <summary>
		/// Colours as 0xRRGGBB, comparable with Rgb.
		/// </summary>
		const int Gray = 0x808080, Black = 0, Red = 0xFF0000, White = 0xFFFFFF, MapGreen = 0xC8F0C8;

		[Fact]
		public void MapOpensBesideTheMainWindowOnABlankMapOrTheConfiguredImage()
		{
			App.Run(() => App.KeepConfig(() =>
			{
				FrmMain form = Start();
				Select(form, 1, 1);
				FrmMap map = OpenMap(form);
				MapImage pic = Pic(map);
				Assert.True(map.Visible);
				// The map opens against the main window's right edge, level with its top.
				Assert.Equal(new Point(form.Right, form.Top), map.Location);
				Assert.Equal("", map.File);
				Bitmap shot = Shot(pic);
				Point p0 = At(pic, App.Point(form, 0)), p1 = At(pic, App.Point(form, 1));
				foreach (GpsPoint p in App.Get<ArrayList>(form, "arTrack"))
					Assert.True(new Rectangle(Point.Empty, pic.Size).Contains(At(pic, p)));
				// The unselected segment between points 3 and 4 is gray. Red shows beside the
				// selected point 1 and above point 0, and further off lies the blank map's white.
				Assert.True(Near(shot, Mid(pic, App.Point(form, 3), App.Point(form, 4)), Gray));
				Assert.Equal(Red, Rgb(shot, new Point(p1.X + 6, p1.Y)));
				Assert.Equal(Red, Rgb(shot, new Point(p0.X + 3, p0.Y - 12)));
				Assert.Equal(White, Rgb(shot, new Point(p0.X + 50, p0.Y - 50)));

				// With these corners the first point must land at pixel (100, 100), at the scale
				// the corners give the image.
				SetMapInOptions(form, App.Data("map.png"), new PointF(8.49f, 47.51f), new PointF(8.51f, 47.49f));
				Assert.Equal(App.Data("map.png"), map.File);
				Assert.Equal(new Point(100, 100), At(pic, App.Point(form, 0)));
				shot = Shot(pic);
				Assert.True(Near(shot, Mid(pic, App.Point(form, 3), App.Point(form, 4)), Gray));
				// A spot away from the track shows the image's own green.
				Assert.Equal(MapGreen, Rgb(shot, new Point(150, 150)));
				App.Close(form);
			}));
		}

		[Fact]
		public void SelectedRowsMoveTheCrossMarkTheRangeAndScrollIntoView()
		{
			App.Run(() =>
			{
				FrmMain form = Start();
				Select(form, 0, 0);
				FrmMap map = OpenMap(form);
				MapImage pic = Pic(map);
				// Point 3 starts outside the visible part. Selecting it must move the mark there
				// and scroll it into view.
				Assert.False(map.IsPointVisible(App.Point(form, 3)));
				Select(form, 3, 4);
				Assert.Same(App.Point(form, 3), map.Mark);
				Assert.True(map.IsPointVisible(App.Point(form, 3)));
				Bitmap shot = Shot(pic);
				// Selected segments are drawn black instead of gray.
				Assert.True(Near(shot, Mid(pic, App.Point(form, 3), App.Point(form, 4)), Black));
				Assert.Equal(Red, Rgb(shot, new Point(At(pic, App.Point(form, 3)).X + 6, At(pic, App.Point(form, 3)).Y)));
				App.Close(form);
			});
		}

		[Fact]
		public void ZoomButtonsScaleTheMapAndTheStatusBarShowsScaleAndCoordinates()
		{
			App.Run(() =>
			{
				FrmMain form = Start();
				Select(form, 3, 3);
				FrmMap map = OpenMap(form);
				MapImage pic = Pic(map);
				StatusBarPanel scale = App.Get<StatusBarPanel>(map, "sbPanelScale");
				Size size = pic.Size;
				App.Click(map, "+");
				// Each + doubles and each - halves the picture, and 100% restores the first size.
				// From 200%, two presses of - give 50%.
				Assert.Equal("Scale 200%", scale.Text);
				Assert.Equal(size.Width * 2, pic.Width);
				App.Click(map, "-");
				App.Click(map, "-");
				Assert.Equal("Scale 50%", scale.Text);
				Assert.Equal(size.Height / 2, pic.Height);
				App.Click(map, "100%");
				Assert.Equal("Scale 100%", scale.Text);
				Assert.Equal(size, pic.Size);

				Select(form, 4, 4);
				// Moving over the midpoint of points 3 and 4 shows decimal degrees padded to three
				// digits, followed by degrees, minutes and seconds.
				App.Xdo("mousemove " + ScreenAt(pic, Mid(pic, App.Point(form, 3), App.Point(form, 4))));
				string coord = App.Get<StatusBarPanel>(map, "sbPanelCoord").Text;
				Assert.StartsWith("Lat 047.503", coord);
				Assert.Contains("Lon 008.501", coord);
				Assert.EndsWith("047° 30' 12\"  008° 30' 05\"", coord);
				App.Close(form);
			});
		}

		[Fact]
		public void SouthAndWestCoordinatesKeepTheirSignOnTheDegrees()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("south.gpx"));
				Select(form, 0, 0);
				FrmMap map = OpenMap(form);
				MapImage pic = Pic(map);
				App.Xdo("mousemove " + ScreenAt(pic, At(pic, App.Point(form, 0))));
				string coord = App.Get<StatusBarPanel>(map, "sbPanelCoord").Text;
				// South and west values keep the minus in both the decimal and the degree form.
				Assert.StartsWith("Lat -033.419", coord);
				Assert.Contains("Lon -070.643", coord);
				Assert.EndsWith("-033° 25' 11\"  -070° 38' 38\"", coord);
				App.Close(form);
			});
		}

		[Fact]
		public void MeasureShowsTheDistanceAndFindShowsAndSelectsTheTrackPoint()
		{
			App.Run(() =>
			{
				FrmMain form = Start();
				Select(form, 4, 4);
				FrmMap map = OpenMap(form);
				MapImage pic = Pic(map);
				GpsPoint p3 = App.Point(form, 3);
				// Checking Measure clears Find, so only one mouse mode is active at a time.
				App.MouseClick(App.Get<CheckBox>(map, "checkMeassure"));
				Assert.False(App.Get<CheckBox>(map, "checkFindPos").Checked);
				Point a = At(pic, p3), b = At(pic, App.Point(form, 4));
				// Drags from point 3 through a small detour to point 4. The tip is read before
				// mouse-up, while the drag is still shown.
				App.Xdo("mousemove " + ScreenAt(pic, a) + " mousedown 1 mousemove " + ScreenAt(pic, new Point(a.X + 5, a.Y - 5)) + " mousemove " + ScreenAt(pic, b));
				string text = TipText(pic);
				App.Xdo("mouseup 1");
				Assert.EndsWith(" km", text);
				// Checked within a band because the drag ends on whole pixels.
				Assert.InRange(double.Parse(text.Split(' ')[0]), 0.132, 0.136);

				App.MouseClick(App.Get<CheckBox>(map, "checkFindPos"));
				Assert.False(App.Get<CheckBox>(map, "checkMeassure").Checked);
				App.Xdo("mousemove " + ScreenAt(pic, a));
				// In Find mode, hovering over point 3 shows its time and speed on two lines.
				Assert.Equal(p3.Time.ToString() + Environment.NewLine + "12.07 km/h", TipText(pic));
				// The tip is shown, without the focus, with its lower left corner at the mouse.
				Assert.Equal(new Point(Control.MousePosition.X, Control.MousePosition.Y - Tip(pic).Height), Tip(pic).Location);
				// The map keeps the focus while the tip is shown.
				Assert.Same(map, Form.ActiveForm);
				App.Xdo("click 1");
				// A click in Find mode selects the point's row in the main list and moves the mark
				// to it.
				Assert.Equal(new object[] { 3 }, new ArrayList(App.Get<ListView>(form, "lvPoint").SelectedIndices).ToArray());
				Assert.Same(p3, map.Mark);
				App.Close(form);
			});
		}

		[Fact]
		public void TrackColourSaveAndTheMarkAndWaypointBoxesShowWhatIsDrawn()
		{
			// Settings are static and shared by every test, so the colours are kept here and
			// restored in finally.
			Color track = FrmMain.Settings.DrawTrackColor, segment = FrmMain.Settings.DrawTrackSegmentColor;
			App.Run(() =>
			{
				try
				{
					FrmMain form = Start();
					Select(form, 0, 0);
					FrmMap map = OpenMap(form);
					MapImage pic = Pic(map);
					// Reaches the colour dialog's form through its owner field, sets the
					// chosen-colour panel to blue and confirms. Other forms are left alone by
					// returning false.
					App.When(f => { ColorDialog d = App.Get<object>(f, "owner") as ColorDialog; if (d == null) return false; App.Get<Panel>(d, "selectedColorPanel").BackColor = Color.Blue; App.Click(f, "OK"); return true; });
					App.Click(map, "Color...");
					Assert.Equal(Color.Blue.ToArgb(), FrmMain.Settings.DrawTrackSegmentColor.ToArgb());
					// Blue mixed halfway with white: 0x0000FF becomes 0x8080FF.
					int light = 0x8080FF;

					string file = Path.Combine(Path.GetTempPath(), "jasta-tests", "map-save.png");
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.Delete(file);
					// Answered before the click that opens the dialog.
					App.AnswerFileDialog(file, 3);
					App.Click(map, "Save...");
					Panel panel = App.Get<Panel>(map, "panelMap");
					// The saved picture covers the visible panel area. MapImage pixel positions
					// are therefore shifted by DisplayRectangle.Location, which is zero or
					// negative when the panel is scrolled.
					Point scroll = panel.DisplayRectangle.Location, p0 = At(pic, App.Point(form, 0)), p1 = At(pic, App.Point(form, 1));
					p0.Offset(scroll); p1.Offset(scroll);
					using (Bitmap saved = new Bitmap(file))
					{
						Assert.Equal(panel.ClientSize, saved.Size);
						Assert.Equal(light, Rgb(saved, new Point(p1.X, p1.Y + 40)));
						Assert.Equal(Red, Rgb(saved, new Point(p0.X + 6, p0.Y)));
						Assert.Equal(Red, Rgb(saved, new Point(p0.X + 3, p0.Y - 12)));
					}
					// Copy hands the same picture to the clipboard; this host gives no reader of an image there to check it.
					App.Click(map, "Copy");

					// Unchecking the mark and waypoint boxes leaves white where red was drawn.
					App.MouseClick(App.Get<CheckBox>(map, "chkMark"));
					App.MouseClick(App.Get<CheckBox>(map, "chkWaypoint"));
					Bitmap shot = Shot(pic);
					p0 = At(pic, App.Point(form, 0));
					Assert.Equal(White, Rgb(shot, new Point(p0.X + 6, p0.Y)));
					Assert.Equal(White, Rgb(shot, new Point(p0.X + 3, p0.Y - 12)));
					App.Close(form);
				}
				finally
				{
					FrmMain.Settings.DrawTrackColor = track;
					FrmMain.Settings.DrawTrackSegmentColor = segment;
				}
			});
		}

		/// <summary>What the desktop opener was asked to open: its stand-in notes each argument in XDG_OPEN_LOG.</summary>
		static string Opened(Action act)
		{
			string log = Path.Combine(Path.GetTempPath(), "jasta-tests", "xdg-open.log");
			Directory.CreateDirectory(Path.GetDirectoryName(log));
			File.Delete(log);
			string path = Environment.GetEnvironmentVariable("PATH");
			// The assembly folder goes first on PATH so the opener found there logs to this file.
			// Both variables are restored even if the action throws.
			Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
			Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(typeof(FrmMain).Assembly.Location) + ":" + path);
			try
			{
				act();
				// Waits up to five seconds for the log to have content.
				App.Pump(() => File.Exists(log) && File.ReadAllText(log).Length > 0, 5000);
				return File.ReadAllText(log).Trim();
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("XDG_OPEN_LOG", null);
			}
		}

		/// <summary>
		/// The expected prefix holds the shown area's corners and the zoom. The version after it is
		/// not compared.
		/// </summary>
		const string Url = "http://maps.example/google/maps/jastamap.php?lat1=47.5042&lon1=8.4999&lat2=47.4998&lon2=8.5021&zoom=15&ver=";

		[Fact]
		public void OnlineMapOpensTheShownAreaAndATrackOutsideTheConfiguredMapAsksFirst()
		{
			App.Run(() => App.KeepConfig(() =>
			{
				FrmMain form = Start();
				FrmMap map = OpenMap(form);
				Assert.StartsWith(Url, Opened(() => App.Click(map, "Online map")));

				// A map north-east of the whole track, so checking Map now asks through
				// FrmOpenMapOpt first.
				SetMapInOptions(form, App.Data("map.png"), new PointF(9.0f, 48.0f), new PointF(9.2f, 47.8f));
				CheckBox chkMap = App.Get<CheckBox>(form, "chkMap");
				App.MouseClick(chkMap);
				Assert.False(map.Visible);
				// Cancel leaves the box unchecked and the map inactive. OK with the default choice
				// opens the blank map, rbMap opens the configured image, and the online choice
				// opens the browser without a map.
				App.When<FrmOpenMapOpt>(d => App.Click(d, "Cancel"));
				App.MouseClick(chkMap);
				Assert.False(chkMap.Checked);
				Assert.False(form.MapActive);

				App.When<FrmOpenMapOpt>(d => App.Click(d, "OK"));
				Assert.Equal("", OpenMap(form).File);
				App.MouseClick(chkMap);
				App.When<FrmOpenMapOpt>(d => { App.Find<RadioButton>(d, r => r.Name == "rbMap").Checked = true; App.Click(d, "OK"); });
				Assert.Equal(App.Data("map.png"), OpenMap(form).File);
				App.MouseClick(chkMap);
				App.When<FrmOpenMapOpt>(d => { App.Find<RadioButton>(d, r => r.Name == "rbGoogleMaps").Checked = true; App.Click(d, "OK"); });
				Assert.StartsWith(Url, Opened(() => App.MouseClick(chkMap)));
				Assert.False(chkMap.Checked);

				// A map whose west edge cuts the track asks as well.
				SetMapInOptions(form, App.Temp("cut.png", "map.png"), new PointF(8.501f, 47.6f), new PointF(9.2f, 47.4f));
				App.When<FrmOpenMapOpt>(d => App.Click(d, "Cancel"));
				App.MouseClick(chkMap);
				Assert.False(chkMap.Checked);
				App.Close(form);
			}));
		}
	}
}
