using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Shared.Tools.Exif;
using Xunit;

namespace Jasta.Tests
{
	public class ViewTests
	{
		/// <summary>The main window with all tracks of the file listed.</summary>
		static FrmMain StartAllTracks(string file)
		{
			FrmMain form = App.Start(file);
			App.Get<ComboBox>(form, "cbTracks").SelectedIndex = 2;
			App.Pump(200);
			return form;
		}

		static void Select(FrmMain form, int index)
		{
			ListView list = App.Get<ListView>(form, "lvPoint");
			list.SelectedItems.Clear();
			list.Items[index].Selected = true;
			list.Items[index].Focused = true;
			App.Pump(200);
		}

		static T Open<T>(FrmMain form, string box, string field) where T : Form
		{
			App.Get<CheckBox>(form, box).Checked = true;
			App.Pump(300);
			return App.Get<T>(form, field);
		}

		/// <summary>Save writes the picture, of that size, in each format of the filter.</summary>
		static void SavesInEveryFormat(Form view, Size size)
		{
			ImageFormat[] formats = { ImageFormat.Jpeg, ImageFormat.Gif, ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Tiff, ImageFormat.Wmf };
			string[] extensions = { ".jpg", ".gif", ".png", ".bmp", ".tiff", ".wmf" };
			for (int i = 0; i < formats.Length; i++)
			{
				string file = Path.Combine(Path.GetTempPath(), "jasta-tests", "view" + extensions[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.Delete(file);
				App.AnswerFileDialog(file, i + 1);
				App.Click(view, "Save...");
				using (Image saved = Image.FromFile(file))
				{
					Assert.Equal(formats[i].Guid, saved.RawFormat.Guid);
					Assert.Equal(size, saved.Size);
				}
				File.Delete(file);
			}
		}

		/// <summary>
		/// Copy, and the picture it put on the clipboard. Mono's X11 clipboard keeps an image only in the
		/// process that put it there (it does not serve one through X, so Clipboard.GetImage finds
		/// none): it is read from that store.
		/// </summary>
		static Bitmap CopyToClipboard(Form view)
		{
			Clipboard.Clear();
			App.Click(view, "Copy");
			object store = App.Get<object>(typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11"), "Clipboard");
			return new Bitmap((Image)App.Call(store, "GetImage"));
		}

		[Fact]
		public void ProfileIsRedUpToTheSelectedPointWithItsValuesAndCopiesAndSaves()
		{
			App.Run(() =>
			{
				FrmMain form = StartAllTracks(App.Data("tracks11.gpx"));
				FrmProfile profile = Open<FrmProfile>(form, "chkProfile", "frmProfile");
				Select(form, 3);
				StatusBar status = App.Find<StatusBar>(profile, s => true);
				Assert.Equal(new[] { "Height: 412.000 m", "Gradient: 1.49 %", "Uphill: 0.356 [km]", "Downhill: 0.000 [km]" },
					Array.ConvertAll(new StatusBarPanel[] { status.Panels[0], status.Panels[1], status.Panels[2], status.Panels[3] }, p => p.Text));

				// The fourth point lies at 0.3568 of 2.2252 km: x 160 of the 1000 wide profile.
				Bitmap copy = CopyToClipboard(profile);
				Assert.Equal(new Size(1000, 200), copy.Size);
				Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(150, 190).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), copy.GetPixel(170, 190).ToArgb());

				SavesInEveryFormat(profile, new Size(1000, 200));
				App.Close(form);
			});
		}

		/// <summary>Whether the polar picture shows text at the top of its rim, drawn there as the diagram draws its labels.</summary>
		static bool DrawnAtRimTop(Bitmap copy, string text)
		{
			using (Bitmap expected = new Bitmap(copy.Width, copy.Height))
			using (Graphics g = Graphics.FromImage(expected))
			using (Font font = new Font("Times New Roman", 8))
			{
				g.Clear(Color.White);
				SizeF size = g.MeasureString(text, font);
				RectangleF at = new RectangleF(copy.Width / 2 - size.Width / 2, copy.Height / 2 - Math.Min(copy.Width, copy.Height) / 2, size.Width, size.Height);
				g.DrawString(text, font, Brushes.DarkBlue, at);
				// The rim's circle crosses the label's top rows.
				for (int y = (int)at.Top + 3; y < at.Bottom; y++)
					for (int x = (int)at.Left; x < at.Right; x++)
						if (expected.GetPixel(x, y).ToArgb() != Color.White.ToArgb() && expected.GetPixel(x, y) != copy.GetPixel(x, y)) return false;
				return true;
			}
		}

		[Fact]
		public void PolarShowsTopSpeedsAndTheSelectedSpeedWithTheWindSliderThatFollowsResizing()
		{
			App.Run(() =>
			{
				FrmMain form = StartAllTracks(App.Data("tracks11.gpx"));
				FrmPolar polar = Open<FrmPolar>(form, "chkPolar", "frmPolar");
				Select(form, 3);
				// Mean heading 45 of the moving points: the wind from 225, drawn at the bottom, so heading 45 points up.
				Label wind = App.Get<Label>(polar, "lblWind2");
				Assert.Equal("225° SW", wind.Text);
				Bitmap copy = CopyToClipboard(polar);
				int x = copy.Width / 2, y = copy.Height / 2, r = Math.Min(copy.Width, copy.Height) / 2 - 25;
				// The scale is 50 km/h: the point's 12.07 km/h in red, the top 48.27 km/h at heading 45 in blue beyond it.
				Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(x, y - r * 10 / 50).ToArgb());
				Assert.Equal(Color.DarkBlue.ToArgb(), copy.GetPixel(x, y - r * 40 / 50).ToArgb());

				TrackBar slider = App.Get<TrackBar>(polar, "trackBarWindDirection");
				foreach (var w in new[] { Tuple.Create(100, "100° E"), Tuple.Create(200, "200° SSW"), Tuple.Create(350, "350° N"), Tuple.Create(13, "13° NNE") })
				{
					slider.Value = w.Item1;
					Assert.Equal(w.Item2, wind.Text);
				}

				// With the wind from 90° the top of the rim is the heading 270°.
				slider.Value = 90;
				Assert.True(DrawnAtRimTop(CopyToClipboard(polar), "270°"));

				// Each compass label stays under its place on the slider (N, E, S, W, N at 0, 1/4, 1/2, 3/4, 1 of its width) and below it.
				string[] names = { "lblN0", "lblE90", "lblS180", "lblW270", "lblN360" };
				Func<int, int> under = i => { Label l = App.Get<Label>(polar, names[i]); return l.Left + l.Width / 2 - slider.Left - slider.Width * i / 4; };
				Func<int, int> below = i => App.Get<Label>(polar, names[i]).Top - slider.Bottom;
				int[] before = new int[5], gap = new int[5];
				for (int i = 0; i < 5; i++) { before[i] = under(i); gap[i] = below(i); }
				polar.Size = new Size(polar.Width + 200, polar.Height + 100);
				App.Pump(200);
				for (int i = 0; i < 5; i++)
				{
					Assert.InRange(under(i) - before[i], -1, 1);
					Assert.Equal(gap[i], below(i));
				}

				SavesInEveryFormat(polar, App.Get<PictureBox>(polar, "pictureBoxPolar").Size);
				App.Close(form);

				// Headings of 10 and 350 average to north, so the wind is taken from the south.
				form = App.Start(App.Data("north.gpx"));
				Assert.Equal("180° S", App.Get<Label>(Open<FrmPolar>(form, "chkPolar", "frmPolar"), "lblWind2").Text);
				App.Close(form);
			});
		}

