/*
 * Exercises the main window as a user would: opening GPX and NMEA files from the command line, the
 * open dialog or the recent-files list, narrowing by time, selecting and deleting rows, switching
 * language, and reporting broken files and handler exceptions. Most tests run in-process through
 * App and reach controls by field name. The error-dialog test instead launches a separate mono
 * process, drives it with xdotool and counts running copies by scanning /proc.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FileDialog = Shared.Forms.FileDialog;
using Shared.Tools.AppError;
using Xunit;

namespace Jasta.Tests
{
	public class MainWindowTests
	{
		static ComboBox Tracks(FrmMain form) { return App.Get<ComboBox>(form, "cbTracks"); }

		static string Status(FrmMain form, string panel) { return App.Get<StatusBarPanel>(form, panel).Text; }

		/// <summary>Moves the start and end time by these seconds in their pickers, as a user does, and Refresh.</summary>
		static void Narrow(FrmMain form, int start, int end)
		{
			// A positive number of seconds moves a picker later and a negative one earlier. For
			// example, Narrow(form, 60, -60) trims a minute off each end.
			foreach (var change in new[] { Tuple.Create("timePicker1", start), Tuple.Create("timePicker2", end) })
			{
				DateTimePicker picker = App.Get<DateTimePicker>(form, change.Item1);
				picker.Focus();
				picker.Value = picker.Value.AddSeconds(change.Item2);
			}
			App.Click(form, "Refresh");
			App.Pump(100);
		}

		[Fact]
		public void Gpx11FileOnTheCommandLineListsTheChosenTrack()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("tracks11.gpx"));
				ComboBox tracks = Tracks(form);
				// Two named tracks plus "All tracks", which lists 8 rows: 5 from Morning and 3
				// from Evening.
				Assert.Equal(new object[] { "Morning", "Evening", "All tracks" }, new System.Collections.ArrayList(tracks.Items).ToArray());
				Assert.Equal(2, App.Get<System.Collections.ArrayList>(form, "arWaypoint").Count);
				tracks.SelectedIndex = 0;
				App.Pump(100);
				var rows = App.Rows(form);
				Assert.Equal(5, rows.Count);
				// Numbers read segment/point, so the track's second segment restarts at 2/1.
				Assert.Equal(new[] { "1/1", "1/2", "1/3", "2/1", "2/2" }, rows.ConvertAll(r => r[0]).ToArray());
				Assert.Equal("47.501000", rows[1][2]);
				Assert.Equal("8.500000", rows[1][3]);
				Assert.Equal("405.00", rows[1][4]);
				Assert.Equal("0.1111", rows[1][5]);
				Assert.Equal("40.00", rows[1][6]);
				Assert.Equal("045", rows[4][8]);
				Assert.Equal("Trip: 0.4904 km, 25.22 km/h", Status(form, "sbPanelTrip"));
				tracks.SelectedIndex = 2;
				App.Pump(100);
				Assert.Equal(8, App.Rows(form).Count);
				App.Close(form);
			});
		}

		[Fact]
		public void StartWithoutFileOpensTheDialogAndCancelLeavesTheWindowEmpty()
		{
			App.Run(() =>
			{
				// The handler must exist before App.Start, because the window asks for a file at
				// once when no file is given.
				App.When<FileDialog>(d => App.Click(d, "Cancel"));
				FrmMain form = App.Start("");
				Assert.Empty(Tracks(form).Items);
				Assert.Empty(App.Rows(form));

				App.When<FileDialog>(d => { App.Find<TextBox>(d, t => true).Text = App.Data("track10.gpx"); App.Click(d, "OK"); });
				App.Click(form, "Open...");
				App.Pump(200);
				Assert.Equal("Walk", Tracks(form).Text);
				Assert.Equal(2, App.Rows(form).Count);
				App.Close(form);
			});
		}

		[Fact]
		public void NmeaFileOpensAsTheOneTrackNmea()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("track.nmea"));
				Assert.Equal(new object[] { "NMEA" }, new System.Collections.ArrayList(Tracks(form).Items).ToArray());
				var rows = App.Rows(form);
				Assert.Equal(3, rows.Count);
				Assert.Equal("47.501000", rows[1][2]);
				Assert.Equal("401.00", rows[1][4]);
				App.Close(form);
			});
		}

		[Fact]
		public void NmeaPointsAreNumberedOneByOneAndTheDateFilterKeepsTheFixAfterASkippedOne()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("fixes5.nmea"));
				Assert.Equal(new[] { "1/1", "1/2", "1/3", "1/4", "1/5" }, App.Rows(form).ConvertAll(r => r[0]).ToArray());
				Narrow(form, 60, -60);
				// Trimming a minute from each end keeps the middle three fixes, with their
				// original numbers 1/2 to 1/4.
				Assert.Equal(new[] { "1/2 47.501000", "1/3 47.502000", "1/4 47.503000" }, App.Rows(form).ConvertAll(r => r[0] + " " + r[2]).ToArray());
				App.Close(form);
			});
		}

		[Fact]
		public void LangDeShowsTheMainWindowAndItsMessagesInGermanWithTheSameValues()
		{
			App.Run(() =>
			{
				string[] texts = null;
				// Waits for the main window whose trip panel no longer ends in "-, -", that is,
				// once the file is loaded. It then reads the German texts and posts an open of a
				// missing file so its message is collected too.
				App.When(f =>
				{
					FrmMain main = f as FrmMain;
					if (main == null || Status(main, "sbPanelTrip").EndsWith("-, -")) return false;
					texts = new[] { App.Get<Button>(main, "btnFile").Text, App.Get<ListView>(main, "lvPoint").Columns[4].Text, Status(main, "sbPanelTrip") };
					main.BeginInvoke(new Action(() => App.Call(main, "OpenFile", App.Data("gone.gpx"))));
					return true;
				});
				// OK answers the missing-file message. The next handler closes the window so
				// App.Main returns.
				App.AnswerMessage(DialogResult.OK);
				App.When<FrmMain>(f => f.Close());
				App.Main("-lang=de", App.Data("track10.gpx"));
				Assert.Equal(new[] { "Öffnen...", "Höhe [m]", "Strecke: 0.1000 km, 6.00 km/h" }, texts);
				Assert.Equal(new[] { "Die Datei ist nicht vorhanden." }, App.Messages.ToArray());
			});
		}

		/// <summary>The processes of this build of the program.</summary>
		static string[] Programs()
		{
			string exe = typeof(FrmMain).Assembly.Location;
			// Each /proc folder is named by a PID. A folder whose cmdline holds this assembly's
			// path is a running copy, and one that vanishes or cannot be read counts as no match.
			return Directory.GetDirectories("/proc").Where(d =>
			{
				try { return File.ReadAllText(Path.Combine(d, "cmdline")).Contains(exe); }
				catch (Exception) { return false; }
			}).ToArray();
		}

		/// <summary>Runs xdotool until its search finds the window and the rest has run.</summary>
		static bool Xdo(string args, int tries = 100)
		{
			// Each try waits for xdotool to exit and then half a second. A non-zero exit leads to
			// another try, up to tries times.
			for (int i = 0; i < tries; i++)
			{
				Process xdo = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardError = true });
				xdo.WaitForExit();
				Thread.Sleep(500);
				if (xdo.ExitCode == 0) return true;
			}
			return false;
		}

		/// <summary>
		/// In the program's window, Save into a folder that does not exist, typed in its save dialog; then
		/// the error dialog's End, with Restart checked or not.
		/// </summary>
		static void SaveFailsAndEnds(bool restart)
		{
			// Clicks a point in the main window until a "Save as" window appears within six tries,
			// then types a path into its name field.
			do Xdo("search --onlyvisible --name ^Jasta$ windowactivate --sync mousemove --window %1 38 47 click 1");
			while (!Xdo("search --onlyvisible --name \"^Save as$\" mousemove --window %1 200 266 click 1 type /nonexistent/x.gpx", 6));
			// Return confirms the save into a folder that does not exist, which brings up the
			// error dialog.
			Xdo("key Return");
			// With restart set, a first click checks Restart before End is clicked.
			Xdo("search --onlyvisible --name \" - Error$\" " + (restart ? "mousemove --window %1 20 316 click 1 " : "") + "mousemove --window %1 336 343 click 1");
		}

		static void WaitFor(Func<bool> until)
		{
			// Polls at most 300 times at 100 ms, about 30 seconds, and returns quietly so the
			// assertion after it reports the outcome.
			for (int i = 0; i < 300 && !until(); i++) Thread.Sleep(100);
		}

		[Fact]
		public void TheErrorDialogEndsTheProgramOrRestartsIt()
		{
			Process program = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(FrmMain).Assembly.Location + "\" \"" + App.Data("track10.gpx") + "\"") { UseShellExecute = false });
			try
			{
				SaveFailsAndEnds(true);
				// The first process must exit, and exactly one copy, the restarted one, must then
				// run.
				Assert.True(program.WaitForExit(30000));
				WaitFor(() => Programs().Length == 1);
				Assert.Single(Programs());
				Thread.Sleep(3000);

				SaveFailsAndEnds(false);
				WaitFor(() => Programs().Length == 0);
				Assert.Empty(Programs());
			}
			finally
			{
				// Any copies left are killed by the PID taken from their /proc folder name, so a
				// failing test leaves no window behind.
				foreach (string dir in Programs()) Process.GetProcessById(int.Parse(Path.GetFileName(dir))).Kill();
			}
		}

		[Fact]
		public void RecentFilesSurviveARestartAndAGoneOneIsDropped()
		{
			App.Run(() =>
			{
				// A copy of track10.gpx that can be deleted later while it is still in the recent
				// list.
				string gone = App.Temp("gone.gpx", "track10.gpx");
				FrmMain form = App.Start(gone);
				App.Close(form);
				form = App.Restart(App.Data("tracks11.gpx"));
				App.Close(form);

				File.Delete(gone);
				form = App.Restart(App.Data("track.nmea"));
				ComboBox files = App.Get<ComboBox>(form, "cbFiles");
				// Most recent first, with the deleted file still listed until it is picked.
				Assert.Equal(new object[] { App.Data("track.nmea"), App.Data("tracks11.gpx"), gone }, new System.Collections.ArrayList(files.Items).ToArray());
				files.SelectedIndex = 1;
				App.Pump(100);
				Assert.Equal("Morning", Tracks(form).Items[0]);

				// Queued before the missing entry is picked. Its error is answered OK and the
				// entry is then dropped from the list.
				App.AnswerMessage(DialogResult.OK);
				files.SelectedIndex = 2;
				App.Pump(100);
				Assert.Equal(new[] { App.Text("ERR_FILENOTEXIST") }, App.Messages.ToArray());
				Assert.DoesNotContain(gone, new System.Collections.ArrayList(files.Items).ToArray());
				App.Close(form);
			});
		}

		[Fact]
		public void DateAndTimePickersWithRefreshListOnlyThatSpan()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("tracks11.gpx"));
				Tracks(form).SelectedIndex = 0;
				App.Pump(100);
				// Starting 5 seconds later and ending 15 seconds earlier leaves only the points at
				// 47.501 and 47.502.
				Narrow(form, 5, -15);
				Assert.Equal(new[] { "47.501000", "47.502000" }, App.Rows(form).ConvertAll(r => r[2]).ToArray());
				App.Close(form);
			});
		}

		[Fact]
		public void SelectedRowsShowTheirDistanceAndDeleteRecomputesTheNextPoint()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("tracks11.gpx"));
				Tracks(form).SelectedIndex = 1;
				App.Pump(100);
				ListView list = App.Get<ListView>(form, "lvPoint");
				list.Items[0].Selected = true;
				list.Items[1].Selected = true;
				App.Pump(200);
				Assert.Equal("Selection: 0.1126 km, 13.51 km/h", Status(form, "sbPanelSelection"));

				list.Items[0].Selected = false;
				App.Click(form, "Delete");
				App.Pump(100);
				var rows = App.Rows(form);
				Assert.Equal(2, rows.Count);
				// After point 1 is deleted, the next point's distance runs from point 0: 0.2252
				// km, twice the selected 0.1126, at the same 13.51 km/h.
				Assert.Equal("0.2252", rows[1][5]);
				Assert.Equal("13.51", rows[1][6]);
				App.Close(form);
			});
		}

		[Fact]
		public void BrokenPointsAndFilesAreReported()
		{
			App.Run(() =>
			{
				// Skip drops only the broken point, so the file still loads with 2 rows. Cancel
				// during Refresh leaves a single row.
				App.When<FrmMsgCancelSkipAll>(d => App.Click(d, "Skip"));
				FrmMain form = App.Start(App.Data("badpoint.gpx"));
				Assert.Equal(2, App.Rows(form).Count);
				App.When<FrmMsgCancelSkipAll>(d => App.Click(d, "Cancel"));
				App.Click(form, "Refresh");
				App.Pump(100);
				Assert.Single(App.Rows(form));

				// Three OK answers are queued. The first two messages collected must be the
				// unknown-format error and the XML error.
				App.AnswerMessage(DialogResult.OK);
				App.Call(form, "OpenFile", App.Data("notrack.txt"));
				App.AnswerMessage(DialogResult.OK);
				App.AnswerMessage(DialogResult.OK);
				App.Call(form, "OpenFile", App.Data("broken.gpx"));
				Assert.Equal(App.Text("ERR_FILEFMT_UNK"), App.Messages[0]);
				Assert.StartsWith(App.Text("ERR_FILEFMT_XML"), App.Messages[1]);
				App.Close(form);
			});
		}

		[Fact]
		public void InfoShowsAboutAndAHandlerExceptionShowsTheErrorDialog()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("track10.gpx"));
				bool about = false;
				App.When<FrmAbout>(d => { about = d.Controls.Count > 0; d.Close(); });
				App.Click(form, "Info");
				Assert.True(about);

				frmExceptionInfo shown = null;
				App.When<frmExceptionInfo>(d => { shown = d; d.Close(); });
				// The window's global handler is attached to Application.ThreadException only for
				// this check and detached afterwards.
				Application.ThreadException += FrmMain.GlobalExceptionHandler;
				Button refresh = App.Get<Button>(form, "btnRefresh");
				refresh.Click += delegate { throw new InvalidOperationException("handler failed"); };
				// A real mouse click, so the exception is raised inside the message loop, where
				// WinForms routes it to ThreadException.
				App.MouseClick(refresh);
				App.Pump(() => shown != null);
				Application.ThreadException -= FrmMain.GlobalExceptionHandler;
				Assert.NotNull(shown);
				App.Close(form);
			});
		}
	}
}
