/*
 * Drives the main window's export paths end to end: saving the track list as GPX, KML, HTML, CSV
 * and text through the save dialog, printing and previewing, copying to the clipboard, and handing
 * files to the desktop opener and help viewer. The static constructor puts the stubs folder first
 * on PATH and points both the opener and the help viewer at one log file. That way each request to
 * open something leaves a line that Opened reads back. Each test picks a track from tracks11.gpx,
 * queues dialog and message answers before acting, and compares the written files with the rows
 * the list shows.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Shared.Tools.ListView;
using FileDialog = Shared.Forms.FileDialog;
using Xunit;

namespace Jasta.Tests
{
	public class ExportTests
	{
		/// <summary>
		/// Shared by every test. Start deletes it, so Opened only sees what the current test
		/// caused.
		/// </summary>
		static readonly string Log = Path.Combine(Path.GetTempPath(), "jasta-tests", "opened.log");

		/// <summary>The desktop's opener and help viewer are the stand-in of stubs/, as .ci/run sets them.</summary>
		static ExportTests()
		{
			// The stubs folder lies four folders up from the test assembly's folder. PATH is
			// prefixed rather than replaced, so other tools stay reachable.
			string stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "..", "..", "..", "..", "stubs"));
			Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Path.Combine(stubs, "xdg-open"));
			Environment.SetEnvironmentVariable("XDG_OPEN_LOG", Log);
			Directory.CreateDirectory(Path.GetDirectoryName(Log));
		}

		static FrmMain Start(int track)
		{
			// Cleared first, because Opened waits for the file to exist.
			File.Delete(Log);
			FrmMain form = App.Start(App.Data("tracks11.gpx"));
			// Index 2 is "All tracks", after the two named tracks. The selection is then cleared
			// so exports cover the whole list.
			App.Get<ComboBox>(form, "cbTracks").SelectedIndex = track;
			App.Pump(100);
			List(form).SelectedItems.Clear();
			return form;
		}

		static ListView List(FrmMain form) { return App.Get<ListView>(form, "lvPoint"); }

		static string[] Opened()
		{
			// Waits up to five seconds for the log to appear, then a little longer so a write in
			// progress has finished before reading.
			App.Pump(() => File.Exists(Log), 5000);
			App.Pump(200);
			return File.ReadAllLines(Log);
		}

		/// <summary>Saves through the Save button's dialog as type (1 GPX .. 5 text) to a new temp file.</summary>
		static string Save(FrmMain form, int type, string name, params DialogResult[] answers)
		{
			// Deleted first so a file from an earlier run can neither raise the overwrite question
			// nor pass the checks.
			string path = Path.Combine(Path.GetTempPath(), "jasta-tests", name);
			File.Delete(path);
			SaveTo(form, type, path, answers);
			return path;
		}

		/// <summary>The message boxes that follow the dialog get answers.</summary>
		static void SaveTo(FrmMain form, int type, string path, params DialogResult[] answers)
		{
			// The dialog handler and the message answers are set up before the click, so they are
			// in place when the Save button brings them up.
			App.When<FileDialog>(d =>
			{
				d.FilterIndex = type;
				// The dialog's first TextBox is taken as its file name field.
				App.Find<TextBox>(d, t => true).Text = path;
				App.Click(d, "OK");
			});
			foreach (DialogResult answer in answers) App.AnswerMessage(answer);
			App.Click(form, "Save...");
			App.Pump(100);
		}

		[Fact]
		public void SaveAsGpxOpensAgainWithTheSamePoints()
		{
			App.Run(() =>
			{
				FrmMain form = Start(2);
				List<string[]> rows = App.Rows(form);
				string path = Save(form, 1, "saved.gpx");
				XmlDocument saved = new XmlDocument();
				saved.Load(path);
				XmlElement bounds = (XmlElement)saved.GetElementsByTagName("bounds")[0];
				// The saved GPX carries a bounds element with the extreme coordinates of the
				// points written.
				Assert.Equal(new[] { "47.5", "8.5", "47.51", "8.523" }, new[] { "minlat", "minlon", "maxlat", "maxlon" }.Select(bounds.GetAttribute).ToArray());
				// Reopening the saved file must rebuild the same track names, the same rows and
				// both waypoints.
				App.Call(form, "OpenFile", path);
				App.Get<ComboBox>(form, "cbTracks").SelectedIndex = 2;
				App.Pump(100);
				Assert.Equal(new object[] { "Morning", "Evening", "All tracks" }, App.Get<ComboBox>(form, "cbTracks").Items.Cast<object>().ToArray());
				Assert.Equal(rows, App.Rows(form));
				Assert.Equal(2, App.Get<System.Collections.ArrayList>(form, "arWaypoint").Count);

				// A waypoint without a time is kept, with no question, and written again without one.
				bool asked = false, opened = false;
				// The handler answers any FrmMsgCancelSkipAll with Skip and records that it did.
				// It returns opened, which turns true only after OpenFile, so asked staying false
				// shows no question came up.
				App.When(f => { if (f is FrmMsgCancelSkipAll) { asked = true; App.Click(f, "Skip"); return true; } return opened; });
				App.Call(form, "OpenFile", App.Data("waypoint.gpx"));
				opened = true;
				App.Pump(100);
				Assert.False(asked);
				Assert.Equal("Hut", ((GpsPoint)App.Get<System.Collections.ArrayList>(form, "arWaypoint")[0]).Name);
				saved.Load(Save(form, 1, "waypoint.gpx"));
				XmlElement wpt = (XmlElement)saved.GetElementsByTagName("wpt")[0];
				Assert.Equal("Hut", wpt["name"].InnerText);
				Assert.Null(wpt["time"]);
				App.Close(form);
			});
		}

		[Fact]
		public void SaveAsKmlWritesWaypointsAFolderPerTrackAndTheCentreAndYesOpensIt()
		{
			App.Run(() =>
			{
				FrmMain form = Start(2);
				string path = Save(form, 2, "saved.kml", DialogResult.Yes);
				// Exactly one message, the ASK_OPEN_KML question, is answered Yes. After that the
				// KML path must reach the opener.
				Assert.Equal(new[] { App.Text("ASK_OPEN_KML") }, App.Messages.ToArray());
				Assert.Equal(new[] { path }, Opened());

				XmlDocument kml = new XmlDocument();
				kml.Load(path);
				// The KML has a default namespace, so XPath needs a prefix bound to it to match
				// any element.
				XmlNamespaceManager ns = new XmlNamespaceManager(kml.NameTable);
				ns.AddNamespace("k", kml.DocumentElement.NamespaceURI);
				Assert.Equal(2, kml.SelectNodes("//k:Folder[@name='Waypoints']/k:Placemark", ns).Count);
				Assert.Equal(new[] { "Morning", "Evening" }, kml.SelectNodes("//k:Folder[@name='Tracks']/k:Folder/@name", ns).Cast<XmlNode>().Select(n => n.Value).ToArray());
				// The Morning folder's coordinates text holds one line per point. Blank lines from
				// indentation are dropped, leaving the 5 points the list shows.
				Assert.Equal(5, kml.SelectSingleNode("//k:Folder[@name='Morning']//k:coordinates", ns).InnerText.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Count(l => l.Trim() != ""));
				GpxFileInfo info = App.Get<GpxFileInfo>(form, "gpxFileInfo");
				// The LookAt centre is the midpoint of the file's bounds. It is parsed with the
				// invariant culture because KML writes a dot, and compared to 6 decimals.
				Assert.Equal((info.MinLatitude + info.MaxLatitude) / 2, double.Parse(kml.SelectSingleNode("//k:LookAt/k:latitude", ns).InnerText, System.Globalization.CultureInfo.InvariantCulture), 6);
				Assert.Equal((info.MinLongitude + info.MaxLongitude) / 2, double.Parse(kml.SelectSingleNode("//k:LookAt/k:longitude", ns).InnerText, System.Globalization.CultureInfo.InvariantCulture), 6);
				App.Close(form);
			});
		}

		[Fact]
		public void SaveAsHtmlCsvAndTextWriteTheHeaderAndTheRows()
		{
			App.Run(() =>
			{
				FrmMain form = Start(0);
				List<string[]> rows = App.Rows(form);
				string header = List(form).Columns[0].Text;

				string html = File.ReadAllText(Save(form, 3, "saved.html"));
				Assert.Contains("<th>" + header + "</th>", html);
				// The header and each row open with <tr>, so splitting on it gives rows.Count + 2
				// pieces. For example, Morning's 5 rows give 6 tags, 7 pieces, and 6 after
				// subtracting one.
				Assert.Equal(rows.Count + 1, html.Split(new[] { "<tr>" }, StringSplitOptions.None).Length - 1);
				Assert.Contains("<td>" + rows[1][2] + "</td>", html);

				// CSV uses the current culture's list separator, so the expectation reads the same
				// setting. csv[0] is the header, so rows[1] is csv[2].
				string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
				string[] csv = File.ReadAllLines(Save(form, 4, "saved.csv"));
				Assert.Equal(rows.Count + 1, csv.Length);
				Assert.StartsWith(header + sep, csv[0]);
				Assert.Equal(string.Join(sep, rows[1]), csv[2]);

				string[] text = File.ReadAllLines(Save(form, 5, "saved.txt"));
				// Text output is tab-separated with the header first, so rows[4] appears as
				// text[5].
				Assert.Equal(string.Join("\t", rows[4]), text[5]);
				App.Close(form);
			});
		}

		[Fact]
		public void SelectedRowsOnlyAreSavedWhenTheExportPropertiesSaySo()
		{
			App.Run(() =>
			{
				FrmMain form = Start(2);
				List<string[]> rows = App.Rows(form);
				List(form).Items[1].Selected = true;
				List(form).Items[6].Selected = true;
				App.Pump(100);
				// With two rows selected, only those are written after the header, which Skip(1)
				// drops.
				Assert.Equal(new[] { rows[1], rows[6] }.Select(r => string.Join("\t", r)), File.ReadAllLines(Save(form, 5, "selected.txt")).Skip(1));

				XmlDocument gpx = new XmlDocument();
				gpx.Load(Save(form, 1, "selected.gpx"));
				// The GPX export keeps both track elements but only the two selected points.
				Assert.Equal(new[] { "Morning", "Evening" }, gpx.GetElementsByTagName("trk").Cast<XmlElement>().Select(t => t["name"].InnerText).ToArray());
				Assert.Equal(2, gpx.GetElementsByTagName("trkpt").Count);

				// The save dialog's properties button turns the preset off.
				string path = Path.Combine(Path.GetTempPath(), "jasta-tests", "all.txt");
				// The properties button is the dialog's button with empty text. BeginInvoke defers
				// its click to the dialog's message loop, and the click opens FrmExportProperties.
				App.When<FileDialog>(d => d.BeginInvoke((Action)(() => App.Find<Button>(d, b => b.Text == "").PerformClick())));
				App.When<FrmExportProperties>(f =>
				{
					((LvExportProperties)App.Find<PropertyGrid>(f, g => true).SelectedObject).SelectedRows = false;
					App.Click(f, "OK");
				});
				App.When<FileDialog>(d =>
				{
					d.FilterIndex = 5;
					App.Find<TextBox>(d, t => true).Text = path;
					App.Click(d, "OK");
				});
				File.Delete(path);
				App.Click(form, "Save...");
				App.Pump(100);
				// With the preset off, every row plus the header is written even though two rows
				// are still selected.
				Assert.Equal(rows.Count + 1, File.ReadAllLines(path).Length);
				App.Close(form);
			});
		}

		[Fact]
		public void AnExistingFileIsReplacedOnlyAfterYes()
		{
			App.Run(() =>
			{
				FrmMain form = Start(0);
				string path = Path.Combine(Path.GetTempPath(), "jasta-tests", "existing.csv");
				File.WriteAllText(path, "old");
				// No keeps the old content. Yes replaces it with the header and the 5 rows of
				// track 0, 6 lines in all.
				SaveTo(form, 4, path, DialogResult.No);
				Assert.Equal(new[] { App.Text("ASK_OVERWRITE") }, App.Messages.ToArray());
				Assert.Equal("old", File.ReadAllText(path));
				SaveTo(form, 4, path, DialogResult.Yes);
				Assert.Equal(6, File.ReadAllLines(path).Length);
				App.Close(form);
			});
		}

		[Fact]
		public void EarthViewerButtonWritesTheTemporaryKmlAndOpensIt()
		{
			App.Run(() =>
			{
				FrmMain form = Start(1);
				App.Get<Button>(form, "btnGoogle").PerformClick();
				// The button writes a fixed file name in the temp folder. With track 1 chosen, its
				// last Folder is Evening.
				string path = Path.Combine(Path.GetTempPath(), "jasta_tmp.kml");
				Assert.Equal(new[] { path }, Opened());
				XmlDocument kml = new XmlDocument();
				kml.Load(path);
				Assert.Equal("Evening", kml.GetElementsByTagName("Folder").Cast<XmlElement>().Last().GetAttribute("name"));
				App.Close(form);
			});
		}

		[Fact]
		public void PrintAndPreviewPrintTheListOverAsManyPagesAsNeeded()
		{
			App.Run(() =>
			{
				// 150 points, more than one printed page holds.
				FrmMain form = App.Start(LongTrack(150));
				int pages = 0;
				App.When(f =>
				{
					PrintPreviewDialog d = f as PrintPreviewDialog;
					// The page list is read from a private field of the preview control. Until it
					// is filled, the handler returns false and leaves the form alone.
					PreviewPageInfo[] infos = d == null ? null : App.Get<PreviewPageInfo[]>(App.Find<PrintPreviewControl>(d, c => true), "page_infos");
					if (infos == null) return false;
					pages = infos.Length;
					d.Close();
					return true;
				});
				App.Click(form, "Preview");
				Assert.True(pages >= 3, pages + " pages");

				// The printout is looked for as a PDF in the PDF folder under HOME. Only a
				// non-empty file written since just before the click counts.
				string pdf = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
				DateTime since = DateTime.Now.AddSeconds(-1);
				App.When(f => { Button ok = f.AcceptButton as Button; if (f.GetType().Name != "DialogForm" || ok == null) return false; ok.PerformClick(); return true; });
				App.Click(form, "Print");
				Func<FileInfo> printed = () => new DirectoryInfo(pdf).Exists ? new DirectoryInfo(pdf).GetFiles("*.pdf").FirstOrDefault(p => p.LastWriteTime >= since && p.Length > 0) : null;
				// Allows up to 30 seconds for the file to appear, then one more second so writing
				// can finish.
				App.Pump(() => printed() != null, 30000);
				App.Pump(1000);
				FileInfo file = printed();
				string content = Encoding.ASCII.GetString(File.ReadAllBytes(file.FullName));
				// pdftotext -layout keeps each printed row on one text line, so rows can be
				// matched by pattern. The "-" sends the text to standard output.
				System.Diagnostics.Process text = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", "-layout \"" + file.FullName + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
				string[] lines = text.StandardOutput.ReadToEnd().Split('\n');
				file.Delete();
				// Page objects are counted in the raw PDF, where [^s] skips the /Pages tree node.
				// The count must equal the number of preview pages.
				Assert.Equal(pages, System.Text.RegularExpressions.Regex.Matches(content, @"/Type\s*/Page[^s]").Count);
				// Each page starts with the whole header, each header apart from the next; every row is printed once.
				string header = string.Join(" +", List(form).Columns.Cast<ColumnHeader>().Where(c => c.Text.Length > 0).Select(c => System.Text.RegularExpressions.Regex.Escape(c.Text)));
				Assert.Equal(pages, lines.Count(l => System.Text.RegularExpressions.Regex.IsMatch(l.Trim(), "^" + header + "$")));
				// The first word of every row line, 1/1 through 1/150 in order, shows that no row
				// is lost or repeated across page breaks.
				Assert.Equal(Enumerable.Range(1, 150).Select(i => "1/" + i), lines.Select(l => l.Trim().Split(' ')[0]).Where(w => w.StartsWith("1/")));
				// Traces the last point: i = 149 gives 08:02:29, shown as 00:02:29 after the first
				// point, and latitude 47.0149.
				Assert.Contains(lines, l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^1/150 +00:02:29 +47\.014900 +8\.500000 +400\.00 +1\.6557 +40\.00 .* 000$"));
				App.Close(form);
			});
		}

		[Fact]
		public void CopyPutsTheRowsOrTheSelectedOnesOnTheClipboard()
		{
			App.Run(() =>
			{
				FrmMain form = Start(0);
				List<string[]> rows = App.Rows(form);
				App.Click(form, "Copy");
				// TrimEnd drops the final newline, leaving the header plus one line per row.
				string[] lines = Clipboard.GetText().TrimEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
				Assert.Equal(rows.Count + 1, lines.Length);
				Assert.Equal(List(form).Columns[0].Text, lines[0].Split('\t')[0]);

				List(form).Items[3].Selected = true;
				App.Click(form, "Copy");
				lines = Clipboard.GetText().TrimEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
				// With one row selected, the clipboard holds the header and only that row.
				Assert.Equal(string.Join("\t", rows[3]), lines.Single(l => l != lines[0]));
				App.Close(form);
			});
		}

		[Fact]
		public void HelpOpensTheHelpFileShippedWithTheProgram()
		{
			App.Run(() =>
			{
				FrmMain form = Start(0);
				string folder = Environment.CurrentDirectory;
				// The current directory is moved away, so the help file must be found beside the
				// assembly and not relative to where the program started.
				Environment.CurrentDirectory = Path.GetTempPath();
				App.Click(form, "Help");
				Environment.CurrentDirectory = folder;
				string help = Path.Combine(Path.GetDirectoryName(typeof(FrmMain).Assembly.Location), App.Text("PATH_HELPFILE"));
				Assert.Equal(new[] { help }, Opened());
				Assert.True(File.Exists(help));
				App.Close(form);
			});
		}

		/// <summary>A GPX file of one track with n points, a longer list than a page holds.</summary>
		static string LongTrack(int n)
		{
			StringBuilder gpx = new StringBuilder("<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><name>Long</name><trkseg>");
			for (int i = 0; i < n; i++)
			{
				// Point i gets latitude 47 plus i as four digits, and the time 08:mm:ss counted
				// from i seconds. For example, i = 61 gives 47.0061 at 08:01:01.
				gpx.AppendFormat("<trkpt lat=\"47.{0:D4}\" lon=\"8.5\"><ele>400</ele><time>2020-05-01T08:{1:D2}:{2:D2}Z</time></trkpt>", i, i / 60, i % 60);
			}
			string path = Path.Combine(Path.GetTempPath(), "jasta-tests", "long.gpx");
			File.WriteAllText(path, gpx.Append("</trkseg></trk></gpx>").ToString());
			return path;
		}
	}
}
