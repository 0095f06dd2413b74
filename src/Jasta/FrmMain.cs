/*
 * Runs the main window of the track viewer. Main reads the command line and starts FrmMain, whose
 * first activation opens a file named on the command line or else shows the file dialog. OpenFile
 * detects whether a file is NMEA or GPX/TCX and fills the track combo and the waypoint list.
 * Choosing a track runs LoadList, which reads points through InnerLoadListNmea or InnerLoadListGpx
 * into arTrack and lvPoint, keeping the two in step, and computes the values of each point in
 * UpdateItem. Open map, polar, profile and picture windows receive the loaded track and the
 * current selection, and the save handlers write GPX, KML, HTML, CSV or text.
 */
#region *** Usings ***

using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.Xml.Xsl;
using System.Runtime.Serialization.Formatters.Soap;
using Shared.Tools.AppError;

#endregion

namespace Jasta
{
	/// <summary>
	/// Fõform der Applikation.
	/// </summary>
	public class FrmMain : Form, IMRUClient
	{
		#region     *** User32 ***

		/// <summary>
		/// SendMessage is used for two things: to set the list view's selection mark in
		/// SelectTrackIndex, and to send a message to the file dialog in SelectFileTypeChanged.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
		private const int LVM_FIRST = 0x1000;
		/// <summary>
		/// The selection-mark message is an offset from the list view message base: 0x1000 + 67 =
		/// 0x1043.
		/// </summary>
		const int LVM_SETSELECTIONMARK = (LVM_FIRST + 67);

		/// <summary>
		/// With bRevert 0, GetSystemMenu returns the window's current system menu. OnLoad extends
		/// that menu with AppendMenu.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern IntPtr GetSystemMenu(IntPtr hWnd,int bRevert);

