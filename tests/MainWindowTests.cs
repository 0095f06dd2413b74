using System;
using System.IO;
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

		[Fact]
		public void Gpx11FileOnTheCommandLineListsTheChosenTrack()
		{
			App.Run(() =>
			{
				FrmMain form = App.Start(App.Data("tracks11.gpx"));
				ComboBox tracks = Tracks(form);
				Assert.Equal(new object[] { "Morning", "Evening", "All tracks" }, new System.Collections.ArrayList(tracks.Items).ToArray());
				Assert.Equal(2, App.Get<System.Collections.ArrayList>(form, "arWaypoint").Count);
				tracks.SelectedIndex = 0;
				App.Pump(100);
				var rows = App.Rows(form);
				Assert.Equal(5, rows.Count);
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
		public void RecentFilesSurviveARestartAndAGoneOneIsDropped()
		{
			App.Run(() =>
			{
				string gone = App.Temp("gone.gpx", "track10.gpx");
				FrmMain form = App.Start(gone);
				App.Close(form);
				form = App.Restart(App.Data("tracks11.gpx"));
				App.Close(form);

				File.Delete(gone);
				form = App.Restart(App.Data("track.nmea"));
				ComboBox files = App.Get<ComboBox>(form, "cbFiles");
				Assert.Equal(new object[] { App.Data("track.nmea"), App.Data("tracks11.gpx"), gone }, new System.Collections.ArrayList(files.Items).ToArray());
				files.SelectedIndex = 1;
				App.Pump(100);
				Assert.Equal("Morning", Tracks(form).Items[0]);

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
				foreach (var change in new[] { Tuple.Create("timePicker1", 5), Tuple.Create("timePicker2", -15) })
				{
					DateTimePicker picker = App.Get<DateTimePicker>(form, change.Item1);
					picker.Focus();
					picker.Value = picker.Value.AddSeconds(change.Item2);
				}
				App.Click(form, "Refresh");
				App.Pump(100);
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
				App.When<FrmMsgCancelSkipAll>(d => App.Click(d, "Skip"));
				FrmMain form = App.Start(App.Data("badpoint.gpx"));
				Assert.Equal(2, App.Rows(form).Count);
				App.When<FrmMsgCancelSkipAll>(d => App.Click(d, "Cancel"));
				App.Click(form, "Refresh");
				App.Pump(100);
				Assert.Single(App.Rows(form));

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
				Application.ThreadException += FrmMain.GlobalExceptionHandler;
				Button refresh = App.Get<Button>(form, "btnRefresh");
				refresh.Click += delegate { throw new InvalidOperationException("handler failed"); };
				App.MouseClick(refresh);
				App.Pump(() => shown != null);
				Application.ThreadException -= FrmMain.GlobalExceptionHandler;
				Assert.NotNull(shown);
				App.Close(form);
			});
		}
	}
}