		/// <summary>The side of the shown picture that holds the red top of the test pictures.</summary>
		static string RedSide(FrmPicture view)
		{
			Bitmap b = (Bitmap)App.Get<PictureBox>(view, "pictureBox").Image;
			if (b == null) return "none";
			int w = b.Width - 1, h = b.Height - 1;
			var sides = new[] { Tuple.Create("top", b.GetPixel(w / 2, 0)), Tuple.Create("right", b.GetPixel(w, h / 2)), Tuple.Create("bottom", b.GetPixel(w / 2, h)), Tuple.Create("left", b.GetPixel(0, h / 2)) };
			Array.Sort(sides, (p, q) => (q.Item2.R - q.Item2.B).CompareTo(p.Item2.R - p.Item2.B));
			return sides[0].Item1;
		}

		static string Shown(FrmPicture view)
		{
			return App.Get<Button>(view, "btnImageFile").Text + " " + RedSide(view);
		}

		[Fact]
		public void PicturesShowTheFirstAfterThePointTurnedAndFromAnotherFolderOrAChosenFile()
		{
			App.Run(() =>
			{
				string dir = Path.Combine(Path.GetTempPath(), "jasta-tests", "pictures");
				if (Directory.Exists(dir)) Directory.Delete(dir, true);
				Directory.CreateDirectory(Path.Combine(dir, "sub"));
				string track = Path.Combine(dir, "tracks11.gpx");
				File.Copy(App.Data("tracks11.gpx"), track);
				FrmMain form = StartAllTracks(track);
				Func<int, DateTime> time = i => App.Point(form, i).Time;
				// a.jpg (turned by EXIF) 5 s after the second point, b.jpg at the sixth point, sub/c.jpg 2 s after the first.
				foreach (var p in new[] { Tuple.Create("a.jpg", "tagged.jpg", time(1).AddSeconds(5)), Tuple.Create("b.jpg", "plain.jpg", time(5)), Tuple.Create("sub/c.jpg", "plain.jpg", time(0).AddSeconds(2)) })
				{
					File.Copy(App.Data(p.Item2), Path.Combine(dir, p.Item1));
					File.SetLastWriteTime(Path.Combine(dir, p.Item1), p.Item3);
				}
				FrmPicture view = Open<FrmPicture>(form, "chkPicture", "frmPicture");
				Assert.Equal(dir, App.Get<TextBox>(view, "edtImgDir").Text);
				Assert.Equal("/a.jpg right", Shown(view));
				ExifInfo exif = (ExifInfo)App.Get<PropertyGrid>(view, "propertyGridDetails").SelectedObject;
				Assert.Equal("TestMake", exif.EquipMake);
				Assert.Equal(ImgOrientation.Right_top, exif.Orientation);
				Select(form, 1);
				Assert.Equal("/a.jpg right", Shown(view));
				App.Click(view, "↻");
				Assert.Equal("/a.jpg bottom", Shown(view));
				App.Click(view, "↺");
				App.Click(view, "↺");
				Assert.Equal("/a.jpg top", Shown(view));
				Select(form, 5);
				Assert.Equal("/b.jpg top", Shown(view));
				Select(form, 7);
				Assert.Equal(App.Text("LBL_NOFILE") + " none", Shown(view));

				Select(form, 0);
				App.Get<CheckBox>(view, "chkSubdir").Checked = true;
				Assert.Equal("/sub/c.jpg top", Shown(view));

				// Another folder, from the folder dialog (Mono's own): its picture for the same point.
				App.When(f =>
				{
					FolderBrowserDialog d = f.GetType().Name == "DialogForm" ? App.Get<CommonDialog>(f, "owner") as FolderBrowserDialog : null;
					if (d == null) return false;
					d.SelectedPath = Path.Combine(dir, "sub");
					App.Get<Button>(d, "okButton").PerformClick();
					return true;
				});
				App.Click(view, "...");
				Assert.Equal(Path.Combine(dir, "sub"), App.Get<TextBox>(view, "edtImgDir").Text);
				Assert.Equal("/c.jpg top", Shown(view));

				// A chosen file takes the point's time when the user says yes, and keeps its own on no.
				foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
				{
					App.AnswerFileDialog(Path.Combine(dir, "sub", "c.jpg"), 1);
					App.AnswerMessage(answer);
					App.Click(view, App.Get<Button>(view, "btnImageFile").Text);
					Assert.Equal(new[] { App.Text("ASK_SETFILETIME") }, App.Messages.ToArray());
					App.Messages.Clear();
					Assert.Equal(answer == DialogResult.Yes ? time(0) : time(0).AddSeconds(2), File.GetLastWriteTime(Path.Combine(dir, "sub", "c.jpg")));
					Assert.Equal(File.GetLastWriteTime(Path.Combine(dir, "sub", "c.jpg")).ToString(), App.Get<Label>(view, "lblImgTime").Text);
					Assert.Equal("/c.jpg top", Shown(view));
				}

				// One from a folder of a shorter path shows its whole path; a file that holds no picture shows none.
				foreach (var chosen in new[] { Tuple.Create(App.Temp("outside.jpg", "plain.jpg"), 1, "top"), Tuple.Create(App.Temp("notes.txt", "notrack.txt"), 3, "none") })
				{
					App.AnswerFileDialog(chosen.Item1, chosen.Item2);
					App.AnswerMessage(DialogResult.No);
					App.Click(view, App.Get<Button>(view, "btnImageFile").Text);
					Assert.Equal(chosen.Item1 + " " + chosen.Item3, Shown(view));
				}
				App.Close(form);
				Directory.Delete(dir, true);
			});
		}