		[DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int AppendMenu(IntPtr hMenu,int uFlags,int uIDNewItem,string lpNewItem);

		/// <summary>
		/// PostMessage queues the message and returns at once, so WndProc handles it only after
		/// control returns to the message loop. lvPoint_SelectedIndexChanged relies on this to
		/// update the selection once per burst of changes.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern IntPtr PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		private const int MF_SEPARATOR  = 0x800;
		private const int MF_STRING     = 0x0;

		/// <summary>
		/// WndProc checks this message for the menu item id 0x10 that OnLoad appends to the system
		/// menu.
		/// </summary>
		private const int WM_SYSCOMMAND	= 0x0112;

		#endregion

		#region     *** Variablen ***

		/// <summary>
		/// Main sets this field when it creates the form, before Application.Run. Until then
		/// MainForm returns null.
		/// </summary>
		static FrmMain mainForm = null;
		public static FrmMain MainForm
		{
			get { return mainForm; }
		}

		private ResourceManager resStrings;
		/// <summary>
		/// These settings are shared by every window. The constructor seeds them from the default
		/// values of a fresh FrmOpt, and btnOpt_Click replaces them when the user changes options.
		/// </summary>
		public static JastaSettings Settings = new JastaSettings();
		/// <summary>
		/// Generation counter for LoadList. Each call increments it and keeps its own copy. Any
		/// load whose copy no longer matches stops at its next check, so only the newest load
		/// finishes.
		/// </summary>
		private static int loadListCnt = 0;
		private StickyWindows stick;

		#region ** IMRUClient **

		/// <summary>
		/// The manager is created in OnActivated, not in the constructor. UpdateMruCombo and
		/// OpenFile use it, so they must not run before the first activation.
		/// </summary>
		private MRUManager mruManager;
		/// <summary>
		/// IMRUClient callback. It opens the file through the same path as the file button and the
		/// MRU combo.
		/// </summary>
		public void OpenMRUFile(string fileName)
		{
			OpenFile(fileName);
		}

		#endregion

		#region ** Controls **

		private System.Windows.Forms.ComboBox cbFiles;
		private System.Windows.Forms.Button btnGoogle;
		private System.Windows.Forms.CheckBox chkPicture;
		private System.Windows.Forms.CheckBox chkPolar;
		private System.Windows.Forms.Button btnChangeDate;
		private System.Windows.Forms.ComboBox cbTracks;
		private System.Windows.Forms.Label lblFile;
		private System.Windows.Forms.Button btnFile;
		private System.Windows.Forms.Label lblTrack;
		/// <summary>
		/// Row i of this list always shows the point arTrack[i]. AddItem and RemoveItem change both
		/// together.
		/// </summary>
		private ListViewPoints lvPoint;
		private System.Windows.Forms.Button btnCalc;
		private System.Windows.Forms.Button btnSpeed;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button btnOpt;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.CheckBox chkMap;
		private System.Windows.Forms.ColumnHeader chLat;
		private System.Windows.Forms.ColumnHeader chLon;
		private System.Windows.Forms.ColumnHeader chTime;
		private System.Windows.Forms.ColumnHeader chDist;
		private System.Windows.Forms.ColumnHeader chSpeed;
		private System.Windows.Forms.ColumnHeader chHeight;
		private System.Windows.Forms.StatusBarPanel sbPanelTrip;
		private System.Windows.Forms.StatusBarPanel sbPanelSelection;
		/// <summary>
		/// The status bar hosts the progress panel. Its UpdateValue call is used to advance the
		/// progress value while loading.
		/// </summary>
		private ProgressStatusBar statusBar;
		private System.Windows.Forms.ColumnHeader chDirection;
		private System.Windows.Forms.Button btnPrint;
		private System.Windows.Forms.Button btnPreview;
		private System.Windows.Forms.Button btnCopy;
		private System.Windows.Forms.PictureBox pictureBoxSaveAsProperties;
		private System.Windows.Forms.CheckBox chkProfile;
		private System.Windows.Forms.DateTimePicker datePicker1;
		private System.Windows.Forms.DateTimePicker datePicker2;
		private System.Windows.Forms.DateTimePicker timePicker1;
		private System.Windows.Forms.DateTimePicker timePicker2;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.Button btnInfo;
		private System.Windows.Forms.ColumnHeader chSpeedProgress;
		private ProgressPanel sbPanelProgress;
		private System.Windows.Forms.ColumnHeader chSegment;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.Button btnDeletePt;
		private System.Windows.Forms.ContextMenu mnuMRU;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.ComponentModel.IContainer components;

		#endregion

		#endregion

		private const string registryPath = "Software\\Jasta";
		/// <summary>
		/// An empty string means no file was given. OnActivated then shows the file dialog instead
		/// of opening a file.
		/// </summary>
		private string cmdLineArgFile = string.Empty;
		/// <summary>
		/// The Activated event fires every time the window regains focus. This flag makes the setup
		/// in OnActivated run only once.
		/// </summary>
		private bool firstTimeActivated = false;
		/// <summary>
		/// SelectFileTypeChanged sets this flag and SelectFile reads it. SelectFile clears it
		/// before showing the download dialog, so it is used for one dialog only.
		/// </summary>
		private bool showFrmGpsDownload = false;
		/// <summary>
		/// This flag is true while a posted WM_USER+1001 message is pending. It keeps the number of
		/// queued selection updates to one.
		/// </summary>
		private bool invalidateSelection = false;
		/// <summary>
		/// True only after the user edits one of the date or time pickers. Only then does LoadList
		/// apply the time filter. Choosing a track resets it.
		/// </summary>
		private bool dateFilterValueChanged = false;

		/// <summary>
		/// Holds the per-file and per-track data: path, file type, status, bounds, maximum speed
		/// and trip totals. OpenFile clears the file data and LoadList clears the track data.
		/// </summary>
		private GpxFileInfo gpxFileInfo = new GpxFileInfo();
		/// <summary>
		/// Points of the loaded track, in list order, parallel to lvPoint.Items. Index i in one
		/// always matches index i in the other.
		/// </summary>
		private System.Collections.ArrayList arTrack = new System.Collections.ArrayList();
		/// <summary>
		/// Waypoints are filled by OpenFile, not by LoadList, so they survive a change of track.
		/// SaveGpx and SaveKml write them, and the map window receives them.
		/// </summary>
		private System.Collections.ArrayList arWaypoint = new System.Collections.ArrayList();
		/// <summary>
		/// Base for private window messages. WM_USER+1001 is the deferred selection update handled
		/// in WndProc.
		/// </summary>
		private const int WM_USER = 0x400;

		/// <summary>
		/// Header texts as loaded from resources, still holding the &lt;ul&gt; and &lt;ut&gt;
		/// placeholders. They are kept so SetUnits can substitute the units again after every
		/// change.
		/// </summary>
		private string colHeaderHeightUnformated = "";
		private string colHeaderDistanceUnformated = "";
		private string colHeaderSpeedUnformated = "";
		/// <summary>
		/// The designer texts of the status panels, kept as composite format strings. String.Format
		/// fills {0} with a distance and {1} with a speed, or both with "-".
		/// </summary>
		private string fmtPanelSelection = "";
		private string fmtPanelTrip = "";

		private System.Drawing.Rectangle rectTopMost = Rectangle.Empty;
		/// <summary>
		/// Last screen position of each child window, saved when its checkbox is unchecked.
		/// Point.Empty means the window has not been closed yet, so the default position beside the
		/// main form is used.
		/// </summary>
		private Point mapLocation = Point.Empty;
		private Point polarLocation = Point.Empty;
		private Point profileLocation = Point.Empty;
		private Point pictureLocation = Point.Empty;
		/// <summary>
		/// Each child window stays null until first shown. The ...Active properties also treat a
		/// disposed window as closed.
		/// </summary>
		private FrmMap frmMap = null;
		private FrmPolar frmPolar = null;
		private FrmProfile frmProfile = null;
		private FrmPicture frmPicture = null;

		#region *** Konstruktoren ***

		public FrmMain(string filename)
		{
			// InitializeComponent must run first, because the following lines read the header and
			// panel texts it loads from resources.
			InitializeComponent();

			Attribute attribProduct = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute));
			Attribute attribVersion = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyVersionAttribute));
			Attribute attribCompany = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyCompanyAttribute));
			System.Version assemblyVersion = Assembly.GetEntryAssembly().GetName().Version;

			// The file is only stored here. OnActivated opens it later, once the MRU manager
			// exists.
			cmdLineArgFile = filename;

			// Looks up localized messages and status texts in the "<namespace>.strings" resources
			// of this assembly, using the current UI culture.
			resStrings = new ResourceManager(this.GetType().Namespace + ".strings", Assembly.GetExecutingAssembly());

			double angle = System.Math.Atan(2) * 180 / System.Math.PI;
			angle = System.Math.Atan(1) * 180 / System.Math.PI;
			angle = System.Math.Atan(0) * 180 / System.Math.PI;
			angle = System.Math.Acos(2/System.Math.Sqrt(5)) * 180 / System.Math.PI;
			angle = System.Math.Acos(1/System.Math.Sqrt(2)) * 180 / System.Math.PI;
			angle = System.Math.Acos(1/System.Math.Sqrt(5)) * 180 / System.Math.PI;

			// The header templates must be captured before SetUnits below rewrites the headers.
			// Capturing them afterwards would lose the placeholders.
			this.colHeaderHeightUnformated = chHeight.Text;
			this.colHeaderDistanceUnformated = chDist.Text;
			this.colHeaderSpeedUnformated = chSpeed.Text;

			// This FrmOpt is never shown. It only provides its initial option values to seed
			// Settings.
			FrmOpt dlgOpt = new FrmOpt();
			Settings.Intervall = dlgOpt.Intervall;
			Settings.RemoveSegments = dlgOpt.RemoveSegments;
			Settings.CalculatingModel = dlgOpt.CalculatingModel;
			Settings.CalculatingTrue = dlgOpt.CalculatingTrue;
			Settings.DetectErrors = dlgOpt.DetectErrors;
			Settings.RemoveErrors = dlgOpt.RemoveErrors;
			Settings.Map = dlgOpt.Map;
			Settings.MapTopLeft = dlgOpt.MapTopLeft;
			Settings.MapBottomRight = dlgOpt.MapBottomRight;
			this.SetUnits(dlgOpt.Speed, dlgOpt.Altitude);
			Settings.TimeFormat = dlgOpt.Time;

			// The format strings are captured before the panels are overwritten with "-", so later
			// updates can format them again.
			fmtPanelTrip = sbPanelTrip.Text;
			fmtPanelSelection = sbPanelSelection.Text;
			sbPanelTrip.Text = String.Format(fmtPanelTrip, "-", "-");
			sbPanelSelection.Text = String.Format(fmtPanelSelection, "-", "-");
			sbPanelProgress.Text = resStrings.GetString("STATUS_READY") ;
			statusBar.UpdateValue(sbPanelProgress, 0);

			// StickyWindows is tied to the main form. The map, polar, profile and picture windows
			// are added to it as they are opened.
			stick = new StickyWindows(this);
		}

		/// <summary>
		/// inits the interface corresponding the unit system
		/// </summary>
		/// <param name="unitSpeed">chosen speed unit</param>
		/// <param name="unitHeight">chosen height unit</param>
		public void SetUnits(UnitsSpeed unitSpeed, UnitsLength unitHeight)
		{
			// Stores the units, then rebuilds three headers from their templates. The height
			// header uses the new height unit, and the distance header uses Settings.UnitLength,
			// which is not a parameter here. For the speed header, the whole "<ul>/<ut>" pair is
			// replaced by a single speed unit string.
			Settings.UnitSpeed = unitSpeed;
			Settings.UnitHeight = unitHeight;
			lvPoint.Columns[chHeight.Index].Text = colHeaderHeightUnformated.Replace("<ul>",JastaSettings.ToString(Settings.UnitHeight));
			lvPoint.Columns[chDist.Index].Text = colHeaderDistanceUnformated.Replace("<ul>",JastaSettings.ToString(Settings.UnitLength));
			lvPoint.Columns[chSpeed.Index].Text = colHeaderSpeedUnformated.Replace("<ul>/<ut>",JastaSettings.ToString(Settings.UnitSpeed));
		}
		#endregion

		#region *** Methoden ***

		/// <summary>
		/// Disposes the designer container, which owns the tooltip, only when called from
		/// Dispose(). Finalization passes false and leaves managed objects alone.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the controls and applies their texts, positions and tooltips from the form's
		/// resources. It also wires every event handler. The order of the columns added to lvPoint,
		/// from chSegment to chDirection, defines the ch*.Index values used to address SubItems
		/// everywhere else.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
			this.cbTracks = new System.Windows.Forms.ComboBox();
			this.lblFile = new System.Windows.Forms.Label();
			this.btnFile = new System.Windows.Forms.Button();
			this.lblTrack = new System.Windows.Forms.Label();
			this.lvPoint = new ListViewPoints();
			this.chSegment = new System.Windows.Forms.ColumnHeader();
			this.chTime = new System.Windows.Forms.ColumnHeader();
			this.chLat = new System.Windows.Forms.ColumnHeader();
			this.chLon = new System.Windows.Forms.ColumnHeader();
			this.chHeight = new System.Windows.Forms.ColumnHeader();
			this.chDist = new System.Windows.Forms.ColumnHeader();
			this.chSpeed = new System.Windows.Forms.ColumnHeader();
			this.chSpeedProgress = new System.Windows.Forms.ColumnHeader();
			this.chDirection = new System.Windows.Forms.ColumnHeader();
			this.btnCalc = new System.Windows.Forms.Button();
			this.btnSpeed = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btnOpt = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.chkMap = new System.Windows.Forms.CheckBox();
			this.btnPrint = new System.Windows.Forms.Button();
			this.btnPreview = new System.Windows.Forms.Button();
			this.btnCopy = new System.Windows.Forms.Button();
			this.chkProfile = new System.Windows.Forms.CheckBox();
			this.datePicker1 = new System.Windows.Forms.DateTimePicker();
			this.datePicker2 = new System.Windows.Forms.DateTimePicker();
			this.timePicker1 = new System.Windows.Forms.DateTimePicker();
			this.timePicker2 = new System.Windows.Forms.DateTimePicker();
			this.btnHelp = new System.Windows.Forms.Button();
			this.btnInfo = new System.Windows.Forms.Button();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.btnDeletePt = new System.Windows.Forms.Button();
			this.btnGoogle = new System.Windows.Forms.Button();
			this.chkPicture = new System.Windows.Forms.CheckBox();
			this.chkPolar = new System.Windows.Forms.CheckBox();
			this.btnChangeDate = new System.Windows.Forms.Button();
			this.statusBar = new ProgressStatusBar();
			this.sbPanelProgress = new ProgressPanel();
			this.sbPanelTrip = new System.Windows.Forms.StatusBarPanel();
			this.sbPanelSelection = new System.Windows.Forms.StatusBarPanel();
			this.pictureBoxSaveAsProperties = new System.Windows.Forms.PictureBox();
			this.cbFiles = new System.Windows.Forms.ComboBox();
			this.mnuMRU = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.sbPanelProgress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbPanelTrip)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbPanelSelection)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSaveAsProperties)).BeginInit();
			this.SuspendLayout();
			// 
			// cbTracks
			// 
			resources.ApplyResources(this.cbTracks, "cbTracks");
			this.cbTracks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTracks.Name = "cbTracks";
			this.toolTip.SetToolTip(this.cbTracks, resources.GetString("cbTracks.ToolTip"));
			this.cbTracks.SelectedIndexChanged += new System.EventHandler(this.cbTracks_SelectedIndexChanged);
			// 
			// lblFile
			// 
			resources.ApplyResources(this.lblFile, "lblFile");
			this.lblFile.Name = "lblFile";
			this.toolTip.SetToolTip(this.lblFile, resources.GetString("lblFile.ToolTip"));
			// 
			// btnFile
			// 
			resources.ApplyResources(this.btnFile, "btnFile");
			this.btnFile.Name = "btnFile";
			this.toolTip.SetToolTip(this.btnFile, resources.GetString("btnFile.ToolTip"));
			this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
			// 
			// lblTrack
			// 
			resources.ApplyResources(this.lblTrack, "lblTrack");
			this.lblTrack.Name = "lblTrack";
			this.toolTip.SetToolTip(this.lblTrack, resources.GetString("lblTrack.ToolTip"));
			// 
			// lvPoint
			// 
			resources.ApplyResources(this.lvPoint, "lvPoint");
			this.lvPoint.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.chSegment,
				this.chTime,
				this.chLat,
				this.chLon,
				this.chHeight,
				this.chDist,
				this.chSpeed,
				this.chSpeedProgress,
				this.chDirection});
			this.lvPoint.FullRowSelect = true;
			this.lvPoint.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvPoint.HideSelection = false;
			this.lvPoint.Name = "lvPoint";
			this.toolTip.SetToolTip(this.lvPoint, resources.GetString("lvPoint.ToolTip"));
			this.lvPoint.UseCompatibleStateImageBehavior = false;
			this.lvPoint.View = System.Windows.Forms.View.Details;
			this.lvPoint.SelectedIndexChanged += new System.EventHandler(this.lvPoint_SelectedIndexChanged);
			// 
			// column headers
			// 
			resources.ApplyResources(this.chSegment, "chSegment");
			resources.ApplyResources(this.chTime, "chTime");
			resources.ApplyResources(this.chLat, "chLat");
			resources.ApplyResources(this.chLon, "chLon");
			resources.ApplyResources(this.chHeight, "chHeight");
			resources.ApplyResources(this.chDist, "chDist");
			resources.ApplyResources(this.chSpeed, "chSpeed");
			resources.ApplyResources(this.chSpeedProgress, "chSpeedProgress");
			resources.ApplyResources(this.chDirection, "chDirection");
			// 
			// btnCalc
			// 
			resources.ApplyResources(this.btnCalc, "btnCalc");
			this.btnCalc.Name = "btnCalc";
			this.toolTip.SetToolTip(this.btnCalc, resources.GetString("btnCalc.ToolTip"));
			this.btnCalc.Click += new System.EventHandler(this.btnCalc_Click);
			// 
			// btnSpeed
			// 
			resources.ApplyResources(this.btnSpeed, "btnSpeed");
			this.btnSpeed.Name = "btnSpeed";
			this.toolTip.SetToolTip(this.btnSpeed, resources.GetString("btnSpeed.ToolTip"));
			this.btnSpeed.Click += new System.EventHandler(this.btnSpeed_Click);
			// 
			// btnOpt
			// 
			resources.ApplyResources(this.btnOpt, "btnOpt");
			this.btnOpt.Name = "btnOpt";
			this.toolTip.SetToolTip(this.btnOpt, resources.GetString("btnOpt.ToolTip"));
			this.btnOpt.Click += new System.EventHandler(this.btnOpt_Click);
			// 
			// btnSave
			// 
			resources.ApplyResources(this.btnSave, "btnSave");
			this.btnSave.Name = "btnSave";
			this.toolTip.SetToolTip(this.btnSave, resources.GetString("btnSave.ToolTip"));
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// chkMap
			// 
			resources.ApplyResources(this.chkMap, "chkMap");
			this.chkMap.Name = "chkMap";
			this.toolTip.SetToolTip(this.chkMap, resources.GetString("chkMap.ToolTip"));
			this.chkMap.CheckedChanged += new System.EventHandler(this.chkMap_CheckedChanged);
			// 
			// btnPrint
			// 
			resources.ApplyResources(this.btnPrint, "btnPrint");
			this.btnPrint.Name = "btnPrint";
			this.toolTip.SetToolTip(this.btnPrint, resources.GetString("btnPrint.ToolTip"));
			this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
			// 
			// btnPreview
			// 
			resources.ApplyResources(this.btnPreview, "btnPreview");
			this.btnPreview.Name = "btnPreview";
			this.toolTip.SetToolTip(this.btnPreview, resources.GetString("btnPreview.ToolTip"));
			this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
			// 
			// btnCopy
			// 
			resources.ApplyResources(this.btnCopy, "btnCopy");
			this.btnCopy.Name = "btnCopy";
			this.toolTip.SetToolTip(this.btnCopy, resources.GetString("btnCopy.ToolTip"));
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// chkProfile
			// 
			resources.ApplyResources(this.chkProfile, "chkProfile");
			this.chkProfile.Name = "chkProfile";
			this.toolTip.SetToolTip(this.chkProfile, resources.GetString("chkProfile.ToolTip"));
			this.chkProfile.CheckedChanged += new System.EventHandler(this.chkProfile_CheckedChanged);
			// 
			// datePicker1
			// 
			resources.ApplyResources(this.datePicker1, "datePicker1");
			this.datePicker1.Name = "datePicker1";
			this.toolTip.SetToolTip(this.datePicker1, resources.GetString("datePicker1.ToolTip"));
			this.datePicker1.ValueChanged += new System.EventHandler(this.dateFilter_ValueChanged);
			// 
			// datePicker2
			// 
			resources.ApplyResources(this.datePicker2, "datePicker2");
			this.datePicker2.Name = "datePicker2";
			this.toolTip.SetToolTip(this.datePicker2, resources.GetString("datePicker2.ToolTip"));
			this.datePicker2.ValueChanged += new System.EventHandler(this.dateFilter_ValueChanged);
			// 
			// timePicker1
			// 
			resources.ApplyResources(this.timePicker1, "timePicker1");
			this.timePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.timePicker1.Name = "timePicker1";
			this.timePicker1.ShowUpDown = true;
			this.toolTip.SetToolTip(this.timePicker1, resources.GetString("timePicker1.ToolTip"));
			this.timePicker1.ValueChanged += new System.EventHandler(this.dateFilter_ValueChanged);
			// 
			// timePicker2
			// 
			resources.ApplyResources(this.timePicker2, "timePicker2");
			this.timePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.timePicker2.Name = "timePicker2";
			this.timePicker2.ShowUpDown = true;
			this.toolTip.SetToolTip(this.timePicker2, resources.GetString("timePicker2.ToolTip"));
			this.timePicker2.ValueChanged += new System.EventHandler(this.dateFilter_ValueChanged);
			// 
			// btnHelp
			// 
			resources.ApplyResources(this.btnHelp, "btnHelp");
			this.btnHelp.Name = "btnHelp";
			this.toolTip.SetToolTip(this.btnHelp, resources.GetString("btnHelp.ToolTip"));
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// btnInfo
			// 
			resources.ApplyResources(this.btnInfo, "btnInfo");
			this.btnInfo.Name = "btnInfo";
			this.toolTip.SetToolTip(this.btnInfo, resources.GetString("btnInfo.ToolTip"));
			this.btnInfo.Click += new System.EventHandler(this.btnInfo_Click);
			// 
			// btnRefresh
			// 
			resources.ApplyResources(this.btnRefresh, "btnRefresh");
			this.btnRefresh.Name = "btnRefresh";
			this.toolTip.SetToolTip(this.btnRefresh, resources.GetString("btnRefresh.ToolTip"));
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// btnDeletePt
			// 
			resources.ApplyResources(this.btnDeletePt, "btnDeletePt");
			this.btnDeletePt.Name = "btnDeletePt";
			this.toolTip.SetToolTip(this.btnDeletePt, resources.GetString("btnDeletePt.ToolTip"));
			this.btnDeletePt.Click += new System.EventHandler(this.btnDeletePt_Click);
			// 
			// btnGoogle
			// 
			resources.ApplyResources(this.btnGoogle, "btnGoogle");
			this.btnGoogle.Name = "btnGoogle";
			this.toolTip.SetToolTip(this.btnGoogle, resources.GetString("btnGoogle.ToolTip"));
			this.btnGoogle.Click += new System.EventHandler(this.btnGoogle_Click);
			// 
			// chkPicture
			// 
			resources.ApplyResources(this.chkPicture, "chkPicture");
			this.chkPicture.Name = "chkPicture";
			this.toolTip.SetToolTip(this.chkPicture, resources.GetString("chkPicture.ToolTip"));
			this.chkPicture.CheckedChanged += new System.EventHandler(this.chkPicture_CheckedChanged);
			// 
			// chkPolar
			// 
			resources.ApplyResources(this.chkPolar, "chkPolar");
			this.chkPolar.Name = "chkPolar";
			this.toolTip.SetToolTip(this.chkPolar, resources.GetString("chkPolar.ToolTip"));
			this.chkPolar.CheckedChanged += new System.EventHandler(this.chkPolar_CheckedChanged);
			// 
			// btnChangeDate
			// 
			resources.ApplyResources(this.btnChangeDate, "btnChangeDate");
			this.btnChangeDate.Name = "btnChangeDate";
			this.toolTip.SetToolTip(this.btnChangeDate, resources.GetString("btnChangeDate.ToolTip"));
			this.btnChangeDate.Click += new System.EventHandler(this.btnChangeDate_Click);
			// 
			// statusBar
			// 
			resources.ApplyResources(this.statusBar, "statusBar");
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
				this.sbPanelProgress,
				this.sbPanelTrip,
				this.sbPanelSelection});
			this.statusBar.ShowPanels = true;
			this.statusBar.SizingGrip = false;
			this.toolTip.SetToolTip(this.statusBar, resources.GetString("statusBar.ToolTip"));
			// 
			// sbPanelProgress
			// 
			resources.ApplyResources(this.sbPanelProgress, "sbPanelProgress");
			this.sbPanelProgress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbPanelProgress.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
			// 
			// sbPanelTrip
			// 
			resources.ApplyResources(this.sbPanelTrip, "sbPanelTrip");
			this.sbPanelTrip.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			// 
			// sbPanelSelection
			// 
			resources.ApplyResources(this.sbPanelSelection, "sbPanelSelection");
			this.sbPanelSelection.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			// 
			// pictureBoxSaveAsProperties
			// 
			resources.ApplyResources(this.pictureBoxSaveAsProperties, "pictureBoxSaveAsProperties");
			this.pictureBoxSaveAsProperties.Name = "pictureBoxSaveAsProperties";
			this.pictureBoxSaveAsProperties.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxSaveAsProperties, resources.GetString("pictureBoxSaveAsProperties.ToolTip"));
			// 
			// cbFiles
			// 
			resources.ApplyResources(this.cbFiles, "cbFiles");
			this.cbFiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFiles.Name = "cbFiles";
			this.toolTip.SetToolTip(this.cbFiles, resources.GetString("cbFiles.ToolTip"));
			this.cbFiles.SelectedIndexChanged += new System.EventHandler(this.cbFiles_SelectedIndexChanged);
			// 
			// mnuMRU
			// 
			this.mnuMRU.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem1,
				this.menuItem2});
			resources.ApplyResources(this.mnuMRU, "mnuMRU");
			// 
			// menuItem1
			// 
			resources.ApplyResources(this.menuItem1, "menuItem1");
			this.menuItem1.Index = 0;
			// 
			// menuItem2
			// 
			resources.ApplyResources(this.menuItem2, "menuItem2");
			this.menuItem2.Index = 1;
			// 
			// FrmMain
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnChangeDate);
			this.Controls.Add(this.chkPolar);
			this.Controls.Add(this.chkPicture);
			this.Controls.Add(this.btnGoogle);
			this.Controls.Add(this.cbFiles);
			this.Controls.Add(this.btnDeletePt);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.btnInfo);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.timePicker2);
			this.Controls.Add(this.timePicker1);
			this.Controls.Add(this.datePicker2);
			this.Controls.Add(this.datePicker1);
			this.Controls.Add(this.chkProfile);
			this.Controls.Add(this.pictureBoxSaveAsProperties);
			this.Controls.Add(this.btnCopy);
			this.Controls.Add(this.btnPreview);
			this.Controls.Add(this.btnPrint);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.chkMap);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnOpt);
			this.Controls.Add(this.btnSpeed);
			this.Controls.Add(this.btnCalc);
			this.Controls.Add(this.lvPoint);
			this.Controls.Add(this.lblTrack);
			this.Controls.Add(this.btnFile);
			this.Controls.Add(this.lblFile);
			this.Controls.Add(this.cbTracks);
			this.Name = "FrmMain";
			this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			((System.ComponentModel.ISupportInitialize)(this.sbPanelProgress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbPanelTrip)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbPanelSelection)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSaveAsProperties)).EndInit();
			this.ResumeLayout(false);
		}

        /// <summary>
        /// Adds a separator and an "Info..." entry with id 0x10 to the window's system menu.
        /// WndProc answers that id with the About dialog. This step is skipped in design mode.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!this.DesignMode)
            {
                IntPtr hmenu = GetSystemMenu(this.Handle, 0);

                AppendMenu(hmenu, MF_SEPARATOR, 0, null);
                AppendMenu(hmenu, MF_STRING, 0x10, "Info...");
            }
        }

        protected override void OnClosing(CancelEventArgs e)
		{
			// appDir is the parent of LocalUserAppDataPath, found by cutting at the last directory
			// separator. For a path A\B\C, appDir is A\B: C is kept and every other subdirectory
			// of A\B is deleted recursively before the form closes.
			string appDir = Application.LocalUserAppDataPath.Substring(0,Application.LocalUserAppDataPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
			if (Directory.Exists(appDir))
			{
				foreach(string dir in Directory.GetDirectories(appDir))
				{
					if (dir!=Application.LocalUserAppDataPath)
					{
						Directory.Delete(dir, true);
					}
				}
			}
			base.OnClosing (e);
		}
	
		/// <summary>
		/// Runs one-time setup on the first activation, once the window is on screen, so the file
		/// dialog or any error box has a visible owner.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated (e);
			if (!firstTimeActivated)
			{
				firstTimeActivated = true;

				// The MRU list is loaded from the registry path and shown in the combo before
				// OpenFile adds to it.
				this.mruManager = new MRUManager();
				this.mruManager.Initialize(this, registryPath);
				this.UpdateMruCombo();

				string[] args = Environment.GetCommandLineArgs();
				// Main has already taken the file argument from the command line and passed it in
				// through the constructor.
				if (this.cmdLineArgFile!=string.Empty)
				{
					this.OpenFile(this.cmdLineArgFile);
				}
				else
				{
					// PerformClick runs btnFile_Click, so a start without a file asks for one
					// right away.
					this.btnFile.PerformClick();
				}
			}
		}

		/// <summary>
		/// handled is never set to true, so the base class processes every message, including the
		/// two handled here.
		/// </summary>
		protected override void WndProc( ref Message message )
		{
			bool handled = false;
			switch (message.Msg) 
			{
				case WM_SYSCOMMAND:

					int val = message.WParam.ToInt32();
					// 0x10 is the id OnLoad gives the appended system menu entry.
					if (val==0x10)
					{
						// the About was clicked
						FrmAbout about = new FrmAbout();
						about.ShowDialog(this);
					}

					break;
				
				case WM_USER+1001:
					// The selection is updated only if the flag is still set. Clearing it
					// afterwards lets the next selection change post a new message. While
					// UpdateSelection runs, the flag is still true, so no extra messages are
					// queued.
					if (this.invalidateSelection)
					{
						this.UpdateSelection();
						this.invalidateSelection = false;
					}
					break;

			}
			if (!handled) 
			{
				base.WndProc( ref message );
			}
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are compiled only when DEBUG
		/// is defined. It switches only the UI culture to English.
		/// </summary>
		[Conditional("DEBUG")]
		static void ChangeLanguage()
		{
			CultureInfo ci = CultureInfo.CreateSpecificCulture("en");
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
		}

		[STAThread]
		static void Main()
		{
			// ThreadException covers exceptions thrown in UI event handlers while the message loop
			// runs. The catch below covers exceptions thrown outside it, such as in the form's
			// constructor.
			Application.ThreadException += new ThreadExceptionEventHandler(GlobalExceptionHandler);
			
			try
			{

				string gpxFile = string.Empty;
				string[] cmdLineArgs = Environment.GetCommandLineArgs();
				int i = 0;
				// Element 0 of GetCommandLineArgs is the program itself, so only elements from
				// index 1 are read.
				foreach (string arg in cmdLineArgs)
				{
					if (i>0)
					{
						if (arg.ToLower().StartsWith("-lang="))
						{
							// Substring(6) removes the six characters of "-lang=", so "-lang=de"
							// gives "de". The argument is lowercased first, so the switch is
							// case-insensitive.
							string lang = arg.ToLower().Substring(6);
							CultureInfo ci = CultureInfo.CreateSpecificCulture(lang);
							if (ci!=null)
							{
								// The new culture takes the number and date formats of the current
								// UI culture. Only CurrentUICulture is replaced, so this changes
								// the language of the resources but not parsing or formatting.
								ci.NumberFormat = System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat;
								ci.DateTimeFormat = System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat;
								System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
							}
						}
						else
						{
							// Any other argument is taken as the file to open. If several are
							// given, the last one wins.
							gpxFile = arg;
						}
					}
					i++;
				}

				Application.EnableVisualStyles();
				// mainForm is assigned before Run starts the message loop, so FrmMain.MainForm is
				// available to other windows for as long as the application runs.
				Application.Run(mainForm = new FrmMain(gpxFile));

			}
			catch (Exception e)
			{
				GlobalExceptionHandler(null, new ThreadExceptionEventArgs(e));
			}

		}

		[Conditional("DEBUG")]
		static void ShowDebugButton(frmExceptionInfo exceptionDialog)
		{
			exceptionDialog.ShowDebugButton = true;
		}

		/// <summary>
		/// Wraps the exception in an ExceptionInfo and shows it modally in frmExceptionInfo. The
		/// dialog offers a restart and a report option, with the report checkbox initially
		/// unchecked. Main calls this handler directly with a null sender.
		/// </summary>
		public static void GlobalExceptionHandler(object sender, ThreadExceptionEventArgs e)
		{
			ExceptionInfo ei = new ExceptionInfo(e.Exception);

			StringBuilder sb = new StringBuilder();
			MemoryStream ms = new MemoryStream();
			// A serialization failure is ignored so the error dialog still appears. The memory
			// stream is closed in finally either way.
			try
			{
				SoapFormatter sf = new SoapFormatter();
				sf.Serialize(ms, ei);
				foreach (byte b in ms.GetBuffer())
				{
					sb.Append(Convert.ToChar(b));
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				ms.Close();
			}

			frmExceptionInfo dlgError = new frmExceptionInfo(ei);
			dlgError.UnhandledException = true;
			dlgError.ShowAppRestart = true;
			dlgError.MailTo = "support@vendor.example";
			dlgError.ShowReportErrorLabel = true;
			dlgError.CheckReportErrorLabel = false;
			dlgError.ShowDialog();
		}  

		public static void GlobalExitHandler(object sender, EventArgs e)
		{
		}

		#endregion		

		#region     *** Eigenschaften ***

		private Shared.Tools.ListView.LvTool lvTool;
		/// <summary>
		/// The LvTool is created on first use and bound to lvPoint. Print, copy and every export
		/// share its ExportProperties, so the SelectedRows value set in btnSave_Click stays in
		/// effect for later exports.
		/// </summary>
		private Shared.Tools.ListView.LvTool LvTool
		{
			get
			{
				if (this.lvTool == null) this.lvTool = new Shared.Tools.ListView.LvTool(this.lvPoint);
				return this.lvTool;
			}
		}

		/// <summary>
		/// Maximum point speed of the loaded track, in the current speed unit. It is kept up to
		/// date by UpdateItem and RefreshGpxFileInfoMaxSpeed.
		/// </summary>
		public double MaxSpeed
		{
			get {return this.gpxFileInfo.MaxSpeed;}
		}
			
		public bool MapActive
		{
			// True only while the map window exists and is not disposed. Once the user closes it,
			// the field still references it, but this property reports false.
			get { return this.frmMap!=null && !this.frmMap.IsDisposed; }
		}

		public bool PolarActive
		{
			get { return this.frmPolar!=null && !this.frmPolar.IsDisposed; }
		}

		public bool ProfileActive
		{
			get { return this.frmProfile!=null && !this.frmProfile.IsDisposed; }
		}

		public bool PictureActive
		{
			get { return this.frmPicture!=null && !this.frmPicture.IsDisposed; }
		}
		#endregion

		#region *** private Methoden ***
		/// <summary>
		/// Returns the chosen path. On cancel, on a cancelled download or on a missing file it
		/// returns the filename passed in unchanged, which is how btnFile_Click tells that nothing
		/// new was chosen. On success it remembers the folder in Settings.LastGpxDir.
		/// </summary>
		private string SelectFile(string filename)
		{
			string filter = resStrings.GetString("OPENFILE_FILTER");

			string ret = filename;
			Shared.Forms.FileDialog fileDialog = new Shared.Forms.FileDialog(this, false, null, "gpx", "", filter, 1);
			// The handler watches the filter index so that choosing a device entry can switch to
			// the download dialog.
			fileDialog.TypeChanged +=new Shared.Forms.FileDialog.TypeChangedHandler(this.SelectFileTypeChanged);
			fileDialog.FilterIndex = 1;
			fileDialog.InitialDirectory = Settings.LastGpxDir;
			if (fileDialog.ShowDialog()!=DialogResult.OK)
			{
				// A non-OK result with the flag set means the user picked a device filter. The
				// download dialog then produces the file instead of the file dialog.
				if (this.showFrmGpsDownload)
				{
					this.showFrmGpsDownload = false;

					FrmGPSDownload frmGPSDownload = new FrmGPSDownload(registryPath);
					frmGPSDownload.Port = 1;
					// The download dialog's file name is prefilled only with a name already typed
					// that ends in .gpx.
					if (fileDialog.FileName.ToLower().EndsWith(".gpx"))
					{
						frmGPSDownload.Filename = fileDialog.FileName;
					}
					if (frmGPSDownload.ShowDialog(this)!=DialogResult.OK)
					{
						return filename;
					}

					// The file written by the download dialog goes through the same existence
					// check as a chosen file.
					ret = frmGPSDownload.Filename;
				}
				else
				{
					return filename;
				}
			}
			else
			{
				ret = fileDialog.FileName;
			}

			if (!File.Exists(ret))
			{
				MessageBox.Show(this, this.resStrings.GetString("ERR_FILENOTEXIST"));
				return filename;
			}

			FileInfo fileInfo = new FileInfo(ret);
			Settings.LastGpxDir = fileInfo.DirectoryName;

			return ret;
		}

		/// <summary>
		/// Filter indexes above 4 are treated as GPS device entries. The method sets
		/// showFrmGpsDownload, which SelectFile reads when ShowDialog returns anything other than
		/// OK.
		/// </summary>
		private void SelectFileTypeChanged(object sender, EventArgs e)
		{
			Shared.Forms.FileDialog dlg = sender as Shared.Forms.FileDialog;
			if (dlg!=null)
			{
				if (dlg.FilterIndex>4) // gps device
				{
					this.showFrmGpsDownload = true;
					SendMessage(dlg.Handle, 0x10, 0, 0);
				}
			}
		}

		private void UpdateMruCombo()
		{
			// The combo is rebuilt from scratch each time, which also clears its selection.
			// OpenFile therefore sets SelectedIndex again after every call.
			cbFiles.Items.Clear();
			for(int i=0; i<mruManager.Count; i++)
			{
				cbFiles.Items.Add(this.mruManager.Get(i));
			}
		}
		private XmlDocument OpenGpx(string path)
		{
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, loading does not fetch external DTDs or entities referenced by the
			// file.
			xmlDocument.XmlResolver = null;
			try
			{
				xmlDocument.Load(path);

				XmlElement xmlRoot = xmlDocument.DocumentElement;

				// A namespace prefix test matches both GPX 1.0 and 1.1 namespace URIs. Documents
				// in any other namespace fall through and are returned unchanged.
				if (xmlRoot.NamespaceURI.StartsWith("http://www.topografix.com/GPX"))
				{
					// GPX
					return xmlDocument;
				}
				else if (xmlRoot.NamespaceURI.StartsWith("http://www.garmin.com/xmlschemas/TrainingCenterDatabase"))
				{
					// TCX - convert via Stylesheet into GPX
					XslCompiledTransform transform = new XslCompiledTransform();
					// The tcx2gpx.xsl stylesheet is loaded from the program folder. If it is
					// missing or the transform fails, the exception is reported by the catch
					// below.
					string stylesheetUriStr = System.IO.Path.Combine(Application.StartupPath, "tcx2gpx.xsl");
					transform.Load(stylesheetUriStr);
					MemoryStream ms = new MemoryStream();
					// The transform writes into memory. The stream is rewound and reloaded into
					// the same XmlDocument, which replaces the TCX content with GPX.
					transform.Transform(xmlDocument, null, ms);
					ms.Flush();
					ms.Seek(0, SeekOrigin.Begin);
					xmlDocument.Load(ms);
					ms.Close();

					return xmlDocument;
				}

			}
			catch(Exception ex)
			{
				ResourceManager resStrings = new ResourceManager(this.GetType().Namespace + ".strings", Assembly.GetExecutingAssembly());
				// After a failed load the returned document can have no DocumentElement. Callers
				// that use the root then throw.
				MessageBox.Show(this, resStrings.GetString("ERR_FILEFMT_XML") +  Environment.NewLine + ex.Message);
			}

			return xmlDocument;
		}

		/// <summary>
		/// loads the chosen GPX file
		/// </summary>
		/// <param name="path">the file path</param>
		private void OpenFile(string path)
		{
            ResourceManager resStrings = new ResourceManager(this.GetType().Namespace + ".strings", Assembly.GetExecutingAssembly());

			// If a track was selected, clearing the selection raises
			// cbTracks_SelectedIndexChanged. That runs LoadList with nothing selected, which
			// empties the list and the open views before the new file is read.
			cbTracks.SelectedIndex = -1;
			cbTracks.SelectedIndex = -1;
			cbTracks.Items.Clear();
			arWaypoint.Clear();
			gpxFileInfo.ClearFileInfo();

			if (!File.Exists(path))
			{
				MessageBox.Show(this, resStrings.GetString("ERR_FILENOTEXIST"));
				// When a missing file was picked from the MRU combo, its entry is removed and the
				// combo is rebuilt.
				if (this.cbFiles.SelectedIndex>=0)
				{
					this.mruManager.Remove(((string)this.cbFiles.Items[cbFiles.SelectedIndex]));
					this.UpdateMruCombo();
					this.cbFiles.SelectedIndex = -1;
				}
				return;
			}

			bool isNmea = false;
			bool isGpxOrTcx = false;

			// Detects the format from the first line that starts with an XML, GPX or TCX marker or
			// one of four NMEA sentence ids. For example, a file whose first matching line is
			// "$GPGGA,..." is NMEA. A file with no such line is reported as unknown.
			using(StreamReader sr = File.OpenText(path)) 
			{
				String input;
				while ((input=sr.ReadLine())!=null) 
				{
					if (input.StartsWith("<?xml") || input.StartsWith("<gpx") || input.StartsWith("<TrainingCenterDatabase"))
					{
						isGpxOrTcx = true;
						break;
					}
					else if (input.StartsWith("$GPRMC") || input.StartsWith("$GPGGA") || input.StartsWith("$GPGSA") || input.StartsWith("$GPGSV"))
					{
						isNmea = true;
						break;
					}
                }
			}

			if ((!isGpxOrTcx) && (!isNmea))
			{
				MessageBox.Show(this, resStrings.GetString("ERR_FILEFMT_UNK"), "Jasta", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			
			if (isNmea)
			{
				// FullPath is set before cbFiles.SelectedIndex is set to 0. That way
				// cbFiles_SelectedIndexChanged sees the same path and does not open the file a
				// second time.
				this.gpxFileInfo.FullPath = path;
				this.gpxFileInfo.Type = GpxFileInfo.FileType.NMEA;
				this.mruManager.Add(path);
				this.UpdateMruCombo();
				this.cbFiles.SelectedIndex = 0;

				// An NMEA file gets a single pseudo-track entry. Its points get TrackNr 1, which
				// maps to this entry in SaveGpx and SaveKml.
				cbTracks.Items.Add("NMEA");
			}
			else
			{
				XmlDocument xmlDocument = this.OpenGpx(path);
				try
				{
					this.gpxFileInfo.FullPath = path;

					// If OpenGpx could not load the file, the root is null and the first use of it
					// below throws. The catch at the end of this block reports that.
					XmlElement xmlRoot = xmlDocument.DocumentElement;

					this.mruManager.Add(path);
					this.UpdateMruCombo();
					this.cbFiles.SelectedIndex = 0;

					XmlNamespaceManager xmlManager = new XmlNamespaceManager(xmlDocument.NameTable);
					// The prefix "gps" is bound to the root's namespace. Every query first tries
					// the prefixed path and then the same path without a prefix.
					xmlManager.AddNamespace("gps", xmlRoot.NamespaceURI);

					XmlNodeList nodes = xmlRoot.SelectNodes("/gps:gpx/gps:trk", xmlManager);
					if (nodes.Count==0)
					{
						nodes = xmlRoot.SelectNodes("/gps:gpx/trk", xmlManager);
					}
					gpxFileInfo.TrackCount = nodes.Count;
					int trackIdx = 0;

					if (nodes.Count==0)
					{
						MessageBox.Show(this, resStrings.GetString("MSG_FILENOTRACKS"), "Jasta", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}

					this.sbPanelProgress.Text = resStrings.GetString("STATUS_LOADING");
					this.sbPanelProgress.Minimum = 0;
					this.sbPanelProgress.Maximum = nodes.Count;
					this.sbPanelProgress.Value = 0;
					// Parses numbers with "." as the decimal separator and no group separator,
					// whatever the user's culture. For example, "47.125" reads as 47.125 under a
					// culture that uses a comma.
					NumberFormatInfo nfi = new NumberFormatInfo();
					nfi.NumberDecimalSeparator = nfi.CurrencyDecimalSeparator = ".";
					nfi.NumberGroupSeparator = nfi.CurrencyGroupSeparator = "";
					// This loop only names the tracks and advances the progress bar. The track
					// points themselves are read later by InnerLoadListGpx for the chosen track.
					foreach (XmlNode nodeTrack in nodes)
					{
						trackIdx++;

						XmlElement eName = nodeTrack["name"];
						if (eName==null || eName.InnerText=="")
						{
							// Unnamed tracks are called "Track n", with n starting at 1.
							// InnerLoadListGpx builds the same names to find the chosen track, so
							// both places must stay alike.
							this.cbTracks.Items.Add("Track " + trackIdx.ToString());
						}
						else
						{
							this.cbTracks.Items.Add(eName.InnerText);
						}

						XmlNodeList nodesSegments = nodeTrack.SelectNodes("gps:trkseg", xmlManager);
						if (nodesSegments.Count==0)
						{
							nodesSegments = nodeTrack.SelectNodes("trkseg", xmlManager);
						}
						foreach (XmlNode nodeSegment in nodesSegments)
						{
							XmlNodeList nodesPoints = nodeSegment.SelectNodes("gps:trkpt", xmlManager);
							if (nodesPoints.Count==0)
							{
								nodesPoints = nodeSegment.SelectNodes("trkpt", xmlManager);
							}
						}
						this.statusBar.UpdateValue(this.sbPanelProgress, this.sbPanelProgress.Value+1);
					}
					if (trackIdx>1)
					{
						// The "all tracks" entry is appended last, and only when there are at
						// least two tracks. LoadList, InnerLoadListGpx and UpdateItem recognize it
						// as the last index of a combo with more than one item.
						this.cbTracks.Items.Add(resStrings.GetString("CB_ALLTRACKS"));
					}

					XmlNodeList nodesWP = xmlRoot.SelectNodes("/gps:gpx/gps:wpt", xmlManager);
					if (nodesWP.Count==0)
					{
						nodesWP = xmlRoot.SelectNodes("/gps:gpx/wpt", xmlManager);
					}
					this.gpxFileInfo.WaypointCount = nodesWP.Count;
					int wpIdx = 0;
					foreach (XmlNode nodeWP in nodesWP)
					{
						wpIdx++;
						XmlAttribute aLatitude = nodeWP.Attributes["lat"];
						XmlAttribute aLongitude = nodeWP.Attributes["lon"];
						XmlElement eHeight = nodeWP["ele"];
						XmlElement eTime = nodeWP["time"];
						XmlElement eName = nodeWP["name"];
						XmlElement eSym = nodeWP["sym"];
						if (aLatitude.Value!=null && aLongitude.Value!=null)
						{
							// GpsPointFromGpx may ask the user what to do. An Error status stops
							// reading waypoints. Any other null result skips only this waypoint.
							GpsPoint gpsPt = this.GpsPointFromGpx(nodeWP, aLatitude, aLongitude, eHeight, eTime, nfi);
							if (gpsPt==null)
							{
								if (this.gpxFileInfo.Status==GpxFileInfo.FileStatus.Error)
								{
									break;
								}
								continue;
							}
							if (eName!=null)
							{
								gpsPt.Name = eName.InnerText;
							}
							if (eSym!=null)
							{
								gpsPt.Sym = eSym.InnerText;
							}
							// A waypoint with an empty name gets "Waypoint n", where n is its
							// 1-based position among all wpt nodes, skipped ones included.
							if (gpsPt.Name=="")
							{
								gpsPt.Name = "Waypoint " + wpIdx.ToString();
							}
							this.arWaypoint.Add(gpsPt);
						}
					}

					this.sbPanelProgress.Text = resStrings.GetString("STATUS_READY");
					this.statusBar.UpdateValue(this.sbPanelProgress, 0);

				}
				catch(Exception ex)
				{
					MessageBox.Show(this, resStrings.GetString("ERR_FILEFMT_XML") +  Environment.NewLine + ex.Message);
				}
			}

			// A single entry is selected automatically, which raises SelectedIndexChanged and runs
			// LoadList. Otherwise the drop-down is opened so the user can choose. For example, a
			// file with three tracks has four entries.
			if (this.cbTracks.Items.Count==1)
			{
				this.cbTracks.SelectedIndex = 0;
			}
			else
			{
				this.cbTracks.Focus();
				this.cbTracks.DroppedDown = true;
			}

			// Waypoints are pushed to an open map here, because LoadList sends it only the track.
			if (this.MapActive)
			{
				this.frmMap.LoadWaypoints(this.arWaypoint);
			}

			if (this.PictureActive)
			{
				// The picture window looks for images in the folder of the newly opened file.
				this.frmPicture.ImageDir = gpxFileInfo.DirectoryName;
			}
		}

		/// <summary>
		/// reads the track points of a NMEA file into the list
		/// </summary>
		private void InnerLoadListNmea(int chkLoadListCnt, DateTime dtFilter1, DateTime dtFilter2)
		{
			NmeaInterpreter nmeaInterpreter = new NmeaInterpreter();
			FileInfo fileInfo = new FileInfo(this.gpxFileInfo.FullPath);
			this.sbPanelProgress.Minimum = 0;
			// The progress maximum is the file length in bytes, and each line advances it by its
			// character count. Line endings are not counted, so the bar stops slightly short of
			// the end.
			this.sbPanelProgress.Maximum = (int)fileInfo.Length;
			this.sbPanelProgress.Value = 0;

			// lastTime starts at 1980-01-01, the same value tested below as the marker for a point
			// without a date.
			DateTime lastTime = new DateTime(1980, 1, 1, 0, 0, 0);
			GpsPoint gpsPointRmc = null;
			GpsPoint gpsPointGga = null;
			int pointNr = 0;

			using (StreamReader sr = File.OpenText(this.gpxFileInfo.FullPath))
			{
				string input;
				// Pending points are emitted before the line just read is parsed, so each sentence
				// waits one line for its partner. The last pass, with input null, emits whatever
				// is still pending and then returns.
				while (true)
				{
					input = sr.ReadLine();

					GpsPoint gpsPt = null;
					// When a GGA and an RMC are both pending, the GGA point is used with the RMC's
					// time. A lone GGA is emitted when the next line is another GGA or the file
					// ends, and a lone RMC when the next is another RMC. For example, in RMC(t1),
					// GGA(t1), RMC(t2), reading RMC(t2) emits the GGA with time t1.
					if (gpsPointRmc != null && gpsPointGga != null)
					{
						gpsPt = gpsPointGga;
						gpsPt.Time = gpsPointRmc.Time;
					}
					else if (gpsPointGga != null && (input == null || input.StartsWith("$GPGGA")))
					{
						gpsPt = gpsPointGga;
					}
					else if (gpsPointRmc != null && (input == null || input.StartsWith("$GPRMC")))
					{
						gpsPt = gpsPointRmc;
					}

					if (gpsPt != null)
					{
						// Both pending points are cleared after emitting, even when only one of
						// them was used.
						gpsPointRmc = null;
						gpsPointGga = null;

						// A time without a date takes the date of the previous point. If the hour
						// goes backwards, the date advances one day: a previous point at 23:59:58
						// followed by 00:00:02 moves to the next day.
						if (gpsPt.Time.Day == 1 && gpsPt.Time.Month == 1 && gpsPt.Time.Year == 1980)
						{
							// no date in the sentence: continue with the date of the previous point
							if (gpsPt.Time.Hour < lastTime.Hour)
							{
								lastTime = lastTime.AddDays(1);
							}
							gpsPt.Time = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, gpsPt.Time.Hour, gpsPt.Time.Minute, gpsPt.Time.Second);
						}
						lastTime = gpsPt.Time;

						pointNr++;
						gpsPt.TrackNr = 1;
						gpsPt.SegmentNr = 1;
						gpsPt.PointNr = pointNr;

						// Points outside the filter get a PointNr but are not added. The method
						// must not return or skip here, because the current line still has to be
						// parsed.
						if (gpsPt.Time < dtFilter1 || gpsPt.Time > dtFilter2)
						{
							// Not added; the line just read is still parsed below.
						}
						else if (Settings.Intervall > 0 && this.lvPoint.Items.Count > 0)
						{
							// Compares with the last point added to the list. When the gap exceeds
							// Intervall seconds, points are filled in between. With Intervall 5
							// and a gap of 20 s, the loop adds points at +5, +10 and +15 s, and
							// the real point is not added itself.
							GpsPoint gpsPtLast = this.arTrack[this.lvPoint.Items.Count - 1] as GpsPoint;
							TimeSpan ts = gpsPt.Time - gpsPtLast.Time;
							if (ts.TotalSeconds > Settings.Intervall)
							{
								// Gaps of more than 50 intervals are not filled: with Intervall 5,
								// a 300 s gap (60 intervals) adds the real point alone.
								if (ts.TotalSeconds / Settings.Intervall > 50)
								{
									this.AddItem(gpsPt);
								}
								else
								{
									// These are per-second rates of change. Each filled point lies
									// at step × Intervall seconds from the last point along a
									// straight line.
									double deltaLatitude = (gpsPt.Latitude - gpsPtLast.Latitude) / ts.TotalSeconds;
									double deltaLongitude = (gpsPt.Longitude - gpsPtLast.Longitude) / ts.TotalSeconds;
									double deltaAltitude = (gpsPt.Altitude - gpsPtLast.Altitude) / ts.TotalSeconds;
									int step = 1;
									while (ts.TotalSeconds > Settings.Intervall)
									{
										GpsPoint gpsPtNew = new GpsPoint(gpsPtLast.Latitude, gpsPtLast.Longitude, gpsPtLast.Altitude, gpsPtLast.Time);
										gpsPtNew.Latitude += deltaLatitude * step * Settings.Intervall;
										gpsPtNew.Longitude += deltaLongitude * step * Settings.Intervall;
										gpsPtNew.Altitude += deltaAltitude * step * Settings.Intervall;
										gpsPtNew.Time = gpsPtNew.Time.Add(new TimeSpan(0, 0, 0, step * Settings.Intervall, 0));
										gpsPtNew.TrackNr = 1;
										gpsPtNew.SegmentNr = 1;
										gpsPtNew.PointNr = pointNr;
										this.AddItem(gpsPtNew);
										pointNr++;
										// Each pass shortens the remaining gap by one interval.
										// The loop stops once the remainder is no longer above
										// Intervall.
										ts = ts.Add(new TimeSpan(0, 0, 0, -Settings.Intervall, 0));
										step++;
									}
								}
							}
						}
						else
						{
							this.AddItem(gpsPt);
						}
					}

					if (input == null)
					{
						return;
					}

					this.statusBar.UpdateValue(this.sbPanelProgress, this.sbPanelProgress.Value + input.Length);

					if (input.StartsWith("$GPRMC"))
					{
						// A failed RMC parse also drops any pending GGA, so the next pairing
						// starts from scratch.
						gpsPointRmc = nmeaInterpreter.ParseGPRMC(input);
						if (gpsPointRmc == null)
						{
							gpsPointGga = null;
						}
					}
					if (input.StartsWith("$GPGGA"))
					{
						gpsPointGga = nmeaInterpreter.ParseGPGGA(input);
					}
				}
			}
		}

		/// <summary>
		/// creates a point from the gpx nodes; asks the user on errors
		/// </summary>
		private GpsPoint GpsPointFromGpx(XmlNode nPoint, XmlAttribute aLat, XmlAttribute aLon, XmlElement eHeight, XmlElement eTime, NumberFormatInfo nfi)
		{
			try
			{
				// Uses the dot-decimal format built by the caller, so coordinates read the same
				// under every culture.
				double latitude = double.Parse(aLat.Value.ToString(), NumberStyles.Number, nfi);
				double longitude = double.Parse(aLon.Value.ToString(), NumberStyles.Number, nfi);
				// A missing or blank ele element gives altitude 0.
				double altitude = (eHeight != null && eHeight.InnerText.Trim().Length > 0) ? double.Parse(eHeight.InnerText, NumberStyles.Number, nfi) : 0;
				// A missing time gives DateTime.MinValue, which the writers treat as "no time".
				// DateTime.Parse uses the current culture and turns times ending in "Z" into local
				// time.
				return new GpsPoint(latitude, longitude, altitude, eTime != null ? DateTime.Parse(eTime.InnerText) : DateTime.MinValue);
			}
			catch (Exception ex)
			{
				// Once the user has chosen SkipAll, further bad points are skipped without asking.
				if (this.gpxFileInfo.Status == GpxFileInfo.FileStatus.SkipAll)
				{
					return null;
				}
				FrmMsgCancelSkipAll dlg = new FrmMsgCancelSkipAll(nPoint, ex);
				dlg.ShowDialog(this);
				// The dialog's choice is stored in gpxFileInfo.Status. Callers stop on Error and
				// skip only this point otherwise.
				this.gpxFileInfo.Status = dlg.Status;
				return null;
			}
		}

		/// <summary>
		/// reads the track points of the selected gpx track(s) into the list
		/// </summary>
		private void InnerLoadListGpx(int chkLoadListCnt, DateTime dtFilter1, DateTime dtFilter2)
		{
			// The file is parsed again on every load, so changes made to it on disk since OpenFile
			// are picked up by Refresh.
			XmlDocument xmlDocument = this.OpenGpx(this.gpxFileInfo.FullPath);
			XmlElement xmlRoot = xmlDocument.DocumentElement;
			XmlNamespaceManager xmlManager = new XmlNamespaceManager(xmlDocument.NameTable);
			xmlManager.AddNamespace("gps", xmlRoot.NamespaceURI);

			XmlNodeList nodes = xmlRoot.SelectNodes("/gps:gpx/gps:trk", xmlManager);
			if (nodes.Count == 0)
			{
				nodes = xmlRoot.SelectNodes("/gps:gpx/trk", xmlManager);
			}

			int trackIdx = 0;
			foreach (XmlNode nodeTrack in nodes)
			{
				trackIdx++;

				XmlElement eName = nodeTrack["name"];
				string trackName = "Track " + trackIdx.ToString();
				if (eName != null && eName.InnerText != "")
				{
					trackName = eName.InnerText;
				}

				// "All tracks" means the last combo entry is selected in a combo with more than
				// one entry. Otherwise a track is loaded only when its name equals the selected
				// item, so tracks sharing a name are loaded together.
				bool allTracks = this.cbTracks.Items.Count > 1 && this.cbTracks.SelectedIndex == this.cbTracks.Items.Count - 1;
				if (trackName != this.cbTracks.SelectedItem.ToString() && !allTracks)
				{
					continue;
				}

				XmlNodeList nodesSegments = nodeTrack.SelectNodes("gps:trkseg", xmlManager);
				if (nodesSegments.Count == 0)
				{
					nodesSegments = nodeTrack.SelectNodes("trkseg", xmlManager);
				}
				int segmentNr = 1;
				int pointNr = 1;

				// All points of the track, across every segment, set the progress maximum for this
				// track.
				XmlNodeList nodesAllPoints = nodeTrack.SelectNodes("gps:trkseg/gps:trkpt", xmlManager);
				if (nodesAllPoints.Count == 0)
				{
					nodesAllPoints = nodeTrack.SelectNodes("trkseg/trkpt", xmlManager);
				}
				this.sbPanelProgress.Minimum = 0;
				this.sbPanelProgress.Maximum = nodesAllPoints.Count;
				this.sbPanelProgress.Value = 0;

				NumberFormatInfo nfi = new NumberFormatInfo();
				nfi.NumberDecimalSeparator = nfi.CurrencyDecimalSeparator = ".";
				nfi.NumberGroupSeparator = nfi.CurrencyGroupSeparator = "";

				foreach (XmlNode nodeSegment in nodesSegments)
				{
					XmlNodeList nodesPoints = nodeSegment.SelectNodes("gps:trkpt", xmlManager);
					if (nodesPoints.Count == 0)
					{
						nodesPoints = nodeSegment.SelectNodes("trkpt", xmlManager);
					}

					this.sbPanelProgress.Text = this.resStrings.GetString("STATUS_LOADING");
					// When segments are kept, the status text shows the current and total segment,
					// for example " 2/3", and point numbers restart at 1 in each segment. With
					// RemoveSegments, everything stays segment 1 and point numbers run on.
					if (!Settings.RemoveSegments)
					{
						if (this.cbTracks.SelectedIndex == this.cbTracks.Items.Count - 1)
						{
							this.sbPanelProgress.Text = this.sbPanelProgress.Text + " " + trackIdx.ToString() + " - ";
						}
						this.sbPanelProgress.Text = this.sbPanelProgress.Text + " " + segmentNr.ToString() + "/" + nodesSegments.Count.ToString();
						pointNr = 1;
					}

					foreach (XmlNode nodePoint in nodesPoints)
					{
						this.statusBar.UpdateValue(this.sbPanelProgress, this.sbPanelProgress.Value + 1);
						// A newer LoadList call has started, so this load stops at once.
						if (chkLoadListCnt != loadListCnt)
						{
							return;
						}

						XmlAttribute aLatitude = nodePoint.Attributes["lat"];
						XmlAttribute aLongitude = nodePoint.Attributes["lon"];
						XmlElement eHeight = nodePoint["ele"];
						XmlElement eTime = nodePoint["time"];
						// Track points need a latitude, a longitude and a time; unlike waypoints,
						// a point without a time is skipped.
						if (aLatitude.Value == null || aLatitude.Value.ToString().Trim().Length == 0 ||
							aLongitude.Value == null || aLongitude.Value.ToString().Trim().Length == 0 ||
							eTime == null || eTime.InnerText.Trim().Length == 0)
						{
							continue;
						}

						GpsPoint gpsPt = this.GpsPointFromGpx(nodePoint, aLatitude, aLongitude, eHeight, eTime, nfi);
						if (gpsPt == null)
						{
							if (this.gpxFileInfo.Status == GpxFileInfo.FileStatus.Error)
							{
								break;
							}
							continue;
						}

						// Points with coordinate values above 360 in magnitude are dropped as
						// unusable.
						if (System.Math.Abs(gpsPt.Latitude) > 360 || System.Math.Abs(gpsPt.Longitude) > 360)
						{
							continue;
						}

						gpsPt.TrackNr = trackIdx;
						gpsPt.SegmentNr = segmentNr;
						gpsPt.PointNr = pointNr;

						// pointNr advances only when a point is added, so filtered points leave no
						// gaps in the numbering.
						if (gpsPt.Time < dtFilter1 || gpsPt.Time > dtFilter2)
						{
							continue;
						}

						// Gaps are filled the same way as in InnerLoadListNmea. The track and
						// segment numbers of the filled points come from the current point, and
						// every filled point advances pointNr.
						if (Settings.Intervall > 0 && this.lvPoint.Items.Count > 0)
						{
							GpsPoint gpsPtLast = this.arTrack[this.lvPoint.Items.Count - 1] as GpsPoint;
							TimeSpan ts = gpsPt.Time - gpsPtLast.Time;
							if (ts.TotalSeconds > Settings.Intervall)
							{
								if (ts.TotalSeconds / Settings.Intervall > 50)
								{
									this.AddItem(gpsPt);
									pointNr++;
								}
								else
								{
									double deltaLatitude = (gpsPt.Latitude - gpsPtLast.Latitude) / ts.TotalSeconds;
									double deltaLongitude = (gpsPt.Longitude - gpsPtLast.Longitude) / ts.TotalSeconds;
									double deltaAltitude = (gpsPt.Altitude - gpsPtLast.Altitude) / ts.TotalSeconds;
									int step = 1;
									while (ts.TotalSeconds > Settings.Intervall)
									{
										GpsPoint gpsPtNew = new GpsPoint(gpsPtLast.Latitude, gpsPtLast.Longitude, gpsPtLast.Altitude, gpsPtLast.Time);
										gpsPtNew.Latitude += deltaLatitude * step * Settings.Intervall;
										gpsPtNew.Longitude += deltaLongitude * step * Settings.Intervall;
										gpsPtNew.Altitude += deltaAltitude * step * Settings.Intervall;
										gpsPtNew.Time = gpsPtNew.Time.Add(new TimeSpan(0, 0, 0, step * Settings.Intervall, 0));
										gpsPtNew.TrackNr = trackIdx;
										gpsPtNew.SegmentNr = segmentNr;
										gpsPtNew.PointNr = pointNr;
										this.AddItem(gpsPtNew);
										pointNr++;
										ts = ts.Add(new TimeSpan(0, 0, 0, -Settings.Intervall, 0));
										step++;
									}
								}
							}
						}
						else
						{
							this.AddItem(gpsPt);
							pointNr++;
						}
					}

					// The segment number advances only when segments are kept. With
					// RemoveSegments, all points stay in segment 1.
					if (!Settings.RemoveSegments)
					{
						segmentNr++;
					}
				}
			}
		}

		/// <summary>
		/// fills the point list with the selected track(s)
		/// </summary>
		private void LoadList()
		{
			// The copy in chkLoadListCnt is passed to the inner loaders and checked in every loop.
			// A later call to LoadList bumps loadListCnt and makes this load stop early.
			loadListCnt++;
			int chkLoadListCnt = loadListCnt;

			this.lvPoint.Focus();
			this.lvPoint.Items.Clear();
			this.arTrack.Clear();
			sbPanelTrip.Text = String.Format(fmtPanelTrip, "-", "-");
			sbPanelSelection.Text = String.Format(fmtPanelSelection, "-", "-");
			// Track data is cleared before any point is added, because UpdateItem folds each new
			// point into gpxFileInfo's maximum speed, bounds and intervals.
			this.gpxFileInfo.ClearTrackInfo();

			DateTime dtFilter1 = DateTime.MinValue;
			DateTime dtFilter2 = DateTime.MaxValue;
			// The filter applies only after the user has edited a picker. It combines the date of
			// each date picker with the time of day of its time picker. Otherwise the full range
			// from MinValue to MaxValue lets every point through.
			if (this.dateFilterValueChanged)
			{
				dtFilter1 = this.datePicker1.Value.Date + this.timePicker1.Value.TimeOfDay;
				dtFilter2 = this.datePicker2.Value.Date + this.timePicker2.Value.TimeOfDay;
			}

			if (this.MapActive)
			{
				// Open views are emptied first, so they never show the old track while the new one
				// loads.
				this.frmMap.LoadTrack(null);
			}
			if (this.ProfileActive)
			{
				this.frmProfile.LoadTrack(null);
			}
			if (this.PolarActive)
			{
				this.frmPolar.LoadTrack(null);
			}

			if (this.cbTracks.SelectedIndex >= 0)
			{
				Cursor cursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				this.sbPanelProgress.Text = this.resStrings.GetString("STATUS_LOADING");
				this.lvPoint.SuppressUpdateOnPaint = true;

				if (this.gpxFileInfo.Type == GpxFileInfo.FileType.NMEA)
				{
					this.InnerLoadListNmea(chkLoadListCnt, dtFilter1, dtFilter2);
				}
				else
				{
					this.InnerLoadListGpx(chkLoadListCnt, dtFilter1, dtFilter2);
				}
				if (chkLoadListCnt != loadListCnt)
				{
					return;
				}

				// One flag per list row. A flagged row is drawn red and, with RemoveErrors,
				// removed after the scan.
				bool[] errors = new bool[this.lvPoint.Items.Count];
				if (Settings.DetectErrors > 0)
				{
					this.sbPanelProgress.Text = this.resStrings.GetString("STATUS_DETECTERR");
					this.sbPanelProgress.Minimum = 0;
					this.sbPanelProgress.Maximum = this.lvPoint.Items.Count;
					this.sbPanelProgress.Value = 0;
				}

				foreach (ListViewItem item in this.lvPoint.Items)
				{
					if (chkLoadListCnt != loadListCnt)
					{
						return;
					}
					errors[item.Index] = false;
					GpsPoint gpsPt = this.arTrack[item.Index] as GpsPoint;

					// The speed bar has up to ten '|' characters scaled to the maximum speed. A
					// point at half the maximum gets 5, and a maximum of 0 gives no bar.
					double bars = this.gpxFileInfo.MaxSpeed > 0 ? gpsPt.Speed * 10 / this.gpxFileInfo.MaxSpeed : 0;
					if (bars >= 0 && bars < int.MaxValue)
					{
						item.SubItems[chSpeedProgress.Index].Text = new string('|', Convert.ToInt32(System.Math.Round(bars)));
					}

					if (Settings.DetectErrors > 0)
					{
						this.statusBar.UpdateValue(this.sbPanelProgress, this.sbPanelProgress.Value + 1);
						if (chkLoadListCnt != loadListCnt)
						{
							return;
						}

						double avgSpeed = 0;
						double weightSpeed = 0;
						double avgDeltaVUp = 0;
						double weightDeltaVUp = 0;
						GpsPoint gpsPointFirst = this.arTrack[0] as GpsPoint;
						GpsPoint gpsPointLast = this.arTrack[this.lvPoint.Items.Count - 1] as GpsPoint;

						// A point whose time lies before the first point or after the last is
						// flagged at once.
						if (gpsPt.Time < gpsPointFirst.Time || gpsPt.Time > gpsPointLast.Time)
						{
							errors[item.Index] = true;
							item.ForeColor = Color.Red;
						}
						else if (double.IsNaN(gpsPt.Speed) || double.IsInfinity(gpsPt.Speed) ||
							FrmCalc.ConvSpeed(gpsPt.Speed, Settings.UnitSpeed, UnitsSpeed.KilometerPerHour) > 1000 + (10 - (Settings.DetectErrors - 1)) * 200)
						{
							// Reached when the speed is NaN or infinite, or above 1000 + (11 −
							// DetectErrors) × 200 km/h after conversion. DetectErrors 1 gives a
							// limit of 3000 km/h, and 10 gives 1200 km/h.
							errors[item.Index] = true;
							item.ForeColor = Color.Red;
						}
						else if (gpsPt.Speed >= Settings.DetectErrors)
						{
							// Only points with speed at or above DetectErrors are compared with
							// their neighbours. The window runs from index−5 to index+4. The
							// weight climbs 1.0, 1.25, 1.5, 1.75, 2.0 toward the point and falls
							// 2.0, 1.75, 1.5, 1.25 after it, so nearer neighbours count more.
							double weight = 0.75;
							for (int idx = item.Index - 5; idx < item.Index + 5; idx++)
							{
								if (idx <= item.Index)
								{
									weight += 0.25;
								}
								else
								{
									weight -= 0.25;
								}
								// A neighbour is used only if it lies inside the list, is not
								// already flagged and belongs to the same track and segment. Later
								// neighbours are not yet scanned, so only their flags set through
								// the index−1 rule below can exclude them.
								if (idx != item.Index && idx >= 0 && idx < this.lvPoint.Items.Count && !errors[idx])
								{
									GpsPoint gpsPtNeighbour = this.arTrack[idx] as GpsPoint;
									if (gpsPtNeighbour.TrackNr == gpsPt.TrackNr && gpsPtNeighbour.SegmentNr == gpsPt.SegmentNr)
									{
										avgSpeed += weight * gpsPtNeighbour.Speed;
										weightSpeed += weight;
										if (gpsPtNeighbour.DeltaV > 0)
										{
											avgDeltaVUp += weight * gpsPtNeighbour.DeltaV;
											weightDeltaVUp += weight;
										}
									}
								}
							}
							// An average is formed only when something was accumulated. Otherwise
							// it stays 0, which makes the comparisons below easier to meet.
							if (avgSpeed > 0 && weightSpeed > 0)
							{
								avgSpeed /= weightSpeed;
							}
							if (avgDeltaVUp > 0 && weightDeltaVUp > 0)
							{
								avgDeltaVUp /= weightDeltaVUp;
							}

							// With k = 11 − DetectErrors, a point is flagged in three cases. The
							// first is speed above avgSpeed × (1 + k) together with |DeltaV| above
							// 0.1k. The second is acceleration above 1 + 10k. The third is a rise
							// in speed with acceleration above 0.1k and DeltaV above avgDeltaVUp ×
							// (1 + k). At DetectErrors 10 (k = 1), the first case needs twice the
							// average speed.
							if ((gpsPt.Speed > avgSpeed * (1 + (10 - (Settings.DetectErrors - 1)) * 1.0) && System.Math.Abs(gpsPt.DeltaV) > 0.1 * (10 - (Settings.DetectErrors - 1))) ||
								gpsPt.Acceleration > 1 + (10 - (Settings.DetectErrors - 1)) * 10.0 ||
								(gpsPt.DeltaV > 0 && gpsPt.Acceleration > (10 - (Settings.DetectErrors - 1)) * 0.1 && gpsPt.DeltaV > avgDeltaVUp * (1 + (10 - (Settings.DetectErrors - 1)) * 1.0)))
							{
								errors[item.Index] = true;
								item.ForeColor = Color.Red;
								if (item.Index > 0)
								{
									// The previous point is flagged too, but not coloured. With
									// RemoveErrors it is removed along with this one.
									errors[item.Index - 1] = true;
								}
							}
						}
					}
				}

				if (Settings.DetectErrors > 0 && Settings.RemoveErrors)
				{
					// Rows are removed from the end backwards, so the indexes of rows not yet
					// visited stay valid.
					for (int idx = this.lvPoint.Items.Count - 1; idx >= 0; idx--)
					{
						if (chkLoadListCnt != loadListCnt)
						{
							return;
						}
						if (errors[idx])
						{
							this.RemoveItem(idx);
						}
					}
					// After removal, the maximum speed is recomputed and the running totals are
					// chained again. The deltas stored in each point are kept as computed before
					// removal.
					this.RefreshGpxFileInfoMaxSpeed();
					foreach (ListViewItem item in this.lvPoint.Items)
					{
						if (chkLoadListCnt != loadListCnt)
						{
							return;
						}
						this.UpdateItemSummaries(item);
						double bars = (this.arTrack[item.Index] as GpsPoint).Speed * 10 / this.gpxFileInfo.MaxSpeed;
						if (bars >= 0 && bars < int.MaxValue)
						{
							item.SubItems[chSpeedProgress.Index].Text = new string('|', Convert.ToInt32(System.Math.Round(bars)));
						}
					}
				}

				this.lvPoint.SuppressUpdateOnPaint = false;
				this.sbPanelProgress.Text = this.resStrings.GetString("STATUS_READY");
				this.statusBar.UpdateValue(this.sbPanelProgress, 0);
				this.lvPoint.UpdateSubItemSpeedProgressBars();
				this.UpdateTripSummary();
				Cursor.Current = cursor;
			}

			// Every action that needs points is enabled only while the list is non-empty.
			bool hasPoints = this.lvPoint.Items.Count > 0;
			this.btnSpeed.Enabled = this.chkPolar.Enabled = this.chkProfile.Enabled = this.chkPicture.Enabled =
				this.btnCopy.Enabled = this.btnPrint.Enabled = this.btnPreview.Enabled = this.btnSave.Enabled =
				this.btnGoogle.Enabled = this.btnChangeDate.Enabled = hasPoints;

			if (this.ProfileActive)
			{
				this.frmProfile.LoadTrack(this.arTrack);
			}
			if (this.MapActive)
			{
				// A map window without a map file gets the empty map, sized to the bounds of the
				// new track.
				if (this.frmMap.File == string.Empty)
				{
					this.ReloadMapfile(true);
				}
				this.frmMap.LoadTrack(this.arTrack);
			}
			if (this.PolarActive)
			{
				this.frmPolar.LoadTrack(this.arTrack);
			}

			if (this.lvPoint.Items.Count > 0)
			{
				if (this.lvPoint.SelectedItems.Count == 0)
				{
					// The first row is selected when nothing is, which posts a selection update so
					// the views get a mark.
					this.lvPoint.Items[0].Selected = true;
				}
				GpsPoint gpsPointStart = this.arTrack[0] as GpsPoint;
				GpsPoint gpsPointEnd = this.arTrack[this.lvPoint.Items.Count - 1] as GpsPoint;
				// Unless the user set a filter, the pickers show the loaded track's first and last
				// times. The pickers do not have focus here, so setting them does not mark the
				// filter as changed.
				if (!this.dateFilterValueChanged)
				{
					this.datePicker1.Value = gpsPointStart.Time;
					this.timePicker1.Value = gpsPointStart.Time;
					this.datePicker2.Value = gpsPointEnd.Time;
					this.timePicker2.Value = gpsPointEnd.Time;
				}
			}
		}

		/// <summary>
		/// updates the trip values and the trip panel of the status bar
		/// </summary>
		private void UpdateTripSummary()
		{
			// Trip totals are taken from the last point's running sums. The average speed is the
			// total distance over the time from the first to the last point: 12 km in 2 h gives 6
			// km/h when those are the units.
			if (this.lvPoint.Items.Count > 0)
			{
				GpsPoint gpsPointStart = this.arTrack[0] as GpsPoint;
				GpsPoint gpsPointEnd = this.arTrack[this.lvPoint.Items.Count - 1] as GpsPoint;
				this.gpxFileInfo.Trip = gpsPointEnd.DistanceTrack;
				this.gpxFileInfo.TripUp = gpsPointEnd.DistanceTrackUp;
				this.gpxFileInfo.TripDown = gpsPointEnd.DistanceTrackDown;
				this.gpxFileInfo.AvgSpeed = FrmCalc.Speed(gpsPointEnd.DistanceTrack, gpsPointStart.Time, gpsPointEnd.Time, Settings.UnitTime);
				this.gpxFileInfo.AltitudeUp = gpsPointEnd.AltitudeTrackUp;
				this.gpxFileInfo.AltitudeDown = gpsPointEnd.AltitudeTrackDown;
				sbPanelTrip.Text = String.Format(fmtPanelTrip,
					this.gpxFileInfo.Trip.ToString("0.0000") + " " + JastaSettings.ToString(Settings.UnitLength),
					this.gpxFileInfo.AvgSpeed.ToString("0.00") + " " + JastaSettings.ToString(Settings.UnitSpeed));
				return;
			}

			this.gpxFileInfo.Trip = 0;
			this.gpxFileInfo.TripUp = 0;
			this.gpxFileInfo.TripDown = 0;
			this.gpxFileInfo.AvgSpeed = 0;
			this.gpxFileInfo.AltitudeUp = 0;
			this.gpxFileInfo.AltitudeDown = 0;
			sbPanelTrip.Text = String.Format(fmtPanelTrip, "-", "-");
		}

		private ListViewItem AddItem(GpsPoint gpsPt)
		{
			// The point goes into arTrack before the row is created, because UpdateItem reads
			// arTrack[item.Index]. One empty sub-item per column makes every ch*.Index valid.
			this.arTrack.Add(gpsPt);
			ListViewItem item = this.lvPoint.Items.Add("");
			for (int i = 1; i < this.lvPoint.Columns.Count; i++)
			{
				item.SubItems.Add("");
			}
			this.UpdateItem(item);
			return item;
		}

		private void RemoveItem(int idx)
		{
			// Removes the same index from both lists to keep them parallel. Neighbours are not
			// recalculated here; callers do that.
			this.arTrack.RemoveAt(idx);
			this.lvPoint.Items.RemoveAt(idx);
		}

		/// <summary>
		/// recalculates the summed up values of a point from its predecessor
		/// </summary>
		private void UpdateItemSummaries(ListViewItem item)
		{
			// Rebuilds only the running totals of this point from its predecessor, using the
			// point's stored deltas, and refreshes the distance column. Row 0 is left as it is.
			// Rows must be processed in list order, because each reads its predecessor's totals.
			GpsPoint gpsPt = this.arTrack[item.Index] as GpsPoint;
			if (item.Index > 0)
			{
				GpsPoint gpsPtPrev = this.arTrack[item.Index - 1] as GpsPoint;
				gpsPt.HDistanceTrack = gpsPtPrev.HDistanceTrack;
				gpsPt.DistanceTrack = gpsPtPrev.DistanceTrack;
				gpsPt.DistanceTrackUp = gpsPtPrev.DistanceTrackUp;
				gpsPt.DistanceTrackDown = gpsPtPrev.DistanceTrackDown;
				gpsPt.AltitudeTrackUp = gpsPtPrev.AltitudeTrackUp;
				gpsPt.AltitudeTrackDown = gpsPtPrev.AltitudeTrackDown;

				gpsPt.HDistanceTrack += gpsPt.DeltaSHorz;
				gpsPt.DistanceTrack += gpsPt.DeltaS;
				if (gpsPt.DeltaAlt > 0)
				{
					gpsPt.DistanceTrackUp += gpsPt.DeltaS;
					gpsPt.AltitudeTrackUp += gpsPt.DeltaAlt;
				}
				if (gpsPt.DeltaAlt < 0)
				{
					gpsPt.DistanceTrackDown += gpsPt.DeltaS;
					gpsPt.AltitudeTrackDown -= gpsPt.DeltaAlt;
				}
				item.SubItems[chDist.Index].Text = gpsPt.DistanceTrack.ToString("0.0000");
			}
		}

		/// <summary>
		/// calculates the values of a point and shows them in its list item
		/// </summary>
		private void UpdateItem(ListViewItem item)
		{
			// Computes the point's deltas against its predecessor, adds them to totals copied from
			// the predecessor, and fills every column of the row. It also widens the maximum
			// speed, bounds, altitude range and interval range in gpxFileInfo. The row must
			// already be in place, with its predecessor computed.
			GpsPoint gpsPt = this.arTrack[item.Index] as GpsPoint;
			GpsPoint gpsPtPrev = null;
			double distanceHorz = 0;
			double distanceVert = 0;
			double distance = 0;
			double speed = 0;
			double acceleration = 0;
			double direction = 0;
			double gradient = 0;

			if (item.Index > 0)
			{
				gpsPtPrev = this.arTrack[item.Index - 1] as GpsPoint;
				gpsPt.HDistanceTrack = gpsPtPrev.HDistanceTrack;
				gpsPt.DistanceTrack = gpsPtPrev.DistanceTrack;
				gpsPt.DistanceTrackUp = gpsPtPrev.DistanceTrackUp;
				gpsPt.DistanceTrackDown = gpsPtPrev.DistanceTrackDown;
				gpsPt.AltitudeTrackUp = gpsPtPrev.AltitudeTrackUp;
				gpsPt.AltitudeTrackDown = gpsPtPrev.AltitudeTrackDown;
			}

			if (gpsPtPrev != null)
			{
				// CalculatingModel 0 selects FrmCalc.DistanceSphere, and any other value selects
				// DistanceEllipsoid. Both give the horizontal distance in the length unit.
				distanceHorz = Settings.CalculatingModel == 0
					? FrmCalc.DistanceSphere(gpsPtPrev.Latitude, gpsPtPrev.Longitude, gpsPt.Latitude, gpsPt.Longitude, Settings.UnitLength)
					: FrmCalc.DistanceEllipsoid(gpsPtPrev.Latitude, gpsPtPrev.Longitude, gpsPt.Latitude, gpsPt.Longitude, Settings.UnitLength);
				distance = distanceHorz;
				// Altitudes are stored in metres. The absolute difference is converted to the
				// length unit, so both distances share one unit.
				distanceVert = gpsPtPrev.Altitude > gpsPt.Altitude ? gpsPtPrev.Altitude - gpsPt.Altitude : gpsPt.Altitude - gpsPtPrev.Altitude;
				distanceVert = FrmCalc.ConvDistance(distanceVert, UnitsLength.Meter, Settings.UnitLength);
				// The gradient is the climb as a percentage of the horizontal distance: 5 m up
				// over 100 m gives 5. When the horizontal distance is 0, the double division gives
				// Infinity or NaN instead of throwing.
				gradient = 100 * distanceVert / distanceHorz;
				if (Settings.CalculatingTrue == 1)
				{
					// With CalculatingTrue 1, the slant distance is used: 30 horizontal and 40
					// vertical give 50.
					distance = System.Math.Sqrt(distanceHorz * distanceHorz + distanceVert * distanceVert);
				}

				// Two points at the same time cannot give a speed. The predecessor's speed is
				// reused, and the point keeps the acceleration and direction it already holds.
				if (gpsPtPrev.Time == gpsPt.Time)
				{
					speed = gpsPtPrev.Speed;
					acceleration = gpsPt.Acceleration;
					direction = gpsPt.Direction;
				}
				else
				{
					speed = FrmCalc.Speed(distance, gpsPtPrev.Time, gpsPt.Time, Settings.UnitTime);
					// Acceleration is computed in metres per second from both speeds converted out
					// of the display unit, independent of the unit setting.
					acceleration = FrmCalc.Acceleration(
						FrmCalc.ConvSpeed(gpsPtPrev.Speed, Settings.UnitSpeed, UnitsSpeed.MeterPerSecond),
						FrmCalc.ConvSpeed(speed, Settings.UnitSpeed, UnitsSpeed.MeterPerSecond),
						gpsPtPrev.Time, gpsPt.Time);
					// A point that did not move keeps the previous direction, since no bearing
					// exists between equal positions.
					if (gpsPtPrev.Latitude == gpsPt.Latitude && gpsPtPrev.Longitude == gpsPt.Longitude)
					{
						direction = gpsPtPrev.Direction;
					}
					else
					{
						direction = FrmCalc.Direction(gpsPtPrev.Latitude, gpsPtPrev.Longitude, gpsPt.Latitude, gpsPt.Longitude);
					}
				}

				gpsPt.DeltaS = distance;
				gpsPt.DeltaSHorz = distanceHorz;
				// DeltaV is in the display speed unit. The error detection in LoadList compares it
				// with the averages of neighbouring points.
				gpsPt.DeltaV = speed - gpsPtPrev.Speed;
				gpsPt.DeltaT = new TimeSpan(gpsPt.Time.Ticks - gpsPtPrev.Time.Ticks);
				gpsPt.DeltaAlt = gpsPt.Altitude - gpsPtPrev.Altitude;
			}

			gpsPt.Direction = direction;
			gpsPt.Speed = speed;
			gpsPt.Acceleration = acceleration;
			// Row 0 has no predecessor, so it adds its own stored deltas to its own totals.
			gpsPt.HDistanceTrack += gpsPt.DeltaSHorz;
			gpsPt.DistanceTrack += gpsPt.DeltaS;
			// The gradient gets the sign of the altitude change. A change of 0 leaves Gradient as
			// it was.
			if (gpsPt.DeltaAlt > 0)
			{
				gpsPt.DistanceTrackUp += gpsPt.DeltaS;
				gpsPt.AltitudeTrackUp += gpsPt.DeltaAlt;
				gpsPt.Gradient = gradient;
			}
			if (gpsPt.DeltaAlt < 0)
			{
				gpsPt.DistanceTrackDown += gpsPt.DeltaS;
				gpsPt.AltitudeTrackDown -= gpsPt.DeltaAlt;
				gpsPt.Gradient = -gradient;
			}

			string segment = string.Empty;
			// In the all-tracks view, the label is "track - segment/point", for example "2 -
			// 1/15". Otherwise it is "1/15".
			if (this.cbTracks.Items.Count > 1 && this.cbTracks.SelectedIndex == this.cbTracks.Items.Count - 1)
			{
				segment += gpsPt.TrackNr.ToString() + " - ";
			}
			segment += gpsPt.SegmentNr.ToString() + "/" + gpsPt.PointNr.ToString();
			item.SubItems[chSegment.Index].Text = segment;

			switch (Settings.TimeFormat)
			{
				case TimeFormats.Time:
					item.SubItems[chTime.Index].Text = gpsPt.Time.ToString("T");
					break;
				case TimeFormats.Timespan:
					TimeSpan timespan = new TimeSpan(0);
					// The time is relative to the first point. For row 0 this gives 0, because
					// AddItem has already added the row.
					if (this.lvPoint.Items.Count > 0)
					{
						GpsPoint gpsPtFirst = this.arTrack[0] as GpsPoint;
						timespan = new TimeSpan(gpsPt.Time.Ticks - gpsPtFirst.Time.Ticks);
					}
					item.SubItems[chTime.Index].Text = timespan.ToString();
					break;
				default:
					item.SubItems[chTime.Index].Text = gpsPt.Time.ToString();
					break;
			}

			item.SubItems[chLat.Index].Text = gpsPt.Latitude.ToString("0.000000");
			item.SubItems[chLon.Index].Text = gpsPt.Longitude.ToString("0.000000");
			item.SubItems[chHeight.Index].Text = FrmCalc.ConvDistance(gpsPt.Altitude, UnitsLength.Meter, Settings.UnitHeight).ToString("0.00");
			item.SubItems[chDist.Index].Text = gpsPt.DistanceTrack.ToString("0.0000");
			item.SubItems[chSpeed.Index].Text = gpsPt.Speed.ToString("0.00");
			// Blank placeholder for the speed bar. LoadList writes the bars once the maximum speed
			// is known.
			item.SubItems[chSpeedProgress.Index].Text = "        ";
			item.SubItems[chDirection.Index].Text = gpsPt.Direction.ToString("000");

			// Speed, latitude and longitude extremes only widen here. They are reset only by
			// LoadList through ClearTrackInfo, and the maximum speed also by
			// RefreshGpxFileInfoMaxSpeed.
			if (speed > this.gpxFileInfo.MaxSpeed)
			{
				this.gpxFileInfo.MaxSpeed = speed;
			}
			if (gpsPt.Latitude < this.gpxFileInfo.MinLatitude)
			{
				this.gpxFileInfo.MinLatitude = gpsPt.Latitude;
			}
			if (gpsPt.Latitude > this.gpxFileInfo.MaxLatitude)
			{
				this.gpxFileInfo.MaxLatitude = gpsPt.Latitude;
			}
			if (gpsPt.Longitude < this.gpxFileInfo.MinLongitude)
			{
				this.gpxFileInfo.MinLongitude = gpsPt.Longitude;
			}
			if (gpsPt.Longitude > this.gpxFileInfo.MaxLongitude)
			{
				this.gpxFileInfo.MaxLongitude = gpsPt.Longitude;
			}
			// NaN marks an altitude extreme with no value yet, so the first point sets both.
			if (double.IsNaN(this.gpxFileInfo.AltitudeMax) || gpsPt.Altitude > this.gpxFileInfo.AltitudeMax)
			{
				this.gpxFileInfo.AltitudeMax = gpsPt.Altitude;
			}
			if (double.IsNaN(this.gpxFileInfo.AltitudeMin) || gpsPt.Altitude < this.gpxFileInfo.AltitudeMin)
			{
				this.gpxFileInfo.AltitudeMin = gpsPt.Altitude;
			}
			// Only positive time steps count toward the interval range. Repeated timestamps and
			// row 0 are ignored. A zero interval means no value yet.
			if (gpsPt.DeltaT.Ticks > 0)
			{
				if (this.gpxFileInfo.MinInterval == TimeSpan.Zero || gpsPt.DeltaT < this.gpxFileInfo.MinInterval)
				{
					this.gpxFileInfo.MinInterval = gpsPt.DeltaT;
				}
				if (this.gpxFileInfo.MaxInterval == TimeSpan.Zero || gpsPt.DeltaT > this.gpxFileInfo.MaxInterval)
				{
					this.gpxFileInfo.MaxInterval = gpsPt.DeltaT;
				}
			}
		}

		#endregion

		#region *** event behandler ***

		#region ** file & mru **

		/// <summary>
		/// File button clicked
		/// </summary>
		private void btnFile_Click(object sender, System.EventArgs e)
		{
			// SelectFile returns the current path when nothing new was chosen, so the file is
			// reopened only for a different path.
			string filename = SelectFile(this.gpxFileInfo.FullPath);
			if (this.gpxFileInfo.FullPath!=filename)
			{
				OpenFile(filename);
			}
		}

		/// <summary>
		/// MRU filelist changed
		/// </summary>
		private void cbFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Skips the file already open. This also ignores the SelectedIndex = 0 that OpenFile
			// sets after adding to the MRU list.
			if (this.cbFiles.SelectedIndex>=0 && this.cbFiles.Items[this.cbFiles.SelectedIndex].ToString()!=this.gpxFileInfo.FullPath)
			{
				OpenFile(this.cbFiles.Items[this.cbFiles.SelectedIndex].ToString());
			}
		}
		#endregion

		#region ** tracks **

		/// <summary>
		/// selected track changed
		/// </summary>
		private void cbTracks_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// A new track always loads unfiltered. The flag is reset before LoadList so the
			// pickers are refilled from the new track.
			this.dateFilterValueChanged = false;
			this.LoadList();
			this.btnRefresh.Enabled = this.cbTracks.SelectedIndex >= 0;
		}

		/// <summary>
		/// Refresh button clicked
		/// </summary>
		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			// Reloads the current track with the current filter, reading the file again.
			this.LoadList();
		}

		/// <summary>
		/// deletes the selected points from the list
		/// </summary>
		private void btnDeletePt_Click(object sender, System.EventArgs e)
		{
			bool maxChanged = false;
			foreach(ListViewItem item in this.lvPoint.SelectedItems)
			{
				int idx = item.Index;
				GpsPoint gpsPoint = this.arTrack[idx] as GpsPoint;
				GpsPoint gpsPointNext = (idx+1) < lvPoint.Items.Count ? this.arTrack[idx+1] as GpsPoint : null;
				// The maximum speed may change if the removed point or its successor held it,
				// since the successor's speed is recomputed against its new predecessor.
				if (gpsPoint.Speed == this.gpxFileInfo.MaxSpeed || (gpsPointNext!=null && gpsPointNext.Speed == this.gpxFileInfo.MaxSpeed))
				{
					maxChanged = true;
				}
				this.RemoveItem(idx);
				// After removal, the successor sits at idx and is recalculated against its new
				// predecessor. The running totals of later rows are not updated here.
				if (idx<lvPoint.Items.Count)
				{
					this.UpdateItem(this.lvPoint.Items[idx]);
				}
			}
			if (maxChanged)
			{
				RefreshGpxFileInfoMaxSpeed();
			}
			this.lvPoint.UpdateSubItemSpeedProgressBars();
		}
		private void RefreshGpxFileInfoMaxSpeed()
		{
			// Scans every point from 0 upward. An empty list leaves a maximum of 0, which gives no
			// speed bars.
			this.gpxFileInfo.MaxSpeed = 0;
			for(int i=lvPoint.Items.Count-1; i>=0; i--)
			{
				GpsPoint gpsPoint = this.arTrack[i] as GpsPoint;
				if (gpsPoint.Speed > this.gpxFileInfo.MaxSpeed)
				{
					this.gpxFileInfo.MaxSpeed = gpsPoint.Speed;
				}
			}
		}

		private void btnSpeed_Click(object sender, System.EventArgs e)
		{
			// FrmSpeed works on the current track. If it returns a row index, that row becomes the
			// only selection.
			FrmSpeed frmSpeed = new FrmSpeed(this.arTrack, gpxFileInfo);
			if (frmSpeed.ShowDialog()==DialogResult.OK && frmSpeed.SelectedTrackIndex>=0)
			{
				SelectTrackIndex(frmSpeed.SelectedTrackIndex);
			}
		}

		public void SelectTrackIndex(int idx)
		{
			// Clears the old selection and focus so that idx ends up as the only selected and
			// focused row.
			foreach (ListViewItem item in this.lvPoint.SelectedItems)
			{
				item.Selected = false;
				item.Focused = false;
			}
			lvPoint.Items[idx].Selected = true;
			lvPoint.Items[idx].Focused = true;
			// Moving the selection mark to idx makes a following shift-click extend the range from
			// this row.
			SendMessage(this.lvPoint.Handle, LVM_SETSELECTIONMARK, 0,idx);
			this.lvPoint.EnsureVisible(idx);
			this.lvPoint.Focus();
			this.lvPoint.UpdateSubItemSpeedProgressBars();
		}

		/// <summary>
		/// point selection changed; the update is posted to the message queue
		/// </summary>
		private void lvPoint_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.lvPoint.ListViewItemSorter = null;
			// A range selection raises one event per changed row. Only the first posts
			// WM_USER+1001, so UpdateSelection runs once. For example, shift-selecting 100 rows
			// gives one update.
			if (!this.invalidateSelection)
			{
				this.invalidateSelection = true;
				PostMessage(this.Handle, WM_USER+1001, 0, 0);
			}
		}

		/// <summary>
		/// shows the selection values and marks the selection in the open views
		/// </summary>
		private void UpdateSelection()
		{
			GpsPoint gpsPointMark = null;
			GpsPoint gpsPointStart = null;
			GpsPoint gpsPointEnd = null;

			// Covers every row from the first to the last selected, including unselected rows in
			// between. For example, selecting rows 3 and 7 sums DeltaS of rows 4 to 7 over the
			// time from row 3 to row 7.
			if (this.lvPoint.SelectedItems.Count > 1)
			{
				double distance = 0;
				DateTime startTime = DateTime.MinValue;
				DateTime endTime = DateTime.MinValue;
				for (int idx = this.lvPoint.SelectedItems[0].Index; idx <= this.lvPoint.SelectedItems[this.lvPoint.SelectedItems.Count - 1].Index; idx++)
				{
					GpsPoint gpsPoint = this.arTrack[idx] as GpsPoint;
					endTime = gpsPoint.Time;
					if (startTime == DateTime.MinValue)
					{
						startTime = endTime;
					}
					if (idx > this.lvPoint.SelectedItems[0].Index)
					{
						distance += gpsPoint.DeltaS;
					}
					if (gpsPointStart == null)
					{
						gpsPointStart = gpsPoint;
					}
					gpsPointEnd = gpsPoint;
				}

				// A distance of 0, such as for points at the same place, shows dashes instead of a
				// speed.
				if (distance > 0)
				{
					sbPanelSelection.Text = String.Format(fmtPanelSelection,
						distance.ToString("0.0000") + " " + JastaSettings.ToString(Settings.UnitLength),
						FrmCalc.Speed(distance, startTime, endTime, Settings.UnitTime).ToString("0.00") + " " + JastaSettings.ToString(Settings.UnitSpeed));
				}
				else
				{
					sbPanelSelection.Text = String.Format(fmtPanelSelection, "-", "-");
				}
			}
			else
			{
				sbPanelSelection.Text = String.Format(fmtPanelSelection, "-", "-");
			}

			if (this.lvPoint.SelectedItems.Count > 0)
			{
				// The focused row, or else the first selected row, gives the mark point shown in
				// the views.
				ListViewItem item = this.lvPoint.FocusedItem != null ? this.lvPoint.FocusedItem : this.lvPoint.SelectedItems[0];
				if (item.Index >= 0)
				{
					gpsPointMark = this.arTrack[item.Index] as GpsPoint;
				}
			}

			// gpsPointStart and gpsPointEnd stay null when fewer than two rows are selected.
			if (this.MapActive)
			{
				this.frmMap.Mark = gpsPointMark;
				this.frmMap.MarkRange(gpsPointStart, gpsPointEnd);
			}
			if (this.PolarActive)
			{
				this.frmPolar.Mark = gpsPointMark;
			}
			if (this.ProfileActive)
			{
				this.frmProfile.Mark = gpsPointMark;
			}
			// The picture window is asked for an image only when there is a mark point to take the
			// time from.
			if (this.PictureActive && gpsPointMark != null)
			{
				this.frmPicture.ShowImage(gpsPointMark.Time);
			}

			this.btnDeletePt.Enabled = this.lvPoint.SelectedItems.Count > 0;
		}
		#endregion

		/// <summary>
		/// Calc button clicked
		/// </summary>
		private void btnCalc_Click(object sender, System.EventArgs e)
		{
			double startLatitude = 0;
			double startLongitude = 0;
			double endLatitude = 0;
			double endLongitude = 0;
			DateTime startDate = DateTime.Now;
			DateTime endDate = DateTime.Now;
			// Without a selection, the calculator starts with zero coordinates and the current
			// time.
			if (this.lvPoint.SelectedItems.Count>0)
			{
				GpsPoint gpsPointStart = this.arTrack[this.lvPoint.SelectedItems[0].Index] as GpsPoint;
				GpsPoint gpsPointEnd = this.arTrack[this.lvPoint.SelectedItems[this.lvPoint.SelectedItems.Count-1].Index] as GpsPoint;
				startLatitude = gpsPointStart.Latitude;
				startLongitude = gpsPointStart.Longitude;
				startDate = gpsPointStart.Time;
				endLatitude = gpsPointEnd.Latitude;
				endLongitude = gpsPointEnd.Longitude;
				endDate = gpsPointEnd.Time;
			}
			FrmCalc frmCalc = new FrmCalc(startLatitude, startLongitude, endLatitude, endLongitude, startDate, endDate);
			frmCalc.SetUnits(Settings.UnitLength, Settings.UnitTime, Settings.UnitSpeed);
			frmCalc.ShowDialog();
		}

		/// <summary>
		/// Options button clicked
		/// </summary>
		private void btnOpt_Click(object sender, System.EventArgs e)
		{
			FrmOpt dlgOpt = new FrmOpt();
			dlgOpt.Speed = Settings.UnitSpeed;
			dlgOpt.Time = Settings.TimeFormat;
			dlgOpt.Intervall = Settings.Intervall;
			dlgOpt.RemoveSegments = Settings.RemoveSegments;
			dlgOpt.CalculatingModel = Settings.CalculatingModel;
			dlgOpt.CalculatingTrue = Settings.CalculatingTrue;
			dlgOpt.Map = Settings.Map;
			dlgOpt.MapTopLeft = Settings.MapTopLeft;
			dlgOpt.MapBottomRight = Settings.MapBottomRight;
			dlgOpt.RemoveErrors = Settings.RemoveErrors;
			dlgOpt.DetectErrors = Settings.DetectErrors;

			if (dlgOpt.ShowDialog() == DialogResult.OK)
			{
				// Any change to units, time format, interval, segments, calculation or error
				// detection reloads the whole list, because all of them affect point values or
				// columns.
				if (Settings.UnitSpeed != dlgOpt.Speed ||
					Settings.UnitHeight != dlgOpt.Altitude ||
					Settings.TimeFormat != dlgOpt.Time ||
					Settings.Intervall != dlgOpt.Intervall ||
					Settings.RemoveSegments != dlgOpt.RemoveSegments ||
					Settings.CalculatingModel != dlgOpt.CalculatingModel ||
					Settings.CalculatingTrue != dlgOpt.CalculatingTrue ||
					Settings.RemoveErrors != dlgOpt.RemoveErrors ||
					Settings.DetectErrors != dlgOpt.DetectErrors)
				{
					this.SetUnits(dlgOpt.Speed, dlgOpt.Altitude);
					Settings.TimeFormat = dlgOpt.Time;
					Settings.Intervall = dlgOpt.Intervall;
					Settings.RemoveSegments = dlgOpt.RemoveSegments;
					Settings.CalculatingModel = dlgOpt.CalculatingModel;
					Settings.CalculatingTrue = dlgOpt.CalculatingTrue;
					Settings.RemoveErrors = dlgOpt.RemoveErrors;
					Settings.DetectErrors = dlgOpt.DetectErrors;
					this.LoadList();
					// The selection is refreshed after reloading, so the status panel and views
					// match the recomputed points.
					this.UpdateSelection();
				}

				// Map changes are handled separately and only reload the map file, without
				// reloading the list.
				if (Settings.Map != dlgOpt.Map || Settings.MapTopLeft != dlgOpt.MapTopLeft || Settings.MapBottomRight != dlgOpt.MapBottomRight)
				{
					Settings.Map = dlgOpt.Map;
					Settings.MapTopLeft = dlgOpt.MapTopLeft;
					Settings.MapBottomRight = dlgOpt.MapBottomRight;
					if (this.MapActive)
					{
						// An empty map setting loads the empty map sized to the track.
						this.ReloadMapfile(Settings.Map == string.Empty);
					}
				}
			}
		}

		/// <summary>
		/// chkMap checked changed
		/// </summary>
		private void chkMap_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.chkMap.Checked)
			{
				if (!this.MapActive)
				{
					// The empty map is used when no map file is set, or when the user asks for it
					// below.
					bool usedefaults = Settings.Map==string.Empty;

					if (Settings.Map != string.Empty && this.arTrack!=null && this.arTrack.Count>0)
					{
						// Corners are in degrees, with X the longitude and Y the latitude, so the
						// top-left corner holds the larger latitude. A track outside the
						// configured map area opens a dialog to choose what to show.
						if (gpxFileInfo.MinLongitude < Settings.MapTopLeft.X ||
							gpxFileInfo.MaxLongitude > Settings.MapBottomRight.X ||
							gpxFileInfo.MaxLatitude > Settings.MapTopLeft.Y ||
							gpxFileInfo.MinLatitude < Settings.MapBottomRight.Y)
						{
							// Map settings not fit map area -> open select dialog
							FrmOpenMapOpt dlg = new FrmOpenMapOpt();
							if (dlg.ShowDialog(this)==DialogResult.OK)
							{
								if (dlg.OptionEmptyMapSelected)
								{
									usedefaults = true;
								}
								if (dlg.OptionGoogleMapsSelected)
								{
									PointF topleft = EmptyMapTopLeft();
									PointF bottomright = EmptyMapBottomRight();
									// The external map is opened for the track's padded bounds
									// instead of a map window, and the checkbox is reset.
									FrmMap.OpenGoogleMaps(topleft,bottomright);
									this.chkMap.Checked = false;
									return;
								}
							}
							else
							{
								this.chkMap.Checked = false;
								return;
							}
						}
					}

					this.frmMap = new FrmMap();
					// Adding the window to StickyWindows ties its placement to the main form.
					stick.Add(frmMap);

					this.ReloadMapfile(usedefaults);
				}
				this.frmMap.LoadTrack(this.arTrack);
				this.frmMap.LoadWaypoints(this.arWaypoint);
				if (!this.frmMap.Visible)
				{
					// The default position is to the right of the main form. A location saved when
					// the window was last closed takes precedence.
					this.frmMap.Location = new Point(this.Left+this.Width, this.Top);
					if (this.mapLocation != Point.Empty)
					{
						this.frmMap.Location = new Point(this.mapLocation.X,this.mapLocation.Y);
					}
					this.frmMap.Show();
					if (this.arTrack.Count>0)
					{
						// DoEvents lets the newly shown window handle its pending messages before
						// the mark is set.
						Application.DoEvents();
						GpsPoint gpsPoint;
						if (this.lvPoint.SelectedItems.Count>0)
						{
							gpsPoint = this.arTrack[this.lvPoint.SelectedItems[0].Index] as GpsPoint;
						}
						else
						{
							gpsPoint = this.arTrack[0] as GpsPoint;
						}
						this.frmMap.Mark = gpsPoint;
						if (this.lvPoint.SelectedItems.Count>1)
						{
							GpsPoint gpsPointStart = this.arTrack[this.lvPoint.SelectedItems[0].Index] as GpsPoint;
							GpsPoint gpsPointEnd = this.arTrack[this.lvPoint.SelectedItems[this.lvPoint.SelectedItems.Count-1].Index] as GpsPoint;
							this.frmMap.MarkRange(gpsPointStart, gpsPointEnd);
						}
					}
				}
				// The Closed handler keeps the checkbox in step when the user closes the map
				// window.
				this.frmMap.Closed +=new EventHandler(frmMap_Closed);
			}
			else
			{
				if (this.MapActive)
				{
					// The window's location is saved so that reopening the map puts it back in the
					// same place.
					this.mapLocation = new Point(this.frmMap.Location.X,this.frmMap.Location.Y);
					this.frmMap.Close();
				}
			}
		}

		private void frmMap_Closed(object sender, System.EventArgs e)
		{
			// Unchecking runs chkMap_CheckedChanged, which only closes a window that is still
			// active.
			if (this.chkMap.Checked)
			{
				this.chkMap.Checked = false;
			}
		}

		/// <summary>
		/// reloads the map file in the map form
		/// </summary>
		/// <param name="empty">flag if the empty map only should be loaded</param>
		private void ReloadMapfile(bool empty)
		{
			if (this.frmMap != null)
			{
				// An empty map is framed by the track's padded bounds. A map file is framed by its
				// configured corners.
				if (Settings.Map == string.Empty||empty)
				{
					this.frmMap.LoadMap("", EmptyMapTopLeft(), EmptyMapBottomRight());
				}
				else
				{
					this.frmMap.LoadMap(Settings.Map, Settings.MapTopLeft, Settings.MapBottomRight);
				}
			}
		}

		/// <summary>
		/// Corner for the empty map, pushed outward by 5 % of the coordinate span on each axis; for
		/// example a span of 2° gives a margin of 0.1°.
		/// </summary>
		private PointF EmptyMapTopLeft()
		{
			// The value is formatted and parsed back in the current culture to turn the double
			// into a float. The top-left corner takes the smaller longitude and the larger
			// latitude.
			return new PointF(
				float.Parse((gpxFileInfo.MinLongitude - System.Math.Abs(gpxFileInfo.MaxLongitude - gpxFileInfo.MinLongitude)/100*5).ToString()), 
				float.Parse((gpxFileInfo.MaxLatitude + System.Math.Abs(gpxFileInfo.MaxLatitude - gpxFileInfo.MinLatitude)/100*5).ToString()));

		}

		private PointF EmptyMapBottomRight()
		{
			// This mirrors EmptyMapTopLeft: the larger longitude and the smaller latitude, each
			// padded by 5 % of its span.
			return new PointF(
				float.Parse((gpxFileInfo.MaxLongitude + System.Math.Abs(gpxFileInfo.MaxLongitude - gpxFileInfo.MinLongitude)/100*5).ToString()), 
				float.Parse((gpxFileInfo.MinLatitude - System.Math.Abs(gpxFileInfo.MaxLatitude - gpxFileInfo.MinLatitude)/100*5).ToString()));
		}

		/// <summary>
		/// chkPolar checked changed
		/// </summary>
		private void chkPolar_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.chkPolar.Checked)
			{
				if (!this.PolarActive)
				{
					this.frmPolar = new FrmPolar();
					stick.Add(frmPolar);
				}
				this.frmPolar.LoadTrack(this.arTrack);
				if (!this.frmPolar.Visible)
				{
					// The default position is below the main form. A location saved when the
					// window was last closed takes precedence.
					this.frmPolar.Location = new Point(this.Left, this.Top+this.Height);
					if (this.polarLocation != Point.Empty)
					{
						this.frmPolar.Location = new Point(this.polarLocation.X,this.polarLocation.Y);
					}
					this.frmPolar.Show();
					if (this.arTrack.Count>0)
					{
						Application.DoEvents();
						GpsPoint gpsPoint;
						if (this.lvPoint.SelectedItems.Count>0)
						{
							gpsPoint = this.arTrack[this.lvPoint.SelectedItems[0].Index] as GpsPoint;
						}
						else
						{
							gpsPoint = this.arTrack[0] as GpsPoint;
						}
						this.frmPolar.Mark = gpsPoint;
					}
				}
				this.frmPolar.Closed +=new EventHandler(frmPolar_Closed);
			}
			else
			{
				if (this.PolarActive)
				{
					this.polarLocation = new Point(this.frmPolar.Location.X,this.frmPolar.Location.Y);
					this.frmPolar.Close();
				}
			}
		}

		private void frmPolar_Closed(object sender, System.EventArgs e)
		{
			if (this.chkPolar.Checked)
			{
				this.chkPolar.Checked = false;
			}
		}

		/// <summary>
		/// chkProfile checked changed
		/// </summary>
		private void chkProfile_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.chkProfile.Checked)
			{
				if (!this.ProfileActive)
				{
					this.frmProfile = new FrmProfile();
					this.stick.Add(frmProfile);
				}
				this.frmProfile.LoadTrack(this.arTrack);
				if (!this.frmProfile.Visible)
				{
					// The profile window gets the same default position below the main form as the
					// polar window.
					this.frmProfile.Location = new Point(this.Left, this.Top+this.Height);
					if (this.profileLocation != Point.Empty)
					{
						this.frmProfile.Location = new Point(this.profileLocation.X,this.profileLocation.Y);
					}
					this.frmProfile.Show();
					if (this.arTrack.Count>0)
					{
						Application.DoEvents();
						GpsPoint gpsPoint;
						if (this.lvPoint.SelectedItems.Count>0)
						{
							gpsPoint = this.arTrack[this.lvPoint.SelectedItems[0].Index] as GpsPoint;
						}
						else
						{
							gpsPoint = this.arTrack[0] as GpsPoint;
						}
						this.frmProfile.Mark = gpsPoint;
					}
				}
				this.frmProfile.Closed +=new EventHandler(frmProfile_Closed);
			}
			else
			{
				if (this.ProfileActive)
				{
					this.profileLocation = new Point(this.frmProfile.Location.X,this.frmProfile.Location.Y);
					this.frmProfile.Close();
				}
			}
		}

		private void frmProfile_Closed(object sender, System.EventArgs e)
		{
			if (this.chkProfile.Checked)
			{
				this.chkProfile.Checked = false;
			}
		}

		/// <summary>
		/// chkPicture checked changed
		/// </summary>
		private void chkPicture_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.chkPicture.Checked)
			{
				if (!this.PictureActive)
				{
					this.frmPicture = new FrmPicture();
					stick.Add(frmPicture);
					// Images are looked up in the folder of the loaded file.
					this.frmPicture.ImageDir = gpxFileInfo.DirectoryName;
				}
				if (!this.frmPicture.Visible)
				{
					if (this.pictureLocation != Point.Empty)
					{
						this.frmPicture.Location = new Point(this.pictureLocation.X,this.pictureLocation.Y);
					}
					this.frmPicture.Show();
					if (this.arTrack.Count>0)
					{
						Application.DoEvents();
						GpsPoint gpsPoint;
						if (this.lvPoint.SelectedItems.Count>0)
						{
							gpsPoint = this.arTrack[this.lvPoint.SelectedItems[0].Index] as GpsPoint;
						}
						else
						{
							gpsPoint = this.arTrack[0] as GpsPoint;
						}
						this.frmPicture.ShowImage(gpsPoint.Time);
					}
				}
				this.frmPicture.Closed +=new EventHandler(frmPicture_Closed);
			}
			else
			{
				if (this.PictureActive)
				{
					this.pictureLocation = new Point(this.frmPicture.Location.X,this.frmPicture.Location.Y);
					this.frmPicture.Close();
				}
			}
		}

		private void frmPicture_Closed(object sender, System.EventArgs e)
		{
			if (this.chkPicture.Checked)
			{
				this.chkPicture.Checked = false;
			}
		}

		private void btnPrint_Click(object sender, System.EventArgs e)
		{
			// Print(false) prints directly, while the preview button calls Print(true).
			this.LvTool.Print(false);
		}

		private void btnPreview_Click(object sender, System.EventArgs e)
		{
			this.LvTool.Print(true);
		}

		private void btnCopy_Click(object sender, System.EventArgs e)
		{
			// Copies only the selected rows when there are any, and every row otherwise.
			this.LvTool.Copy(this.lvPoint.SelectedItems.Count > 0);
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			string ASK_OPEN_KML = this.resStrings.GetString("ASK_OPEN_KML");

			// Exports are limited to the selected rows only when more than one row is selected.
			// The setting stays in LvTool.ExportProperties for later exports.
			this.LvTool.ExportProperties.SelectedRows = this.lvPoint.SelectedItems.Count>1;

			string filter = resStrings.GetString("SAVEFILE_FILTER");

			// A panel with a properties button is placed inside the save dialog. The button opens
			// LvTool's export properties before the file is written.
			Panel panelFd = new Panel();
			panelFd.Size = new Size(50, 200);
			panelFd.BorderStyle = BorderStyle.Fixed3D;
			Button btnProperties = new Button();
			btnProperties.Dock = System.Windows.Forms.DockStyle.Bottom;
			btnProperties.Image = this.pictureBoxSaveAsProperties.Image;
			btnProperties.Size = new System.Drawing.Size(32, 23);
			btnProperties.Location = new Point(0,0);
			btnProperties.Click +=new EventHandler(this.btnSaveAsDlgProperties_Click);
			panelFd.Controls.Add(btnProperties);

			Shared.Forms.FileDialog fileDialog = new Shared.Forms.FileDialog(this, true, panelFd, "gpx", "", filter, 1);
			if (fileDialog.ShowDialog()==DialogResult.OK)
			{
				if (File.Exists(fileDialog.FileName))
				{
					if (MessageBox.Show(this, this.resStrings.GetString("ASK_OVERWRITE"), "Jasta", MessageBoxButtons.YesNo, MessageBoxIcon.Question)!=DialogResult.Yes)
					{
						return;
					}
				}

				Cursor cursor = Cursor.Current != null ? Cursor.Current : Cursors.Default;
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					// Filter indexes 1 to 5 are GPX, KML, HTML, CSV and text. Any other index
					// writes nothing.
					switch (fileDialog.FilterIndex)
					{
						case 1: // GPX 
							this.SaveGpx(fileDialog.FileName);
							break;
						case 2: // KML 
							this.SaveKml(fileDialog.FileName);
							break;
						case 3: // html
							this.LvTool.SaveHTML(fileDialog.FileName);
							break;
						case 4: // csv
							this.LvTool.SaveCSV(fileDialog.FileName);
							break;
						case 5: // Text
							this.LvTool.SaveText(fileDialog.FileName);
							break;
					}
				}
				catch
				{
		            throw;
				}
				finally
				{
					Cursor.Current = cursor;
				}

				// Only a KML export offers to open the file with its associated application.
				if (fileDialog.FilterIndex == 2 && MessageBox.Show(this, ASK_OPEN_KML, fileDialog.FileName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					ProcessStartInfo si = new ProcessStartInfo();
					si.Verb="open";
					si.FileName = fileDialog.FileName;
					try
					{
						Process.Start(si);
					}
					catch(Exception ex)
					{
						MessageBox.Show( this, ex.Message, "Jasta", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					}
				}
			}
			this.btnSave.Focus();
		}

        private void btnGoogle_Click(object sender, EventArgs e)
		{
			// The KML is written to a fixed name in the temp folder, overwriting any earlier copy,
			// and then opened with its associated application.
			string tmpFile = Path.GetTempPath();
			if (tmpFile.Length > 0 && !tmpFile.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				tmpFile += Path.DirectorySeparatorChar;
			}
			tmpFile += "jasta_tmp.kml";

			bool selectedRows = LvTool.ExportProperties.SelectedRows;

			Cursor cursor = Cursor.Current != null ? Cursor.Current : Cursors.Default;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// A write error propagates out of the click handler, after finally has restored
				// the cursor.
				this.SaveKml(tmpFile);
			}
			catch
			{
				throw;
			}
			finally
			{
				LvTool.ExportProperties.SelectedRows = selectedRows;
				Cursor.Current = cursor;
			}

			ProcessStartInfo si = new ProcessStartInfo();
			si.Verb="open";
			si.FileName = tmpFile;
			try
			{
				Process.Start(si);
			}
			catch(Exception ex)
			{
				MessageBox.Show( this, ex.Message, "Jasta", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		private void btnSaveAsDlgProperties_Click(object sender, EventArgs args)
		{
			this.LvTool.ShowExportProperties();
		}

		public XmlTextWriter WriteGpxStart(string fileName)
		{
			// The file is encoded in the system's default encoding, which the XML declaration
			// names. Callers must write points only after this call and finish with WriteGpxEnd,
			// which closes the gpx element and the file.
			XmlTextWriter xmlWriter = new XmlTextWriter(fileName, System.Text.Encoding.Default);
			xmlWriter.Formatting = System.Xml.Formatting.Indented;
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("gpx");
			xmlWriter.WriteAttributeString("version", "1.0");
			xmlWriter.WriteAttributeString("creator", "Jasta");
			xmlWriter.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
			xmlWriter.WriteAttributeString("xmlns", "http://www.topografix.com/GPX/1/0");
			xmlWriter.WriteAttributeString("xsi:schemaLocation", "http://www.topografix.com/GPX/1/0 http://www.topografix.com/GPX/1/0/gpx.xsd");

			return xmlWriter;
		}
		public void WriteGpxWaypoint(XmlTextWriter xmlWriter, GpsPoint gpsPoint)
		{
			xmlWriter.WriteStartElement("wpt");
			// Replacing "," with "." keeps numbers valid XML values under cultures that use a
			// decimal comma: 47,5 becomes 47.5.
			xmlWriter.WriteAttributeString("lat", gpsPoint.Latitude.ToString().Replace(",", "."));
			xmlWriter.WriteAttributeString("lon", gpsPoint.Longitude.ToString().Replace(",", "."));
			xmlWriter.WriteElementString("ele", gpsPoint.Altitude.ToString().Replace(",", "."));
			// Times are written as UTC with a "Z" suffix, to whole seconds; a waypoint read without
			// a time is written without one.
			if (gpsPoint.Time != DateTime.MinValue)
				xmlWriter.WriteElementString("time", gpsPoint.Time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
			xmlWriter.WriteElementString("name", gpsPoint.Name);
			if (gpsPoint.Sym.Length>0)
			{
				xmlWriter.WriteElementString("sym", gpsPoint.Sym);
			}
			xmlWriter.WriteEndElement();
		}
		public void WriteGpxTrackpoint(XmlTextWriter xmlWriter, GpsPoint gpsPoint)
		{
			xmlWriter.WriteStartElement("trkpt");
			xmlWriter.WriteAttributeString("lat", gpsPoint.Latitude.ToString().Replace(",", "."));
			xmlWriter.WriteAttributeString("lon", gpsPoint.Longitude.ToString().Replace(",", "."));
			xmlWriter.WriteElementString("ele", gpsPoint.Altitude.ToString().Replace(",", "."));
			// Track points always get a time, because InnerLoadListGpx skips points without one.
			xmlWriter.WriteElementString("time", gpsPoint.Time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
			xmlWriter.WriteEndElement();
		}
		public void WriteGpxEnd(XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteEndElement(); // gpx
			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();
			xmlWriter.Close();
		}

		/// <summary>
		/// Saves the picture in the format. GDI+ has no WMF encoder (saving with ImageFormat.Wmf writes
		/// PNG), so WMF is written here as a placeable Windows metafile (96 units an inch) that holds
		/// the picture as one 24-bit StretchDIB record.
		/// </summary>
		public static void SaveImage(Bitmap bitmap, string fileName, System.Drawing.Imaging.ImageFormat format)
		{
			if (!format.Equals(System.Drawing.Imaging.ImageFormat.Wmf))
			{
				bitmap.Save(fileName, format);
				return;
			}
			// Each DIB row is padded to a multiple of 4 bytes: a width of 10 pixels needs 30 bytes
			// and is stored in 32.
			int stride = (bitmap.Width * 3 + 3) & ~3;
			byte[] bits = new byte[stride * bitmap.Height];
			System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			// A DIB holds its rows from the bottom up.
			for (int y = 0; y < bitmap.Height; y++)
			{
				// Copies the pixel bytes of row height−1−y into row y of the buffer, without the
				// stride padding of the locked bitmap.
				Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)data.Stride * (bitmap.Height - 1 - y)), bits, y * stride, bitmap.Width * 3);
			}
			bitmap.UnlockBits(data);
			// Record sizes are in 16-bit words: the StretchDIB record has 14 words before its
			// 40-byte BITMAPINFOHEADER and the bits.
			int stretchDib = 14 + (40 + bits.Length) / 2;
			// BinaryWriter writes an int as 32 bits and a short as 16 bits, so the casts below set
			// the width of each field.
			using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
			{
				ushort[] placeable = { 0xCDD7, 0x9AC6, 0, 0, 0, (ushort)bitmap.Width, (ushort)bitmap.Height, 96, 0, 0 };
				ushort checksum = 0;
				foreach (ushort word in placeable)
				{
					writer.Write(word);
					// The checksum is the XOR of the ten header words written before it.
					checksum ^= word;
				}
				writer.Write(checksum);
				// Header: memory metafile, 9 words, version 3.0, size, no objects, largest record, 0.
				writer.Write((short)1); writer.Write((short)9); writer.Write((short)0x300);
				// The file size in words is 9 for the header, 5 + 5 for the two window records,
				// the StretchDIB record and 3 for the end record. For a 10×2 picture, the bits
				// take 64 bytes, stretchDib is 14 + 104 / 2 = 66 and the total is 88.
				writer.Write(9 + 5 + 5 + stretchDib + 3); writer.Write((short)0); writer.Write(stretchDib); writer.Write((short)0);
				// SetWindowOrg 0,0 and SetWindowExt to the picture's size (y before x).
				writer.Write(5); writer.Write((short)0x20B); writer.Write((short)0); writer.Write((short)0);
				writer.Write(5); writer.Write((short)0x20C); writer.Write((short)bitmap.Height); writer.Write((short)bitmap.Width);
				// StretchDIB with SRCCOPY and RGB colours: source height, width, y, x, then the same for the destination.
				writer.Write(stretchDib); writer.Write((short)0xF43); writer.Write(0xCC0020); writer.Write((short)0);
				// The source and destination rectangles match the picture's own size, so the bits
				// are copied unscaled.
				foreach (int value in new int[] { bitmap.Height, bitmap.Width, 0, 0, bitmap.Height, bitmap.Width, 0, 0 })
				{
					writer.Write((short)value);
				}
				writer.Write(40); writer.Write(bitmap.Width); writer.Write(bitmap.Height); writer.Write((short)1); writer.Write((short)24);
				writer.Write(0); writer.Write(bits.Length); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
				writer.Write(bits);
				// End of file record.
				writer.Write(3); writer.Write((short)0);
			}
		}
		private void SaveGpx(string fileName)
		{
			XmlTextWriter xmlWriter = WriteGpxStart(fileName);

			// Bounds
			xmlWriter.WriteStartElement("bounds");
			// The bounds come from gpxFileInfo and cover all loaded points, even when only the
			// selected rows are exported.
			xmlWriter.WriteAttributeString("maxlat", gpxFileInfo.MaxLatitude.ToString().Replace(",", "."));
			xmlWriter.WriteAttributeString("minlon", gpxFileInfo.MinLongitude.ToString().Replace(",", "."));
			xmlWriter.WriteAttributeString("minlat", gpxFileInfo.MinLatitude.ToString().Replace(",", "."));
			xmlWriter.WriteAttributeString("maxlon", gpxFileInfo.MaxLongitude.ToString().Replace(",", "."));
			xmlWriter.WriteEndElement();

			//waypoints
			if (this.arWaypoint.Count>0)
			{
				for (int i=0; i<this.arWaypoint.Count ;i++)
				{
					GpsPoint gpsPoint = this.arWaypoint[i] as GpsPoint;
					WriteGpxWaypoint(xmlWriter, gpsPoint);
				}
			}

			//GpsPoints
			if (this.arTrack.Count>0)
			{
				GpsPoint gpsPointPrev = null;
				for (int i=0; i<this.arTrack.Count; i++)
				{
					// With SelectedRows set, only selected rows are written. Skipped rows do not
					// break segments, so points on either side join the same trkseg.
					if (!this.LvTool.ExportProperties.SelectedRows || this.lvPoint.Items[i].Selected)
					{
						GpsPoint gpsPoint = this.arTrack[i] as GpsPoint;

						if (gpsPointPrev == null)
						{
							xmlWriter.WriteStartElement("trk"); // track
							// The track name is the combo entry at TrackNr − 1, which relies on
							// the combo listing tracks in file order.
							xmlWriter.WriteElementString("name", cbTracks.Items[gpsPoint.TrackNr-1].ToString());
							xmlWriter.WriteStartElement("trkseg"); // trksegment

						}
						else if (gpsPointPrev.SegmentNr != gpsPoint.SegmentNr || gpsPointPrev.TrackNr != gpsPoint.TrackNr)
						{
							// A new segment or track closes the open trkseg. A new track also
							// closes the trk and opens the next one with its name.
							xmlWriter.WriteEndElement(); // trksegment

							if (gpsPointPrev.TrackNr != gpsPoint.TrackNr)
							{
								xmlWriter.WriteEndElement(); // track

								xmlWriter.WriteStartElement("trk"); // track
								xmlWriter.WriteElementString("name", cbTracks.Items[gpsPoint.TrackNr-1].ToString());
							}
							xmlWriter.WriteStartElement("trkseg"); // trksegment
						}
						this.WriteGpxTrackpoint(xmlWriter, gpsPoint);
						gpsPointPrev = gpsPoint;
					}
				}

				// Elements are closed only if at least one point was written. Otherwise no trk was
				// opened.
				if (gpsPointPrev != null)
				{
					xmlWriter.WriteEndElement(); // trksegment
					xmlWriter.WriteEndElement(); // track
				}
			}

			WriteGpxEnd(xmlWriter);
		}

		private void SaveKml(string fileName)
		{
			XmlTextWriter xmlWriter = new XmlTextWriter(fileName, System.Text.Encoding.Default);
			xmlWriter.Formatting = System.Xml.Formatting.Indented;

			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("kml");
			xmlWriter.WriteAttributeString("version", "2.0");
			xmlWriter.WriteAttributeString("creator", "Jasta");
			xmlWriter.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
			xmlWriter.WriteAttributeString("xmlns", "http://earth.google.com/kml/2.0");

			xmlWriter.WriteStartElement("Document");
			xmlWriter.WriteAttributeString("xmlns:xlink", "http://www.w3/org/1999/xlink");
			// The document is named after the full path of the source file.
			xmlWriter.WriteElementString("name", this.gpxFileInfo.FullPath);

			xmlWriter.WriteStartElement("Style");
			xmlWriter.WriteAttributeString("id", "waypoint");
			xmlWriter.WriteStartElement("IconStyle");
			xmlWriter.WriteStartElement("Icon");
			xmlWriter.WriteElementString("href", "root://icons/palette-3.png");
			xmlWriter.WriteElementString("y", "96");
			xmlWriter.WriteElementString("w", "32");
			xmlWriter.WriteElementString("h", "32");
			xmlWriter.WriteEndElement(); // icon
			xmlWriter.WriteEndElement(); // iconstyle
			xmlWriter.WriteEndElement(); // style

			xmlWriter.WriteStartElement("Style");
			xmlWriter.WriteAttributeString("id", "track");
			xmlWriter.WriteStartElement("LineStyle");
			xmlWriter.WriteElementString("color", "ff00ffff");
			xmlWriter.WriteEndElement(); // linestyle
			xmlWriter.WriteStartElement("PolyStyle");
			xmlWriter.WriteElementString("color", "7f00ff00");
			xmlWriter.WriteEndElement(); // polystyle
			xmlWriter.WriteEndElement(); // style

			xmlWriter.WriteStartElement("LookAt");
			// The view centres on the middle of the track bounds, or on the first selected point
			// when there is one.
			double longitude = this.gpxFileInfo.MinLongitude + (this.gpxFileInfo.MaxLongitude-this.gpxFileInfo.MinLongitude)/2;
			double latitude = this.gpxFileInfo.MinLatitude + (this.gpxFileInfo.MaxLatitude-this.gpxFileInfo.MinLatitude)/2;
			if (this.lvPoint.SelectedItems.Count>0)
			{
				GpsPoint gpsPoint = this.arTrack[this.lvPoint.SelectedItems[0].Index] as GpsPoint;
				longitude = gpsPoint.Longitude;
				latitude = gpsPoint.Latitude;
			}
			xmlWriter.WriteElementString("longitude", longitude.ToString().Replace(",", "."));
			xmlWriter.WriteElementString("latitude", latitude.ToString().Replace(",", "."));
			xmlWriter.WriteElementString("range", "25000");
			xmlWriter.WriteElementString("tilt", "0");
			xmlWriter.WriteElementString("heading", "0");
			xmlWriter.WriteEndElement(); // LookAt

			//waypoints
			if (this.arWaypoint.Count>0)
			{
				xmlWriter.WriteStartElement("Folder");
				xmlWriter.WriteAttributeString("name", "Waypoints");
				for (int i=0; i<this.arWaypoint.Count ;i++)
				{
					GpsPoint gpsPoint = this.arWaypoint[i] as GpsPoint;
					xmlWriter.WriteStartElement("Placemark");
					xmlWriter.WriteAttributeString("name", gpsPoint.Name);
					if (gpsPoint.Time != DateTime.MinValue)
					{
						xmlWriter.WriteStartElement("TimeInstant");
						xmlWriter.WriteAttributeString("timePosition", gpsPoint.Time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteElementString("styleUrl", "#waypoint");
					xmlWriter.WriteStartElement("Point");
					// KML coordinates are written in the order longitude, latitude, altitude.
					xmlWriter.WriteAttributeString("coordinates", gpsPoint.Longitude.ToString().Replace(",", ".") + "," + gpsPoint.Latitude.ToString().Replace(",", ".") + "," + gpsPoint.Altitude.ToString().Replace(",", "."));
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndElement(); // placemark
				}
				xmlWriter.WriteEndElement(); // folder
			}

			// Tracks
			if (this.arTrack.Count>0)
			{
				string coordinates = string.Empty;
				xmlWriter.WriteStartElement("Folder");
				xmlWriter.WriteAttributeString("name", "Tracks");
				GpsPoint gpsPointPrev = null;
				for (int i=0; i<this.arTrack.Count; i++)
				{
					if (!this.LvTool.ExportProperties.SelectedRows || this.lvPoint.Items[i].Selected)
					{
						GpsPoint gpsPoint = this.arTrack[i] as GpsPoint;

						// A change of track closes the coordinates, LineString, Placemark and
						// Folder of the previous track. Segments are not split in KML, so every
						// segment of a track forms one line.
						if (gpsPointPrev != null && gpsPointPrev.TrackNr != gpsPoint.TrackNr)
						{
							xmlWriter.WriteElementString("coordinates", coordinates);
							xmlWriter.WriteEndElement(); // LineString
							xmlWriter.WriteEndElement(); // Placemark
							xmlWriter.WriteEndElement(); // folder
							coordinates = string.Empty;
						}

						// Each track gets its own folder containing one path Placemark with a
						// LineString clamped to the ground.
						if (gpsPointPrev == null || gpsPointPrev.TrackNr != gpsPoint.TrackNr)
						{
							xmlWriter.WriteStartElement("Folder");
							xmlWriter.WriteAttributeString("name", cbTracks.Items[gpsPoint.TrackNr-1].ToString());
							xmlWriter.WriteStartElement("Placemark");
							xmlWriter.WriteAttributeString("name", "Path");
							xmlWriter.WriteElementString("styleUrl", "#track");
							xmlWriter.WriteElementString("visibility", "1");
							xmlWriter.WriteElementString("open", "0");
							xmlWriter.WriteStartElement("LineString");
							xmlWriter.WriteElementString("extrude","0");
							xmlWriter.WriteElementString("tessellate","1");
							xmlWriter.WriteElementString("altitudeMode", "clampToGround");
						}
						coordinates += gpsPoint.Longitude.ToString().Replace(",", ".");
						coordinates += ",";
						coordinates += gpsPoint.Latitude.ToString().Replace(",", ".");
						coordinates += ",";
						coordinates += gpsPoint.Altitude.ToString().Replace(",", ".");
						coordinates += " " + Environment.NewLine;
						gpsPointPrev = gpsPoint;
					}
				}
				if (gpsPointPrev != null)
				{
					xmlWriter.WriteElementString("coordinates", coordinates);
					xmlWriter.WriteEndElement(); // LineString
					xmlWriter.WriteEndElement(); // Placemark
					xmlWriter.WriteEndElement(); // folder
				}
				xmlWriter.WriteEndElement(); // tracks-Folder
			}

			xmlWriter.WriteEndElement(); // Document
			xmlWriter.WriteEndElement(); // kml
			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();
			xmlWriter.Close();

		}

		#endregion

		#region *** private ****

		private void btnHelp_Click(object sender, System.EventArgs e)
		{
			Cursor cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// The help file path comes from the localized resources, relative to the program
			// folder.
			System.Windows.Forms.Help.ShowHelp(this, Path.Combine(Application.StartupPath, this.resStrings.GetString("PATH_HELPFILE")));
			Cursor.Current = cursor;

		}

		private void btnInfo_Click(object sender, System.EventArgs e)
		{
			FrmAbout frmAbout = new FrmAbout();
			frmAbout.ShowDialog(this);
		}

		private void dateFilter_ValueChanged(object sender, System.EventArgs e)
		{
			// Only changes made while the picker has focus count as user edits. LoadList and
			// btnChangeDate set the pickers programmatically and do not turn the filter on.
			if (((Control)sender).Focused)
			{
				this.dateFilterValueChanged = true;
			}
		}

		private void btnChangeDate_Click(object sender, System.EventArgs e)
		{
			if (this.lvPoint.Items.Count <= 0)
			{
				return;
			}

			FrmDate dlg = new FrmDate(this.arTrack);
			if (dlg.ShowDialog()==DialogResult.OK)
			{
				// FrmDate changes the times of the points, so the time column is rewritten. In
				// timespan format, the column shows times relative to the first point and is left
				// as it is.
				if (Settings.TimeFormat!=TimeFormats.Timespan)
				{
					foreach(ListViewItem item in this.lvPoint.Items)
					{
						GpsPoint gpsPt = arTrack[item.Index] as GpsPoint;
						if (Settings.TimeFormat == TimeFormats.Time)
						{
							item.SubItems[chTime.Index].Text = gpsPt.Time.ToString("T");
						}
						else
						{
							item.SubItems[chTime.Index].Text = gpsPt.Time.ToString();
						}
					}
				}

				// The pickers follow the new first and last times. Since they do not have focus,
				// the filter stays off.
				GpsPoint gpsPointStart = arTrack[0] as GpsPoint;
				GpsPoint gpsPointEnd = arTrack[this.lvPoint.Items.Count-1] as GpsPoint;
				this.datePicker1.Value = gpsPointStart.Time;
				this.timePicker1.Value = gpsPointStart.Time;
				this.datePicker2.Value = gpsPointEnd.Time;
				this.timePicker2.Value = gpsPointEnd.Time;
			}
		}
		#endregion

	}
}
