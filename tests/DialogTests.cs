/*
 * Opens the main window's dialogs (calculator, options, date, speed statistics) and checks what
 * they show and what they change in the main list and the settings. A test registers its handlers
 * with App.When before it clicks the button that opens a dialog, because the click returns only
 * after the modal dialog closes, and App's timer runs the handlers inside that dialog's loop.
 * Handlers reach controls by their field names, note what they read in a list, and close the
 * dialog; the asserts follow the click. Tests that change options run in WithoutConfig.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Shared.Forms;
using Xunit;

namespace Jasta.Tests
{
	public class DialogTests
	{
		/// <summary>
		/// Looks the name up as a field, walking base types through App.Get; a wrong name throws
		/// MissingFieldException.
		/// </summary>
		static T Ctl<T>(Form f, string name) where T : Control { return App.Get<T>(f, name); }

		/// <summary>Starts on the track Morning of tracks11.gpx (points 07:00:00, :10, :20, 07:01:00, :10).</summary>
		static FrmMain Morning(bool restart = false)
		{
			// App.Start deletes the Software\Jasta registry key first; App.Restart keeps it, so a
			// restart sees what the closed window left there and in the settings file.
			FrmMain form = restart ? App.Restart(App.Data("tracks11.gpx")) : App.Start(App.Data("tracks11.gpx"));
			App.Get<ComboBox>(form, "cbTracks").SelectedIndex = 0;
			App.Pump(100);
			return form;
		}

		/// <summary>Runs body with no jasta.config.xml, and puts back what was there before.</summary>
		static void WithoutConfig(Action body)
		{
			// KeepConfig saves the file's bytes and restores them, or deletes the file, even when
			// body throws; deleting it first makes the options start from their defaults.
			App.Run(() => App.KeepConfig(() =>
			{
				File.Delete(App.ConfigFile);
				body();
			}));
		}

		/// <summary>Opens the options from the main window and sets them as set does, then OK.</summary>
		static void Options(FrmMain form, Action<FrmOpt> set, string button = "OK")
		{
			// Click matches a button's caption with any & removed, so button is the plain caption,
			// such as OK or Cancel.
			App.When<FrmOpt>(d => { set(d); App.Click(d, button); });
			App.Click(form, "Options");
			App.Pump(200);
		}

		static string[] Column(FrmMain form, int col) { return App.Rows(form).ConvertAll(r => r[col]).ToArray(); }


		[Fact]
		public void CalculatorTakesTheSelectionAndGivesDistanceSpeedAndDegrees()
		{
			WithoutConfig(() =>
			{
				FrmMain form = Morning();
				ListView list = App.Get<ListView>(form, "lvPoint");
				// Rows 0 and 2 are 07:00:00 and 07:00:20: 0.22224 km in 20 s is 0.22224 / (20/3600
				// h) = 40.003 km/h.
				list.Items[0].Selected = true;
				list.Items[2].Selected = true;
				App.Pump(100);
				var seen = new ArrayList();
				// Each result is read right after the field it depends on is set, so the dialog
				// must recompute during the text change itself.
				App.When<FrmCalc>(d =>
				{
					Func<string, string> text = n => Ctl<TextBox>(d, n).Text;
					seen.Add(text("edtLat1") + " " + text("edtLon1") + " " + text("edtLat2") + " " + text("edtLon2"));
					// Before rbSphere is checked, the default model gives 0.22223 km.
					seen.Add(double.Parse(text("edtDist")).ToString("0.00000"));
					Ctl<RadioButton>(d, "rbSphere").Checked = true;
					seen.Add(double.Parse(text("edtDist")).ToString("0.00000") + " " + double.Parse(text("edtSpeed")).ToString("0.000"));
					Ctl<TextBox>(d, "edtHeight1").Text = "0.1";
					seen.Add(double.Parse(text("edtDist")).ToString("0.00000"));
					Ctl<TextBox>(d, "edtHeight2").Text = "0.4";
					// The heights act as km: sqrt(0.22224² + 0.3²) = sqrt(0.13939) = 0.37335.
					seen.Add(double.Parse(text("edtDist")).ToString("0.00000"));

					// -12.75 is 12° 45' 0", with the minus on the degrees, which are padded to
					// three digits.
					Ctl<TextBox>(d, "edtConvDec").Text = "-12.75";
					seen.Add(text("edtConvGeoDeg") + " " + text("edtConvGeoMin") + " " + text("edtConvGeoSec"));
					// 36 seconds add 36/3600 = 0.01, so -(12 + 45/60 + 0.01) = -12.76.
					Ctl<TextBox>(d, "edtConvGeoSec").Text = "36";
					seen.Add(text("edtConvDec"));
					d.Close();
				});
				App.Click(form, "Calculator");
				// 0.002 degree north is 0.22224 km on the sphere, 40.003 km/h over the 20 s between the
				// points; the heights count only when both are given (0.3 km apart: 0.37335 km).
				Assert.Equal(new object[] { "47.5 8.5 47.502 8.5", "0.22223", "0.22224 40.003", "0.22224", "0.37335", "-012 45 00", "-12.76" }, seen.ToArray());

				// With m/s chosen in the options, the labels and the values are in metres and m/s.
				Options(form, d => Ctl<ComboBox>(d, "cbSpeed").SelectedIndex = (int)UnitsSpeed.MeterPerSecond);
				list.Items[0].Selected = true;
				list.Items[2].Selected = true;
				seen.Clear();
				App.When<FrmCalc>(d =>
				{
					seen.Add(Ctl<Label>(d, "lblDistance").Text + " " + Ctl<Label>(d, "lblSpeed").Text + " " + double.Parse(Ctl<TextBox>(d, "edtDist").Text).ToString("0.00") + " " + double.Parse(Ctl<TextBox>(d, "edtSpeed").Text).ToString("0.00"));
					d.Close();
				});
				App.Click(form, "Calculator");
				// The calculator opens again with its defaults, no sphere and no heights: 0.22223
				// km is 222.23 m, and 222.23 m / 20 s = 11.11 m/s.
				Assert.Equal(new object[] { "Distance [m] Speed [m/sec] 222.23 11.11" }, seen.ToArray());
				App.Close(form);
			});
		}

		[Fact]
		public void DegreesBeyondTheirRangeShowTheErrorAndNoConversion()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("track10.gpx"));
				var seen = new ArrayList();
				App.When<FrmCalc>(d =>
				{
					ErrorProvider errors = App.Get<ErrorProvider>(d, "errorProvider");
					TextBox dec = Ctl<TextBox>(d, "edtConvDec");
					foreach (string[] dms in new[] { new[] { "181", "0", "0" }, new[] { "10", "60", "0" }, new[] { "10", "0", "60" } })
					{
						// Setting the decimal field first makes the three fields a valid 1° 0' 0".
						// The decimal then keeps the last value that passed, for example 10 once
						// degrees 10 are entered and before 60 minutes are refused.
						dec.Text = "1";
						Ctl<TextBox>(d, "edtConvGeoDeg").Text = dms[0];
						Ctl<TextBox>(d, "edtConvGeoMin").Text = dms[1];
						Ctl<TextBox>(d, "edtConvGeoSec").Text = dms[2];
						seen.Add(errors.GetError(Ctl<TextBox>(d, "edtConvGeoDeg")) + "|" + errors.GetError(Ctl<TextBox>(d, "edtConvGeoMin")) + "|" + errors.GetError(Ctl<TextBox>(d, "edtConvGeoSec")) + "|" + dec.Text);
					}
					d.Close();
				});
				App.Click(form, "Calculator");
				// Each out-of-range field is marked and the decimal field keeps its last good value.
				Assert.Equal(new object[] { "-180..180|||1", "|0..59||10", "||0..59|10" }, seen.ToArray());
				App.Close(form);
			});
		}

		[Fact]
		public void OptionsChangeUnitsTimeIntervalSegmentsAndDistanceAndTheNextStartReadsThemBack()
		{
			WithoutConfig(() =>
			{
				FrmMain form = Morning();
				Options(form, d =>
				{
					Ctl<ComboBox>(d, "cbSpeed").SelectedIndex = (int)UnitsSpeed.MeterPerSecond;
					Ctl<ComboBox>(d, "cbAltitude").SelectedIndex = (int)UnitsLength.Feet;
					Ctl<ComboBox>(d, "cbTime").SelectedIndex = (int)TimeFormats.Time;
					d.Intervall = 5;
					d.RemoveSegments = true;
					d.CalculatingModel = 0;
					// CalculatingTrue 1 adds the height difference to each distance; setting it
					// back to 0 later gives the flat 111.1200 m.
					d.CalculatingTrue = 1;
				});
				string[] header = Array.ConvertAll(new[] { 4, 5, 6 }, i => App.Get<ListView>(form, "lvPoint").Columns[i].Text);
				Assert.Equal(new[] { "Height [ft]", "Distance [m]", "Speed [m/sec]" }, header);
				var rows = App.Rows(form);
				// With segments removed, every row is in segment 1, numbered 1/1 to 1/14, in
				// 5-second steps: row 13 is 65 s after the first point, shown as a time only.
				Assert.Equal(14, rows.Count);
				Assert.Equal("1/14", rows[13][0]);
				Assert.Equal(App.Point(form, 0).Time.AddSeconds(65).ToString("T"), rows[13][1]);
				// 1328.74 ft is 405 m × 3.28084.
				Assert.Equal("1328.74", rows[2][4]);
				// 0.001 degree north on the sphere is 111.12 m, with 5 m of height 111.2324 m.
				Assert.Equal("111.2324", rows[2][5]);
				App.Close(form);

				// This window reads the settings file that the first one wrote, so the headers and
				// all rows must come back unchanged.
				form = Morning(true);
				Assert.Equal(header, Array.ConvertAll(new[] { 4, 5, 6 }, i => App.Get<ListView>(form, "lvPoint").Columns[i].Text));
				Assert.Equal(rows.ConvertAll(r => string.Join(" ", r)), App.Rows(form).ConvertAll(r => string.Join(" ", r)));
				Options(form, d => d.CalculatingTrue = 0);
				Assert.Equal("111.1200", App.Rows(form)[2][5]);
				App.Close(form);
			});
		}

		[Fact]
		public void OptionsFlagErrorsRedAndRemoveThemAndCancelChangesNothing()
		{
			WithoutConfig(() =>
			{
				FrmMain form = Morning();
				Options(form, d => d.DetectErrors = 10);
				ListView list = App.Get<ListView>(form, "lvPoint");
				Assert.Equal(new[] { "1/1", "1/2", "1/3", "2/1", "2/2" }, Column(form, 0));
				Assert.Equal(System.Drawing.Color.Red, list.Items[4].ForeColor);
				Assert.NotEqual(System.Drawing.Color.Red, list.Items[3].ForeColor);
				// The speed-up from standing to 40 km/h, 0.11 g, is flagged too, with the point before it.
				Assert.Equal(System.Drawing.Color.Red, list.Items[1].ForeColor);

				// Removing errors drops four of the five rows, which leaves only 1/3.
				Options(form, d => d.RemoveErrors = true);
				Assert.Equal(new[] { "1/3" }, Column(form, 0));

				// The file is read before the cancelled change; Knots and kept errors would show
				// in the speed header and the rows, so the header, the rows and the file must all
				// stay as they were.
				string config = File.ReadAllText(App.ConfigFile);
				Options(form, d => { d.Speed = UnitsSpeed.Knots; d.RemoveErrors = false; }, "Cancel");
				Assert.Equal(new[] { "1/3" }, Column(form, 0));
				Assert.Equal("Speed [km/h]", list.Columns[6].Text);
				Assert.Equal(config, File.ReadAllText(App.ConfigFile));
				App.Close(form);
			});
		}

		[Fact]
		public void MapFileButtonTakesTheCornersFromTheFileName()
		{
			WithoutConfig(() =>
			{
				// The copy's name carries the corners in the order top, left, bottom, right, as
				// the expected texts show.
				string map = App.Temp("map 48 8 47 9.jpg", "plain.jpg");
				FrmMain form = Morning();
				string[] corners = null;
				// The work is posted to the options dialog's loop. Run inside the timer's handler,
				// the FrmOpt answer would stay first in App's list while the file dialog is open,
				// and App tries only the first answer, so the file dialog would never be answered.
				App.When<FrmOpt>(d => d.BeginInvoke((Action)(() =>
				{
					App.Click(d, "...");
					corners = new[] { "edtMapTop", "edtMapLeft", "edtMapBottom", "edtMapRight" };
					corners = Array.ConvertAll(corners, n => Ctl<TextBox>(d, n).Text);
					App.Click(d, "OK");
				})));
				App.When<ImgFileDialog>(f => { App.Find<TextBox>(f, t => true).Text = map; App.Click(f, "OK"); });
				App.Click(form, "Options");
				App.Pump(200);
				Assert.Equal(new[] { "48", "8", "47", "9" }, corners);
				Assert.Equal(map, FrmMain.Settings.Map);
				// PointF holds longitude as X and latitude as Y: top-left is (8, 48), bottom-right
				// (9, 47).
				Assert.Equal(new System.Drawing.PointF(8, 48), FrmMain.Settings.MapTopLeft);
				Assert.Equal(new System.Drawing.PointF(9, 47), FrmMain.Settings.MapBottomRight);
				App.Close(form);

				form = Morning(true);
				Assert.Equal(map, FrmMain.Settings.Map);
				Assert.Equal(new System.Drawing.PointF(9, 47), FrmMain.Settings.MapBottomRight);
				App.Close(form);
			});
		}

		[Fact]
		public void ChangeDateMovesEveryPointByTheDifferenceAndEqualMomentsChangeNothing()
		{
			App.Run(() =>
			{
				FrmMain form = Morning();
				DateTime[] before = Array.ConvertAll(new[] { 0, 1, 4 }, i => App.Point(form, i).Time);
				App.When<FrmDate>(d =>
				{
					// The target is one day and 90 minutes after the first point, so every point
					// moves by 1 d 1 h 30 min.
					DateTime to = before[0].AddDays(1).AddMinutes(90);
					Ctl<DateTimePicker>(d, "datePicker2").Value = to;
					Ctl<DateTimePicker>(d, "timePicker2").Value = to;
					App.Click(d, "OK");
				});
				App.Click(form, "Date...");
				TimeSpan shift = new TimeSpan(1, 1, 30, 0);
				Assert.Equal(Array.ConvertAll(before, t => t + shift), Array.ConvertAll(new[] { 0, 1, 4 }, i => App.Point(form, i).Time));
				// The main window's timePicker2 follows the moved last point.
				Assert.Equal((before[2] + shift).TimeOfDay, App.Get<DateTimePicker>(form, "timePicker2").Value.TimeOfDay);

				// OK without touching the pickers must leave the points where the first change put
				// them.
				App.When<FrmDate>(d => App.Click(d, "OK"));
				App.Click(form, "Date...");
				Assert.Equal(before[0] + shift, App.Point(form, 0).Time);
				App.Close(form);
			});
		}

		[Fact]
		public void SpeedStatisticsListRunsAndFileAndOkOrDoubleClickSelectsThePoint()
		{
			App.Run(() =>
			{
				FrmMain form = Morning();
				ListView list = App.Get<ListView>(form, "lvPoint");
				var seen = new ArrayList();
				App.When<FrmSpeed>(d =>
				{
					ListView speeds = Ctl<ListView>(d, "lvSpeed");
					foreach (ListViewItem item in speeds.Items) seen.Add(item.Text);
					// Selecting the first speed, 48.27 km/h, fills the labels: 10 s of 70 s is
					// 14.29%, and 0.1341 km in 10 s is about 48.27 km/h.
					speeds.Items[0].Selected = true;
					foreach (string n in new[] { "Distance", "Timespan", "AvgSpeed" }) seen.Add(Ctl<Label>(d, "lbl" + n).Text + ": " + Ctl<TextBox>(d, "edt" + n).Text);
					// After these rows, seen holds 5 speeds, 3 label lines, the run rows at
					// indexes 8 to 19 and the file line at 20.
					foreach (ListViewItem item in Ctl<ListView>(d, "lvRun").Items) seen.Add(item.Text + " " + item.SubItems[1].Text + " " + item.SubItems[2].Text);
					object file = App.Get<PropertyGrid>(d, "propertyGridFile").SelectedObject;
					PropertyDescriptor tracks = TypeDescriptor.GetProperties(file)["TrackCount"];
					seen.Add(tracks.Category + " " + tracks.DisplayName + " " + tracks.GetValue(file));
					App.Click(d, "OK");
				});
				App.Click(form, "Speed");
				App.Pump(100);
				Assert.Equal(new object[] { "48.27", "40.00", "40.00", "12.07", "0.00",
					"Distance at >= 48.27 km/h: 0.1341 km [27.34%]", "Time at >= 48.27 km/h: 00:00:10 [14.29%]", "Average speed at >= 48.27 km/h: 48.2744 km/h",
					"2 seconds 48.27 3" }, seen.GetRange(0, 9).ToArray());
				Assert.Equal(new object[] { "60 seconds 22.76 1", "250 m 22.76 1", "1 nm 0.00 0", "File Tracks 2" }, new[] { seen[12], seen[15], seen[19], seen[20] });
				// OK selects the chosen speed's point, row 4, in the main list.
				Assert.Equal(new[] { 4 }, list.SelectedIndices.Cast<int>().ToArray());

				App.When<FrmSpeed>(d =>
				{
					ListView speeds = Ctl<ListView>(d, "lvSpeed");
					System.Drawing.Rectangle r = speeds.RectangleToScreen(speeds.Items[3].Bounds);
					// A double click through xdotool on row 3 closes the dialog and selects that
					// point; the handler does not close the dialog itself.
					System.Diagnostics.Process.Start("xdotool", "mousemove " + (r.X + 10) + " " + (r.Y + r.Height / 2) + " click --repeat 2 1").WaitForExit();
				});
				App.Click(form, "Speed");
				App.Pump(100);
				Assert.Equal(new[] { 3 }, list.SelectedIndices.Cast<int>().ToArray());
				App.Close(form);
			});
		}
	}
}
