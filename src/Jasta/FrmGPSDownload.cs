/*
 * Downloads waypoints and tracks from a GPS receiver on a COM port through native jg7to.dll
 * functions, then writes them to a GPX file. OnLoad fills in a time-stamped file name and the
 * saved port. The Start button checks the file name, stores the settings in the registry and
 * starts a worker thread. On that thread G7ToProcess calls the blocking native download and then
 * marshals ThreadFinished back to the UI thread. ThreadFinished writes the file through Save and
 * closes the dialog, unless the user cancelled or the DLL reported an error. CheckThread refuses
 * Start, file picking and closing while a download is running without error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Jasta
{
/// <summary>
/// Summary description for FrmGPSDownload.
/// </summary>
public class FrmGPSDownload : System.Windows.Forms.Form
{
    #region Windows Form Designer generated fields
    ComboBox cboxCom;
    Button btnStart;
    GroupBox grpSettings;
    Label lblComPort;
    Label label1;
    TextBox edtFilename;
    TextBox edtStdout;
    TextBox edtStderr;
    CheckBox chkRoutes;
    CheckBox chkTracks;
    CheckBox chkWaypoints;
    Label label2;
    Button btnCancel;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    private Button btnSave;
    private Label label3;
    private TextBox edtBaud;
    #endregion

    #region extern dll functions
    /// <summary>
    /// g7to_i blocks the calling thread until the download ends; it gets the window handles of the
    /// two output text boxes.
    /// </summary>
    [DllImport("jg7to.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern void g7to_i(int nComPort, bool bWaypoints, bool bTracks, bool bRoutes, IntPtr hWndStdout, IntPtr hWndStderr);
    [DllImport("jg7to.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern int g7to_waypoints();
    /// <summary>
    /// The getters fill the caller's RECORD for a 1-based index; Save ignores their IntPtr return
    /// value.
    /// </summary>
    [DllImport("jg7to.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern IntPtr g7to_getwaypoint(int nWaypoint, ref RECORD rec);
    [DllImport("jg7to.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern int g7to_trackpoints();
    [DllImport("jg7to.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern IntPtr g7to_gettrackpoint(int nTrackpoint, ref RECORD rec);
    [DllImport("jg7to.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern int g7to_lasterror();
    /// <summary>
    /// Fills the bounding box of the downloaded points, written as the GPX bounds element.
    /// </summary>
    [DllImport("jg7to.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern int g7to_minmax(ref double minlat, ref double maxlat, ref double minlon, ref double maxlon);
    [DllImport("jg7to.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern void g7to_a();
    #endregion

    #region Thread interfaces
    /// <summary>
    /// Carries the dialog settings and controls to the worker thread; Run does the whole download
    /// there.
    /// </summary>
    internal class G7ToProcess
    {
        ManualResetEvent eventStop;
        ManualResetEvent eventStopped;
        int nComPort = 1;
        bool bWaypoints;
        bool bTracks;
        bool bRoutes;
        FrmGPSDownload frmParent;
        TextBox tbStdout;
        TextBox tbStderr;

        public G7ToProcess(ManualResetEvent eventStop, ManualResetEvent eventStopped, int nComPort, bool bWaypoints, bool bTracks, bool bRoutes, FrmGPSDownload frmParent, TextBox tbStdout, TextBox tbStderr)
        {
            this.eventStop = eventStop;
            this.eventStopped = eventStopped;
            this.nComPort = nComPort;
            this.bWaypoints = bWaypoints;
            this.bTracks = bTracks;
            this.bRoutes = bRoutes;
            this.frmParent = frmParent;
            this.tbStdout = tbStdout;
            this.tbStderr = tbStderr;
        }

        public void Run()
        {
            System.Resources.ResourceManager resManager = new System.Resources.ResourceManager(this.GetType().Namespace + ".strings", System.Reflection.Assembly.GetExecutingAssembly());
            IntPtr hWndStdout = IntPtr.Zero, hWndStderr = IntPtr.Zero;
            // The text boxes belong to the UI thread, so they are written and their handles read there.
            frmParent.Invoke((MethodInvoker)delegate
            {
                tbStderr.Text = tbStderr.Text + resManager.GetString("MSG_CONNECTGPS") + Environment.NewLine;
                tbStderr.SelectionStart = tbStderr.Text.Length + 1;
                hWndStdout = this.tbStdout.Handle;
                hWndStderr = this.tbStderr.Handle;
            });
            FrmGPSDownload.g7to_i(this.nComPort, this.bWaypoints, this.bTracks, this.bRoutes, hWndStdout, hWndStderr);
            // WaitOne with a zero timeout only polls: eventStopped is signalled only if eventStop
            // was already set when the download returned.
            if (eventStop.WaitOne(0, true))
            {
                eventStopped.Set();
            }
            // Invoke is synchronous, so the worker thread stays alive until ThreadFinished has
            // returned on the UI thread.
            frmParent.Invoke(frmParent.EhThreadFinished);
        }
    }

    public delegate void ThreadFinishedHandler();
    /// <summary>
    /// Set once the dialog has grown to show the output boxes, so later starts do not grow it
    /// again.
    /// </summary>
    private bool expanded;
    private Thread thread;
    private ManualResetEvent eventStopThread;
    private ManualResetEvent eventThreadStopped;
    public ThreadFinishedHandler EhThreadFinished;
    private string _filename;
    /// <summary>
    /// Set by the Cancel button; ThreadFinished then discards the download instead of saving it.
    /// </summary>
    private bool   cancel;
    /// <summary>
    /// True after a close has been refused once, which selects the second wait message;
    /// ThreadFinished clears it.
    /// </summary>
    private bool   closing;
    #endregion

    #region private data
    private string registryPath = string.Empty;
    private string defaultDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);  // Users Documents
    #endregion

    #region methods
    public FrmGPSDownload(string registryPath)
    {
        //
        // Required for Windows Form Designer support
        //
        this.registryPath = registryPath;
        InitializeComponent();
    }

    // dialog initialization
    protected override void OnLoad(System.EventArgs e)
    {
        // The hyphens in the time part keep colons out of the file name, e.g. ...\yyyy-MM-dd
        // 09-05-07.gpx for 9:05:07.
        Filename = defaultDirectory + "\\" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".gpx";
        // OpenSubKey opens read-only and returns null when the key is missing, so the defaults
        // stay.
        Microsoft.Win32.RegistryKey rkJgps = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryPath);
        if (rkJgps != null)
        {
            string s = (string) rkJgps.GetValue("COMPort", "1");
            if (s.Length > 0)
            {
                // Convert.ToInt32 throws on a non-numeric value, and the Port setter throws
                // outside its range.
                this.Port = Convert.ToInt32(s);
            }
            s = (string) rkJgps.GetValue("SaveDir", "");
            if (s.Length > 0 && s != defaultDirectory)
            {
                // Swaps the default directory for the saved one in the generated name; Replace
                // changes every occurrence.
                Filename = Filename.Replace(defaultDirectory, s);
            }
            rkJgps.Close();
        }
        base.OnLoad(e);
    }

    /// <summary>
    /// Ports are 1-based and combo indexes are 0-based, so port 3 is index 2. With the eight listed
    /// items, a value outside 0..8 makes the setter throw ArgumentOutOfRangeException; 0 selects none.
    /// </summary>
    public int Port
    {
        // No selection gives SelectedIndex -1, so Port is 0.
        get { return cboxCom.SelectedIndex + 1; }
        set { cboxCom.SelectedIndex = value - 1; }
    }

    public string Filename
    {
        get { return edtFilename.Text; }
        set { edtFilename.Text = value; }
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Runs on the worker thread; the events are reset so a flag left over from an earlier run has
    /// no effect.
    /// </summary>
    private void StartThreadG7To()
    {
        eventStopThread.Reset();
        eventThreadStopped.Reset();
        G7ToProcess gTo = null;
        // The settings are read, and the cursor set, on the UI thread that owns the controls.
        this.Invoke((MethodInvoker)delegate
        {
            gTo = new G7ToProcess(eventStopThread, eventThreadStopped,
                this.Port, this.chkWaypoints.Checked, this.chkTracks.Checked, this.chkRoutes.Checked,
                this, edtStdout, edtStderr);
            this.Cursor = Cursors.AppStarting;
        });
        // The download runs synchronously on this worker thread; Invoke has already returned, so
        // gTo is set.
        gTo.Run();
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmGPSDownload));
        this.cboxCom = new System.Windows.Forms.ComboBox();
        this.btnStart = new System.Windows.Forms.Button();
        this.edtStdout = new System.Windows.Forms.TextBox();
        this.edtStderr = new System.Windows.Forms.TextBox();
        this.grpSettings = new System.Windows.Forms.GroupBox();
        this.edtBaud = new System.Windows.Forms.TextBox();
        this.label3 = new System.Windows.Forms.Label();
        this.btnSave = new System.Windows.Forms.Button();
        this.label2 = new System.Windows.Forms.Label();
        this.chkRoutes = new System.Windows.Forms.CheckBox();
        this.chkTracks = new System.Windows.Forms.CheckBox();
        this.chkWaypoints = new System.Windows.Forms.CheckBox();
        this.edtFilename = new System.Windows.Forms.TextBox();
        this.label1 = new System.Windows.Forms.Label();
        this.lblComPort = new System.Windows.Forms.Label();
        this.btnCancel = new System.Windows.Forms.Button();
        this.grpSettings.SuspendLayout();
        this.SuspendLayout();
        // 
        // cboxCom
        // 
        resources.ApplyResources(this.cboxCom, "cboxCom");
        this.cboxCom.Items.AddRange(new object[] {
            resources.GetString("cboxCom.Items"),
            resources.GetString("cboxCom.Items1"),
            resources.GetString("cboxCom.Items2"),
            resources.GetString("cboxCom.Items3"),
            resources.GetString("cboxCom.Items4"),
            resources.GetString("cboxCom.Items5"),
            resources.GetString("cboxCom.Items6"),
            resources.GetString("cboxCom.Items7")});
        this.cboxCom.Name = "cboxCom";
        // 
        // btnStart
        // 
        resources.ApplyResources(this.btnStart, "btnStart");
        this.btnStart.Name = "btnStart";
        this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
        // 
        // edtStdout
        // 
        resources.ApplyResources(this.edtStdout, "edtStdout");
        this.edtStdout.Name = "edtStdout";
        this.edtStdout.ReadOnly = true;
        // 
        // edtStderr
        // 
        resources.ApplyResources(this.edtStderr, "edtStderr");
        this.edtStderr.Name = "edtStderr";
        this.edtStderr.ReadOnly = true;
        // 
        // grpSettings
        // 
        resources.ApplyResources(this.grpSettings, "grpSettings");
        this.grpSettings.Controls.Add(this.edtBaud);
        this.grpSettings.Controls.Add(this.label3);
        this.grpSettings.Controls.Add(this.btnSave);
        this.grpSettings.Controls.Add(this.label2);
        this.grpSettings.Controls.Add(this.chkRoutes);
        this.grpSettings.Controls.Add(this.chkTracks);
        this.grpSettings.Controls.Add(this.chkWaypoints);
        this.grpSettings.Controls.Add(this.edtFilename);
        this.grpSettings.Controls.Add(this.label1);
        this.grpSettings.Controls.Add(this.lblComPort);
        this.grpSettings.Controls.Add(this.cboxCom);
        this.grpSettings.Name = "grpSettings";
        this.grpSettings.TabStop = false;
        // 
        // edtBaud
        // 
        resources.ApplyResources(this.edtBaud, "edtBaud");
        this.edtBaud.Name = "edtBaud";
        // 
        // label3
        // 
        resources.ApplyResources(this.label3, "label3");
        this.label3.Name = "label3";
        // 
        // btnSave
        // 
        resources.ApplyResources(this.btnSave, "btnSave");
        this.btnSave.Name = "btnSave";
        this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
        // 
        // label2
        // 
        resources.ApplyResources(this.label2, "label2");
        this.label2.Name = "label2";
        // 
        // chkRoutes
        // 
        resources.ApplyResources(this.chkRoutes, "chkRoutes");
        this.chkRoutes.Name = "chkRoutes";
        // 
        // chkTracks
        // 
        resources.ApplyResources(this.chkTracks, "chkTracks");
        this.chkTracks.Checked = true;
        this.chkTracks.CheckState = System.Windows.Forms.CheckState.Checked;
        this.chkTracks.Name = "chkTracks";
        // 
        // chkWaypoints
        // 
        resources.ApplyResources(this.chkWaypoints, "chkWaypoints");
        this.chkWaypoints.Checked = true;
        this.chkWaypoints.CheckState = System.Windows.Forms.CheckState.Checked;
        this.chkWaypoints.Name = "chkWaypoints";
        // 
        // edtFilename
        // 
        resources.ApplyResources(this.edtFilename, "edtFilename");
        this.edtFilename.Name = "edtFilename";
        // 
        // label1
        // 
        resources.ApplyResources(this.label1, "label1");
        this.label1.Name = "label1";
        // 
        // lblComPort
        // 
        resources.ApplyResources(this.lblComPort, "lblComPort");
        this.lblComPort.Name = "lblComPort";
        // 
        // btnCancel
        // 
        resources.ApplyResources(this.btnCancel, "btnCancel");
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        // 
        // FrmGPSDownload
        // 
        resources.ApplyResources(this, "$this");
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.grpSettings);
        this.Controls.Add(this.btnStart);
        this.Controls.Add(this.edtStdout);
        this.Controls.Add(this.edtStderr);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FrmGPSDownload";
        this.ShowInTaskbar = false;
        this.grpSettings.ResumeLayout(false);
        this.grpSettings.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion

    /* stuct for jg7to.dll interface */
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RECORD
    {                                     /* Offset  Offset   Offset */
                                          /* Both    Type 0   Type 1 */
        [MarshalAs(UnmanagedType.U1)]
        public char type;                 /* 0       0        0      Record type 0 = Waypoint, 1 = Trackpoint */
        /// <summary>
        /// Pack = 1 removes padding so the layout matches the offset columns, e.g. ident fills
        /// bytes 1 to 41 and ns sits at 42; each SizeConst is the fixed byte length of that string
        /// field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)]
        public string ident;              /* 1       1        1      Waypoint Identifier */
        [MarshalAs(UnmanagedType.U1)]
        public char ns;                   /* 42      42       2      N,S */
        [MarshalAs(UnmanagedType.R8)]
        public double la;                 /* 43      43       3      Local Latitude in degrees */
        [MarshalAs(UnmanagedType.U1)]
        public char ew;                   /* 51      51       11     E,W */
        [MarshalAs(UnmanagedType.R8)]
        public double lo;                 /* 52      52       12     Local longitude in degrees */
        [MarshalAs(UnmanagedType.I4)]
        public int monthn;                /* 60      60       20     Numeric Month */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string day_week;           /* 64      64       24     Day of Week */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 26)]
        public string datetime;           /* 68      68       28     String form of full date and time */
        [MarshalAs(UnmanagedType.I4)]
        public int dayofmonth;            /* 94      94       54     Integer day of month */
        [MarshalAs(UnmanagedType.I4)]
        public int year;                  /* 98      98       58     Integer year */
        [MarshalAs(UnmanagedType.I4)]
        public int ht;                    /* 102     102      62     Hour as a decimal 0-23 */
        [MarshalAs(UnmanagedType.I4)]
        public int mt;                    /* 106     106      66     Minutes as a decimal 0-59 */
        [MarshalAs(UnmanagedType.I4)]
        public int st;                    /* 110     110      70     Seconds as a decimal 0-59 */
        [MarshalAs(UnmanagedType.I4)]
        public int dla;                   /* 114     ------   74     Whole latitude degrees */
        [MarshalAs(UnmanagedType.I4)]
        public int mla;                   /* 118     ------   78     Whole latitude minutes */
        [MarshalAs(UnmanagedType.I4)]
        public int dlo;                   /* 122     ------   82     Whole longitude degrees */
        [MarshalAs(UnmanagedType.I4)]
        public int mlo;                   /* 126     ------   86     Whole longitude minutes */
        [MarshalAs(UnmanagedType.I4)]
        public int tnthsla;               /* 130     ------   90     Thousands of a minute in local latitude */
        [MarshalAs(UnmanagedType.I4)]
        public int tnthslo;               /* 134     ------   94     Thousands of a minute in local longitude */
        [MarshalAs(UnmanagedType.R8)]
        public double minla;              /* 138     ------   98     Floating point minutes in local lat */
        [MarshalAs(UnmanagedType.R8)]
        public double minlo;              /* 146     ------   106    Floating point minutes in local lon */
        [MarshalAs(UnmanagedType.R8)]
        public double secla;              /* 154     ------   114    Floating point seconds in local lat */
        [MarshalAs(UnmanagedType.R8)]
        public double seclo;              /* 162     ------   122    Floating point seconds in local lon */
        [MarshalAs(UnmanagedType.R4)]
        public float ProxDist;            /* 170     ------   130    No help available */
        [MarshalAs(UnmanagedType.I2)]
        public short icon_smbl;           /* 174     ------   134    Graphic Symbol ID */
        [MarshalAs(UnmanagedType.I2)]
        public short icon_dspl;           /* 176     ------   136    Graphic Display Symbol ID */
        [MarshalAs(UnmanagedType.I1)]
        public byte color;                /* 178     ------   138    Symbol Color */
        [MarshalAs(UnmanagedType.U1)]
        public char topclass;             /* 179     ------   139    NDB,Intersection,VOR,Airport */
        [MarshalAs(UnmanagedType.I1)]
        public byte status;               /* 180     ------   140    Used or Deleted */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string subclass;           /* 181     ------   141    More about the type of the point */
        [MarshalAs(UnmanagedType.I4)]
        public int alt;                   /* 194     ------   154    Altitude in feet */
        [MarshalAs(UnmanagedType.I4)]
        public int dpth;                  /* 198     ------   158    Water depth */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
        public string state;              /* 202     ------   162    State where the point is */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
        public string cc;                 /* 205     ------   165    Country Code */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string name;               /* 208     ------   168    Name of Waypoint */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
        public string comment;            /* 239     50       199    Text comment */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string facility;           /* 290     ------   250    Name of associated facility */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 25)]
        public string city;               /* 321     ------   281    Name of associated city */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
        public string addr;               /* 346     ------   306    Address of waypoint */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
        public string cross_road;         /* 397     ------   357    Cross Road info */
        /// <summary>
        /// Has no offset in the table; with Pack = 1 it follows cross_road at 397 + 51 = 448, and
        /// Save uses it as the point altitude.
        /// </summary>
        [MarshalAs(UnmanagedType.R4)]
        public float altitude;
    };
    #endregion

    /// <summary>
    /// Runs on the UI thread through EhThreadFinished. After a native error without cancel, thread
    /// stays set, and the dialog stays open with the error output visible.
    /// </summary>
    private void ThreadFinished()
    {
        closing = false;
        if (cancel)
        {
            thread = null;
        }
        else if (FrmGPSDownload.g7to_lasterror() == 0)
        {
            Save();
            // thread is cleared before DialogResult closes the dialog, so CheckThread in OnClosing
            // sees no running thread and allows the close; the worker is still alive inside Invoke
            // at this point.
            thread = null;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        this.Cursor = Cursors.Default;
    }

    private void Save()
    {
        // FrmMain.MainForm supplies the writer and the GPX element helpers used for every point
        // below.
        XmlTextWriter writer = FrmMain.MainForm.WriteGpxStart(_filename);
        double minlat = 0.0, maxlat = 0.0;
        double minlon = 0.0, maxlon = 0.0;
        FrmGPSDownload.g7to_minmax(ref minlat, ref maxlat, ref minlon, ref maxlon);
        writer.WriteStartElement("bounds");
        // ToString uses the current culture, so a comma decimal separator is turned into a dot,
        // e.g. 47,25 becomes 47.25.
        writer.WriteAttributeString("maxlat", maxlat.ToString().Replace(",", "."));
        writer.WriteAttributeString("minlon", minlon.ToString().Replace(",", "."));
        writer.WriteAttributeString("minlat", minlat.ToString().Replace(",", "."));
        writer.WriteAttributeString("maxlon", maxlon.ToString().Replace(",", "."));
        writer.WriteEndElement();    // bounds
        int nWaypoints = FrmGPSDownload.g7to_waypoints();
        int nTrackpoints = FrmGPSDownload.g7to_trackpoints();
        // One RECORD and one GpsPoint are reused for every record, and each point is written
        // before the next record is read.
        RECORD rec = new RECORD();
        GpsPoint gpsPt = new GpsPoint();
        if (nWaypoints > 0)
        {
            // The native indices run from 1 to the count, not from 0.
            for (int i = 1; i <= nWaypoints; i++)
            {
                FrmGPSDownload.g7to_getwaypoint(i, ref rec);
                gpsPt.Latitude = rec.la;
                gpsPt.Longitude = rec.lo;
                gpsPt.Altitude = rec.altitude;
                // The DateTime constructor throws ArgumentOutOfRangeException if the record holds
                // an invalid field such as month 0.
                gpsPt.Time = new DateTime(rec.year, rec.monthn, rec.dayofmonth, rec.ht, rec.mt, rec.st);
                gpsPt.Name = rec.ident;
                FrmMain.MainForm.WriteGpxWaypoint(writer, gpsPt);
            }
        }
        if (nTrackpoints > 0)
        {
            GpsPoint last = null;
            string sComment = string.Empty;
            for (int i = 1; i <= nTrackpoints; i++)
            {
                FrmGPSDownload.g7to_gettrackpoint(i, ref rec);
                gpsPt.Latitude = rec.la;
                gpsPt.Longitude = rec.lo;
                gpsPt.Altitude = rec.altitude;
                gpsPt.Time = new DateTime(rec.year, rec.monthn, rec.dayofmonth, rec.ht, rec.mt, rec.st);
                // The first point opens a trk, named by its comment, and a trkseg.
                if (last == null)
                {
                    writer.WriteStartElement("trk");
                    writer.WriteElementString("name", rec.comment);
                    writer.WriteStartElement("trkseg");
                }
                else if (rec.type == 'N' || rec.comment != sComment)
                {
                    writer.WriteEndElement();
                    if (rec.comment != sComment)
                    {
                        writer.WriteEndElement();
                        writer.WriteStartElement("trk");
                        writer.WriteElementString("name", rec.comment);
                    }
                    writer.WriteStartElement("trkseg");
                }
                FrmMain.MainForm.WriteGpxTrackpoint(writer, gpsPt);
                last = gpsPt;
                sComment = rec.comment;
            }
            // Closes the trkseg and trk still open after the last point; last is set whenever the
            // loop ran.
            if (last != null)
            {
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
        FrmMain.MainForm.WriteGpxEnd(writer);
        // Shows the name the file was actually written to, in case the text box was edited during
        // the download.
        Filename = this._filename;
    }

    #region eventhandler
    private void btnStart_Click(object sender, System.EventArgs e)
    {
        System.Resources.ResourceManager resManager = new System.Resources.ResourceManager(this.GetType().Namespace + ".strings", System.Reflection.Assembly.GetExecutingAssembly());

        // A second download is refused while one runs without error.
        if (CheckThread(true))
        {
            // CheckThread aborts a thread whose DLL reports an error and returns false, so a
            // failed download can be restarted here.
            return;
        }
        if (Filename == string.Empty)
        {
            MessageBox.Show(this, resManager.GetString("MSG_NOFILE"), "Jasta", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // The check ignores case: "track" becomes "track.gpx", while "Log.XML" stays as it is.
        if (!(Filename.ToLower().EndsWith(".gpx")) && !(Filename.ToLower().EndsWith(".xml")))
        {
            Filename += ".gpx";
        }
        if (System.IO.File.Exists(Filename))
        {
            if (MessageBox.Show(this, resManager.GetString("ASK_OVERWRITE"), "Jasta", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
        }
        _filename = Filename;
        // CreateSubKey opens the key for writing, creating it if needed, and the port and save
        // directory are stored for the next OnLoad.
        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryPath);
        if (rk != null)
        {
            rk.SetValue("COMPort", Port.ToString());
            System.IO.FileInfo fi = new System.IO.FileInfo(Filename);
            rk.SetValue("SaveDir", fi.DirectoryName);
            rk.Close();
        }
        if (!expanded)
        {
            // Grows the dialog once by the height of the error box plus twice its gap to the Start
            // button, e.g. 100 + 8 * 2 = 116 pixels.
            this.Height += this.edtStderr.Height + (this.edtStderr.Top - this.btnStart.Bottom) * 2;
            expanded = true;
        }
        edtStderr.Text = string.Empty;
        edtStdout.Text = string.Empty;
        // Start Processing
        eventStopThread = new ManualResetEvent(false);
        eventThreadStopped = new ManualResetEvent(false);
        // Must be assigned before Start, because Run invokes it when the download ends.
        EhThreadFinished = new ThreadFinishedHandler(this.ThreadFinished);
        thread = new Thread(new ThreadStart(this.StartThreadG7To));
        thread.Name = "jg7to.dll";
        thread.Start();
    }

    /// <summary>
    /// Does not stop the worker: the flag makes ThreadFinished skip saving, and OnClosing may still
    /// refuse the close while the thread runs.
    /// </summary>
    private void btnCancel_Click(object sender, System.EventArgs e)
    {
        cancel = true;
        DialogResult = DialogResult.Cancel;
    }
    private void btnSave_Click(object sender, System.EventArgs e)
    {
        if (CheckThread(true))
        {
            return;
        }

        string filter = "GPX files (*.gpx)|*.gpx";
        System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
        saveFileDialog1.RestoreDirectory = true;
        saveFileDialog1.AddExtension = true;
        saveFileDialog1.Filter = filter;
        // No overwrite prompt here, because btnStart_Click asks before overwriting.
        saveFileDialog1.OverwritePrompt = false;
        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
        {
            Filename = saveFileDialog1.FileName;
        }
    }
    #endregion

    #region private methods
    /// <summary>
    /// Returns true only while the thread is alive and the DLL reports no error; an alive thread
    /// with an error is aborted and reported as not running.
    /// </summary>
    protected bool CheckThread(bool abortOnError)
    {
        if (thread != null && thread.IsAlive)
        {
            if (FrmGPSDownload.g7to_lasterror() != 0)
            {
                thread.Abort();
                return false;
            }
            return true;
        }
        return false;
    }

    // dialog teardown
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        e.Cancel = CheckThread(true);
        if (e.Cancel)
        {
            System.Resources.ResourceManager resManager = new System.Resources.ResourceManager(this.GetType().Namespace + ".strings", System.Reflection.Assembly.GetExecutingAssembly());
            // The first refused close shows MSG_WAITDOWNLOAD and every later one
            // MSG_WAITDOWNLOAD2.
            string msg = closing ? resManager.GetString("MSG_WAITDOWNLOAD2") : resManager.GetString("MSG_WAITDOWNLOAD");
            MessageBox.Show(this, msg, "Jasta", MessageBoxButtons.OK, MessageBoxIcon.Information);
            closing = true;
        }
        else
        {
            this.Cursor = Cursors.Default;
        }
        base.OnClosing(e);
    }
    #endregion

}
}