		[Fact]
		public void ViewsAgainstTheMainWindowFollowItAndClosingAViewUnchecksItsBox()
		{
			App.Run(() =>
			{
				FrmMain form = StartAllTracks(App.Data("tracks11.gpx"));
				FrmProfile profile = Open<FrmProfile>(form, "chkProfile", "frmProfile");
				FrmPolar polar = Open<FrmPolar>(form, "chkPolar", "frmPolar");
				Assert.Equal(new Point(form.Left, form.Bottom), profile.Location);
				// The polar view, dragged away from the edge, no longer follows.
				polar.Location = new Point(form.Right + 40, form.Top);
				App.Pump(200);
				Point away = polar.Location;

				Process.Start("xdotool", "search --name ^Jasta$ windowmove 60 40").WaitForExit();
				App.Pump(() => form.Location == new Point(60, 40), 5000);
				App.Pump(300);
				Assert.Equal(new Point(form.Left, form.Bottom), profile.Location);
				Assert.Equal(away, polar.Location);

				foreach (string box in new[] { "chkProfile", "chkPolar" })
				{
					App.Get<Form>(form, box == "chkProfile" ? "frmProfile" : "frmPolar").Close();
					App.Pump(200);
					Assert.False(App.Get<CheckBox>(form, box).Checked);
				}
				App.Close(form);
			});
		}
	}
}
