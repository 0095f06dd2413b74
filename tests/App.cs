using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Jasta.Tests
{
	/// <summary>
	/// Drives the program in this process as FrmMain.Main starts it: the main form, its message
	/// loop, and the modal windows it opens, answered from a timer that runs in their own loops.
	/// </summary>
	internal static class App
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		static readonly List<Func<Form, bool>> answers = new List<Func<Form, bool>>();
		static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();
		public static readonly List<string> Messages = new List<string>();

		[DllImport("__Internal")] static extern IntPtr mono_domain_get();
		[DllImport("__Internal")] static extern IntPtr mono_get_string_class();
		[DllImport("__Internal")] static extern IntPtr mono_array_new(IntPtr domain, IntPtr klass, IntPtr n);
		[DllImport("__Internal")] static extern int mono_runtime_exec_main(IntPtr method, IntPtr args, IntPtr exc);
		[DllImport("__Internal")] static extern int mono_runtime_set_main_args(int argc, string[] argv);

		/// <summary>
		/// FrmMain reads its product and version from the entry assembly, which the test host does
		/// not have: running one of the program's static methods as Mono runs a Main makes the
		/// program the entry assembly, as when it is started, and its path the command line's first
		/// word, from which Application.StartupPath comes.
		/// </summary>
		static void EnterProgram()
		{
			mono_runtime_set_main_args(1, new[] { typeof(FrmMain).Assembly.Location });
			IntPtr method = typeof(FrmMain).GetMethod("ChangeLanguage", Any).MethodHandle.Value;
			mono_runtime_exec_main(method, mono_array_new(mono_domain_get(), mono_get_string_class(), IntPtr.Zero), IntPtr.Zero);
		}

		static App()
		{
			Thread ui = new Thread(() =>
			{
				EnterProgram();
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 50;
				timer.Tick += delegate { Answer(); };
				timer.Start();
				foreach (Action a in work.GetConsumingEnumerable()) a();
			});
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
		}

		/// <summary>Runs a test's body on the one thread that holds every window.</summary>
		public static void Run(Action body)
		{
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			work.Add(() =>
			{
				try { body(); }
				catch (Exception ex) { error = ex; }
				finally
				{
					answers.Clear();
					foreach (Form f in new List<Form>(FormsOpen())) f.Dispose();
					done.Set();
				}
			});
			done.WaitOne();
			if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		public static string Data(string name)
		{
			return Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "data", name);
		}

		public static string Temp(string name, string fromData)
		{
			string dir = Path.Combine(Path.GetTempPath(), "jasta-tests");
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, name);
			File.Copy(Data(fromData), path, true);
			return path;
		}

		public static T Get<T>(object o, string name)
		{
			for (Type t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any);
				if (f != null) return (T)f.GetValue(o is Type ? null : o);
			}
			throw new MissingFieldException(name);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, Any).Invoke(o, args);
		}

		/// <summary>Starts the main window as Main does, and waits for its first activation.</summary>
		public static FrmMain Start(string file)
		{
			Registry.CurrentUser.DeleteSubKeyTree("Software\\Jasta", false);
			return Restart(file);
		}

		/// <summary>
		/// Runs FrmMain.Main with these command-line arguments, as the program starts; then puts back
		/// the command line, the UI language and the error handler that Main set.
		/// </summary>
		public static void Main(params string[] args)
		{
			Registry.CurrentUser.DeleteSubKeyTree("Software\\Jasta", false);
			Messages.Clear();
			System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
			List<string> argv = new List<string> { typeof(FrmMain).Assembly.Location };
			argv.AddRange(args);
			mono_runtime_set_main_args(argv.Count, argv.ToArray());
			try { typeof(FrmMain).GetMethod("Main", Any).Invoke(null, null); }
			finally
			{
				mono_runtime_set_main_args(1, new[] { argv[0] });
				Thread.CurrentThread.CurrentUICulture = culture;
				Application.ThreadException -= FrmMain.GlobalExceptionHandler;
			}
		}

		public static FrmMain Restart(string file)
		{
			Messages.Clear();
			FrmMain form = new FrmMain(file);
			typeof(FrmMain).GetField("mainForm", Any).SetValue(null, form);
			form.Show();
			Pump(() => Get<bool>(form, "firstTimeActivated"));
			Pump(200);
			return form;
		}

		public static void Close(Form form)
		{
			answers.Clear();
			form.Close();
			form.Dispose();
			Pump(100);
		}

		/// <summary>The next window for which test returns true is handled by it.</summary>
		public static void When(Func<Form, bool> test)
		{
			answers.Add(test);
		}

		/// <summary>The next window of type T gets act.</summary>
		public static void When<T>(Action<T> act) where T : Form
		{
			When(f => { T t = f as T; if (t == null) return false; act(t); return true; });
		}

		/// <summary>The next message box is noted in Messages and closed with result.</summary>
		public static void AnswerMessage(DialogResult result)
		{
			When(f =>
			{
				FieldInfo text = f.GetType().GetField("msgbox_text", Any);
				if (text == null) return false;
				Messages.Add((string)text.GetValue(f));
				f.DialogResult = result;
				return true;
			});
		}

		static void Answer()
		{
			if (answers.Count == 0) return;
			foreach (Form f in new List<Form>(FormsOpen()))
			{
				if (f.Visible && answers.Count > 0 && answers[0](f))
				{
					answers.RemoveAt(0);
					return;
				}
			}
		}

		static IEnumerable<Form> FormsOpen()
		{
			for (int i = Application.OpenForms.Count - 1; i >= 0; i--) yield return Application.OpenForms[i];
		}

		public static void Pump(Func<bool> until, int timeoutMs = 15000)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!until())
			{
				if (sw.ElapsedMilliseconds > timeoutMs) throw new TimeoutException();
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public static void Pump(int ms)
		{
			Stopwatch sw = Stopwatch.StartNew();
			Pump(() => sw.ElapsedMilliseconds >= ms);
		}

		public static string Text(string key)
		{
			return new System.Resources.ResourceManager("Jasta.strings", typeof(FrmMain).Assembly).GetString(key);
		}

		/// <summary>Runs xdotool with args, as a user's mouse or keys through the display, then pumps.</summary>
		public static void Xdo(string args, int pumpMs = 200)
		{
			Process.Start("xdotool", args).WaitForExit();
			Pump(pumpMs);
		}

		/// <summary>Clicks the control with the mouse, as a user does, through the display.</summary>
		public static void MouseClick(Control c)
		{
			System.Drawing.Point p = c.PointToScreen(new System.Drawing.Point(c.Width / 2, c.Height / 2));
			Xdo("mousemove " + p.X + " " + p.Y + " click 1", 100);
		}

		/// <summary>The settings file that FrmOpt writes and the next start reads.</summary>
		public static string ConfigFile
		{
			get { return Path.Combine(Path.GetDirectoryName(Application.LocalUserAppDataPath), "jasta.config.xml"); }
		}

		/// <summary>Runs body, and puts back the settings file as it was before.</summary>
		public static void KeepConfig(Action body)
		{
			byte[] old = File.Exists(ConfigFile) ? File.ReadAllBytes(ConfigFile) : null;
			try { body(); }
			finally
			{
				if (old != null) File.WriteAllBytes(ConfigFile, old);
				else File.Delete(ConfigFile);
			}
		}

		/// <summary>
		/// The next file dialog (Mono's own, a form inside the component) gets the file, of that type, and OK,
		/// once it has been shown for ten ticks: clicked while it still fills its list, the open dialog hangs.
		/// </summary>
		public static void AnswerFileDialog(string file, int filterIndex)
		{
			int ticks = 0;
			When(f =>
			{
				System.Windows.Forms.FileDialog d = f.GetType().Name == "DialogForm" ? Get<CommonDialog>(f, "owner") as System.Windows.Forms.FileDialog : null;
				if (d == null || ticks++ < 10) return false;
				Get<ComboBox>(d, "fileTypeComboBox").SelectedIndex = filterIndex - 1;
				Get<ComboBox>(d, "fileNameComboBox").Text = file;
				Get<Button>(d, "openSaveButton").PerformClick();
				return true;
			});
		}

		/// <summary>The track point behind row i of the main list.</summary>
		public static GpsPoint Point(FrmMain form, int i)
		{
			return (GpsPoint)Get<System.Collections.ArrayList>(form, "arTrack")[i];
		}

		/// <summary>Clicks the button of the window that shows text.</summary>
		public static void Click(Control parent, string text)
		{
			Button b = Find<Button>(parent, c => c.Text.Replace("&", "") == text);
			if (b == null) throw new ArgumentException("no button " + text);
			b.PerformClick();
		}

		public static T Find<T>(Control parent, Func<T, bool> test) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				T t = c as T;
				if (t != null && test(t)) return t;
				t = Find(c, test);
				if (t != null) return t;
			}
			return null;
		}

		/// <summary>The texts of the list's rows, column by column.</summary>
		public static List<string[]> Rows(FrmMain form)
		{
			List<string[]> rows = new List<string[]>();
			foreach (ListViewItem item in Get<ListView>(form, "lvPoint").Items)
			{
				string[] cells = new string[item.SubItems.Count];
				for (int i = 0; i < cells.Length; i++) cells[i] = item.SubItems[i].Text;
				rows.Add(cells);
			}
			return rows;
		}
	}
}
