using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FileDialog = Shared.Forms.FileDialog;
using Microsoft.Win32;
using Xunit;

namespace Jasta.Tests
{
	/// <summary>
	/// The download from a GPS device: the file dialog's device type opens FrmGPSDownload, which reads
	/// the device (the jg7to.dll stand-in, whose memory is the file named by JG7TO_DEVICE).
	/// </summary>
	public class DownloadTests
	{
		static ComboBox Tracks(FrmMain form) { return App.Get<ComboBox>(form, "cbTracks"); }

		/// <summary>Opens the file dialog with the main window's Open button and picks the GPS device type there.</summary>
		static void OpenDownload(FrmMain form, Action<FrmGPSDownload> act, Func<Form, bool> then = null)
		{
			App.When<FileDialog>(d => App.Get<ComboBox>(d, "cbType").SelectedIndex = 4);
			App.When<FrmGPSDownload>(act);
			if (then != null) App.When(then);
			App.Click(form, "Open...");
			App.Pump(200);
		}

		/// <summary>Runs body with the device set to that memory file (null: no device), then removes what it left.</summary>
		static void WithDevice(string memory, Action body)
		{
			App.Run(() =>
			{
				Environment.SetEnvironmentVariable("JG7TO_DEVICE", memory);
				try { body(); }
				finally
				{
					Environment.SetEnvironmentVariable("JG7TO_DEVICE", null);
					Registry.CurrentUser.DeleteSubKeyTree("Software\\Jasta", false);
				}
			});
		}

		static string Target(string name)
		{
			string dir = Path.Combine(Path.GetTempPath(), "jasta-tests", "download");
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, name);
			File.Delete(path);
			return path;
		}

		[Fact]
		public void StartWritesTheDeviceToTheGpxFileAndTheProgramOpensIt()
		{
			// The device answers once its memory is written to this pipe, so Start is clicked again while
			// the download runs; the controls may be used only on their own thread.
			string device = Target("device.fifo");
			Process.Start("mkfifo", device).WaitForExit();
			WithDevice(device, () =>
			{
				string gpx = Target("device.gpx");
				FrmMain form = App.Start(App.Data("track10.gpx"));
				Thread first = null, second = null;
				int ticks = 0;
				Control.CheckForIllegalCrossThreadCalls = true;
				try
				{
					OpenDownload(form, d =>
					{
						d.Filename = gpx;
						App.Click(d, "Start");
						first = App.Get<Thread>(d, "thread");
						App.Click(d, "Start");
						second = App.Get<Thread>(d, "thread");
						Process.Start("sh", "-c 'cat \"$0\" > \"$1\"' '" + App.Data("device.txt") + "' '" + device + "'");
					}, f =>
					{
						// A window still open some seconds on (the dialog, or a message) is cancelled, and the test fails below.
						if (f is FrmMain || ticks++ < 100) return false;
						f.DialogResult = DialogResult.Cancel;
						return true;
					});
				}
				finally
				{
					Control.CheckForIllegalCrossThreadCalls = false;
				}
				Assert.Same(first, second);
				Assert.Equal(new object[] { "Ride" }, new System.Collections.ArrayList(Tracks(form).Items).ToArray());
				Assert.Equal(2, App.Get<System.Collections.ArrayList>(form, "arWaypoint").Count);
				var rows = App.Rows(form);
				Assert.Equal(new[] { "1/1", "1/2", "1/3", "2/1", "2/2" }, rows.ConvertAll(r => r[0]).ToArray());
				Assert.Equal("47.501000", rows[1][2]);
				Assert.Equal("405.00", rows[1][4]);
				Assert.Contains("<name>Bridge</name>", File.ReadAllText(gpx));
				App.Close(form);
			});
		}

		[Fact]
		public void AnEmptyNameIsReportedAndAnExistingFileIsReplacedOnlyAfterYes()
		{
			WithDevice(App.Data("device.txt"), () =>
			{
				string gpx = Target("existing.gpx");
				File.Copy(App.Data("track10.gpx"), gpx);
				string afterNo = null;
				FrmMain form = App.Start(App.Data("tracks11.gpx"));
				// Each Start is clicked after the answer to the one before has closed its message box.
				OpenDownload(form, d => d.BeginInvoke((MethodInvoker)delegate
				{
					App.AnswerMessage(DialogResult.OK);
					d.Filename = "";
					App.Click(d, "Start");
					App.AnswerMessage(DialogResult.No);
					d.Filename = gpx;
					App.Click(d, "Start");
					afterNo = File.ReadAllText(gpx);
					App.AnswerMessage(DialogResult.Yes);
					App.Click(d, "Start");
				}));
				Assert.Equal(new[] { App.Text("MSG_NOFILE"), App.Text("ASK_OVERWRITE"), App.Text("ASK_OVERWRITE") }, App.Messages.ToArray());
				Assert.Equal(File.ReadAllText(App.Data("track10.gpx")), afterNo);
				Assert.Equal("Ride", Tracks(form).Text);
				App.Close(form);
			});
		}

		[Fact]
		public void WithoutADeviceTheDialogStaysOpenAndThePortAndFolderAreRemembered()
		{
			WithDevice(null, () =>
			{
				string gpx = Target("none.gpx");
				string error = null, next = null;
				int port = 0;
				FrmMain form = App.Start(App.Data("track10.gpx"));
				OpenDownload(form, d => { d.Port = 3; d.Filename = gpx; App.Click(d, "Start"); }, f =>
				{
					if (!(f is FrmGPSDownload)) return false;
					error = App.Get<TextBox>(f, "edtStderr").Text;
					if (!error.Contains("COM3:")) return false;
					App.Click(f, "Cancel");
					return true;
				});
				Assert.Equal("Walk", Tracks(form).Text);
				Assert.False(File.Exists(gpx));
				Assert.Equal(2, App.Rows(form).Count);
				Assert.Contains("no GPS device", error);

				OpenDownload(form, d => { port = d.Port; next = d.Filename; App.Click(d, "Cancel"); });
				Assert.Equal(3, port);
				Assert.StartsWith(Path.GetDirectoryName(gpx) + "\\", next);
				App.Close(form);
			});
		}
	}
}
