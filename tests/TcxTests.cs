/*
 * Checks that a TCX activity lists the same tracks, laps as segments, and point values whether it
 * is opened through the file dialog or given on the command line after a restart.
 */
using System;
using System.Windows.Forms;
using FileDialog = Shared.Forms.FileDialog;
using Xunit;

namespace Jasta.Tests
{
	public class TcxTests
	{
		[Fact]
		public void TcxFileFromTheDialogOrCommandLineListsItsLapsPointsAndItsCourse()
		{
			App.Run(() =>
			{
				// The start is given no file, so the file dialog is answered with the activity.
				App.When<FileDialog>(d => { App.Find<TextBox>(d, t => true).Text = App.Data("activity.tcx"); App.Click(d, "OK"); });
				FrmMain form = App.Start("");
				// The first run checks the file chosen in the dialog; the second checks the
				// restarted window, which was given the file directly.
				for (int run = 0; run < 2; run++)
				{
					ComboBox tracks = App.Get<ComboBox>(form, "cbTracks");
					Assert.Equal(new object[] { "2023-05-06T08:00:00Z", "Loop", "All tracks" }, new System.Collections.ArrayList(tracks.Items).ToArray());
					tracks.SelectedIndex = 0;
					App.Pump(100);
					var rows = App.Rows(form);
					// Laps are segments; the point without a position is left out.
					Assert.Equal(new[] { "1/1", "1/2", "1/3", "2/1", "2/2" }, rows.ConvertAll(r => r[0]).ToArray());
					Assert.Equal("47.501000", rows[1][2]);
					Assert.Equal("405.00", rows[1][4]);
					Assert.Equal("0.1111", rows[1][5]);
					Assert.Equal("40.00", rows[1][6]);
					Assert.Equal("408.00", rows[4][4]);
					tracks.SelectedIndex = 1;
					App.Pump(100);
					rows = App.Rows(form);
					Assert.Equal(2, rows.Count);
					Assert.Equal("46.001000", rows[1][2]);
					Assert.Empty(App.Messages);
					App.Close(form);
					// Restarts only after the first run, so the second run's close ends the test.
					if (run == 0) form = App.Restart(App.Data("activity.tcx"));
				}
			});
		}
	}
}
