/*
 * Options dialog that edits display units, the point interval, the calculation model, error
 * detection and a map image with its corner coordinates. Each public property reads or writes the
 * matching controls directly, so the values themselves live in the controls. The constructor
 * applies defaults and then LoadSettings fills the controls from an XML file, and btnOK_Click
 * writes them back with SaveSettings. Known maps are kept in listMaps, which LoadSettings fills
 * from File elements and SaveSettings writes out before the index of the selected map. The map
 * path, chkPath and the preview picture keep each other in step through the Map setter and several
 * event handlers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

namespace Jasta
{
	/// <summary>
	/// Settings are read in the constructor, so a new instance already shows the saved values.
	/// btnOK carries DialogResult.OK and saves before the form closes.
	/// </summary>
	public class FrmOpt : Form
	{
		#region // Konstruktoren/Variablen

		/// <summary>
		/// Controls built by InitializeComponent. Text, layout and any property not set in code,
		/// such as the track bar range, come from the form's resources.
		/// </summary>
		private GroupBox groupBox1;
		private Label lblLength;
		private Label lblTime;
		private ComboBox cbTime;
		private Button btnOK;
		private Button btnCancel;
		private GroupBox groupBox2;
		private Label label1;
		private Label label2;
		private Label label3;
		private RadioButton rbIntervallFix;
		private RadioButton rbIntervallVar;
		private NumericUpDown udIntervallValue;
		private GroupBox groupBox4;
		private RadioButton rbSphere;
		private RadioButton rbEllipsoid;
		private Button btnFile;
		private Label Topleft;
		private Label lblTopLeftLat;
		private Label label4;
		private Label label5;
		private Label label6;
		private Label label7;
		private Label lblCoord;
		private ComboBox cbCoord;
		private TextBox edtMapRight;
		private TextBox edtMapBottom;
		private TextBox edtMapLeft;
		private TextBox edtMapTop;
		private GroupBox grpMap;
		private ComboBox cbMapPath;
		/// <summary>
		/// Owns the tool tip created in InitializeComponent, so Dispose releases it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private CheckBox chkPreview;
		private PictureBox pictureBoxPreview;
		private Label label8;
		private Label label9;
		private Panel panel1;
		private Panel panel2;
		private RadioButton rbVertical;
		private RadioButton rbTrueAir;
		private CheckBox chkPath;
		private ToolTip toolTip;
		private GroupBox groupBox3;
		private Label label10;
		private Label label11;
		private Label label12;
		private CheckBox chkRemoveErrors;
		private TrackBar trkbErrorSenibility;
		private Label lblErrorDetectionOff;
		private Label lblErrorDetectionMax;
		private ComboBox cbSpeed;
		private CheckBox chkRemoveSegments;
		private ComboBox cbAltitude;
		private Label lblAltitude;

		/// <summary>
		/// InitializeComponent has to run first because the defaults below write to its controls.
		/// The defaults come before LoadSettings, so any element missing from the file keeps its
		/// default. An exception from reading an existing file propagates out of this constructor.
		/// </summary>
		public FrmOpt()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Set defaults
			cbCoord.SelectedIndex = 0;
			cbAltitude.SelectedIndex = (int) UnitsLength.Meter;
			cbSpeed.SelectedIndex = (int) UnitsSpeed.KilometerPerHour;
			cbTime.SelectedIndex = (int) TimeFormats.Timespan;
			rbIntervallVar.Checked = true;
			rbIntervallFix.Checked = false;
			// 1 is the up-down's minimum, so the value is valid even while the variable interval
			// is selected.
			udIntervallValue.Value = 1;
			rbSphere.Checked = false;
			rbEllipsoid.Checked = true;

			// Load User Settings
			LoadSettings();
		}

		#endregion
		#region // Eigenschaften

		public UnitsLength Altitude
		{
			// The combo box index is the enum value. The item order in the resources must match
			// the enum order.
			get { return (UnitsLength) cbAltitude.SelectedIndex; }
			set { cbAltitude.SelectedIndex = (int) value; }
		}
		public UnitsSpeed Speed
		{
			get { return (UnitsSpeed) cbSpeed.SelectedIndex; }
			set { cbSpeed.SelectedIndex = (int) value;	}
		}
		public TimeFormats Time
		{
			get { return (TimeFormats) cbTime.SelectedIndex;	}
			set { cbTime.SelectedIndex = (int) value; }
		}
		/// <summary>
		/// 0 means a variable interval. A positive value means a fixed interval in the up-down
		/// range 1..60, and NumericUpDown throws for values outside it.
		/// </summary>
		public int Intervall
		{
			// With the fixed interval selected and the up-down at 15 this returns 15. With the
			// variable interval selected it returns 0, whatever the up-down shows.
			get	{ return ((rbIntervallVar.Checked) ? 0 : int.Parse(udIntervallValue.Value.ToString())); }
			// Negative values are handled like 0. That branch resets the up-down to 1, so a later
			// switch to the fixed interval starts from 1.
			set	{ if (value > 0) 
				  {
					rbIntervallVar.Checked = false;
					rbIntervallFix.Checked = true;
					udIntervallValue.Value = value;
				  }
				  else
				  {
					rbIntervallVar.Checked = true;
					rbIntervallFix.Checked = false;
					udIntervallValue.Value = 1;
				  }
				}
		}
		public bool RemoveSegments
		{
			get { return chkRemoveSegments.Checked; }
			set { chkRemoveSegments.Checked = value; }
		}
		public int CalculatingModel
		{
			// 0 is the sphere model and 1 the ellipsoid.
			get	{ return ((rbSphere.Checked) ? 0: 1); }
			// Values other than 0 and 1 uncheck both buttons. The getter then reads back 1:
			// setting 2 gives rbSphere false, so the result is 1.
			set	{ rbSphere.Checked = (value == 0);
				  rbEllipsoid.Checked = (value == 1);
				}
		}
		public int CalculatingTrue
		{
			// 1 is the true-air distance and 0 the vertical one.
			get	{ return ((rbTrueAir.Checked) ? 1: 0); }
			// Values other than 0 and 1 uncheck both buttons, and the getter then reads back 0
			// because rbTrueAir is false.
			set	{ rbVertical.Checked = (value == 0);
				  rbTrueAir.Checked = (value == 1);
				}
		}
		/// <summary>
		/// TrackBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum. A change
		/// raises ValueChanged, which updates the off/max labels.
		/// </summary>
		public int DetectErrors
		{
			get { return trkbErrorSenibility.Value; }
			set { trkbErrorSenibility.Value = value; }
		}
		public bool RemoveErrors
		{
			get { return chkRemoveErrors.Checked; }
			set { chkRemoveErrors.Checked = value; }			
		}
		public string Map
		{
			// The path check box follows whether a path is set, and the preview is reloaded.
			set	{ cbMapPath.Text = value;
				  // The text is set before chkPath. When chkPath_CheckedChanged runs, it therefore
				  // already sees the new path and takes neither branch. A changed text also raises
				  // cbMapPath_TextChanged, which marks the text as changed.
				  chkPath.Checked = value != "";
				  UpdatePreview();
				}
			get	{ return cbMapPath.Text; }
		}
		/// <summary>
		/// X holds the left value and Y the top value. PointF.Empty clears both fields.
		/// </summary>
		public PointF MapTopLeft
		{
			set 
			{
				// PointF(0, 0) equals PointF.Empty, so a corner at exactly 0,0 also clears both
				// fields.
				if (value == PointF.Empty)
				{
					edtMapTop.Text = 
						edtMapLeft.Text = "";
					return;
				}
				// Written with the current culture, which matches the culture the getter parses
				// with.
				edtMapTop.Text = value.Y.ToString();
				edtMapLeft.Text = value.X.ToString();
			}
			get
			{
				// Returns PointF.Empty when no map is set or the text does not parse.
				PointF pPt = PointF.Empty;
				try	// werfe keine Exception -> ungültige Eingabe
				{
					// Corners count only while a path is set. With an empty path the text fields
					// are ignored and Empty is returned.
					if (Map != String.Empty)
					{
						// Werte einlesen
						float left = float.Parse(edtMapLeft.Text, System.Globalization.NumberStyles.Number);
						float top = float.Parse(edtMapTop.Text, System.Globalization.NumberStyles.Number);
						pPt = new PointF(left,top);
					}
				}
				catch { } // ignoriere die Exceptions
				return pPt;
			}
		}
		public PointF MapBottomRight
		{
			set
			{
				if (value == PointF.Empty)
				{
					edtMapBottom.Text = 
						edtMapRight.Text = "";
					return;
				}
				edtMapBottom.Text = value.Y.ToString();
				edtMapRight.Text = value.X.ToString();
			}
			get
			{
				PointF pPt = PointF.Empty;
				try	// werfe keine Exception -> ungültige Eingabe
				{
					if (Map != String.Empty)
					{
						// Werte einlesen
						float right = float.Parse(edtMapRight.Text);
						float bottom = float.Parse(edtMapBottom.Text);
						pPt = new PointF(right,bottom);
					}
				}
				catch { } // ignoriere die Exceptions
				return pPt;
			}

		}

		#endregion
		#region // Overrides/Events

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components holds the tool tip. The designer controls are disposed by the base Form
			// through its Controls collection.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// The constructor's calls to UpdatePreview are skipped by its Visible check, so the
			// preview is loaded again here.
			UpdatePreview();
		}

		#endregion
		#region // Designer generated Code 

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmOpt));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbAltitude = new System.Windows.Forms.ComboBox();
			this.lblAltitude = new System.Windows.Forms.Label();
			this.cbCoord = new System.Windows.Forms.ComboBox();
			this.lblCoord = new System.Windows.Forms.Label();
			this.cbTime = new System.Windows.Forms.ComboBox();
			this.cbSpeed = new System.Windows.Forms.ComboBox();
			this.lblTime = new System.Windows.Forms.Label();
			this.lblLength = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.chkRemoveSegments = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.rbIntervallFix = new System.Windows.Forms.RadioButton();
			this.rbIntervallVar = new System.Windows.Forms.RadioButton();
			this.udIntervallValue = new System.Windows.Forms.NumericUpDown();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.rbVertical = new System.Windows.Forms.RadioButton();
			this.rbTrueAir = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.rbSphere = new System.Windows.Forms.RadioButton();
			this.rbEllipsoid = new System.Windows.Forms.RadioButton();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.grpMap = new System.Windows.Forms.GroupBox();
			this.chkPath = new System.Windows.Forms.CheckBox();
			this.pictureBoxPreview = new System.Windows.Forms.PictureBox();
			this.chkPreview = new System.Windows.Forms.CheckBox();
			this.cbMapPath = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.edtMapRight = new System.Windows.Forms.TextBox();
			this.edtMapBottom = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.lblTopLeftLat = new System.Windows.Forms.Label();
			this.edtMapLeft = new System.Windows.Forms.TextBox();
			this.edtMapTop = new System.Windows.Forms.TextBox();
			this.Topleft = new System.Windows.Forms.Label();
			this.btnFile = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.chkRemoveErrors = new System.Windows.Forms.CheckBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.lblErrorDetectionMax = new System.Windows.Forms.Label();
			this.lblErrorDetectionOff = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.trkbErrorSenibility = new System.Windows.Forms.TrackBar();
			this.label10 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udIntervallValue)).BeginInit();
			this.groupBox4.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.grpMap.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).BeginInit();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trkbErrorSenibility)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.cbAltitude);
			this.groupBox1.Controls.Add(this.lblAltitude);
			this.groupBox1.Controls.Add(this.cbCoord);
			this.groupBox1.Controls.Add(this.lblCoord);
			this.groupBox1.Controls.Add(this.cbTime);
			this.groupBox1.Controls.Add(this.cbSpeed);
			this.groupBox1.Controls.Add(this.lblTime);
			this.groupBox1.Controls.Add(this.lblLength);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			this.toolTip.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
			// 
			// cbAltitude
			// 
			resources.ApplyResources(this.cbAltitude, "cbAltitude");
			this.cbAltitude.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAltitude.Items.AddRange(new object[] {
															resources.GetString("cbAltitude.Items"),
															resources.GetString("cbAltitude.Items1"),
															resources.GetString("cbAltitude.Items2"),
															resources.GetString("cbAltitude.Items3")});
			this.cbAltitude.Name = "cbAltitude";
			this.toolTip.SetToolTip(this.cbAltitude, resources.GetString("cbAltitude.ToolTip"));
			// 
			// lblAltitude
			// 
			resources.ApplyResources(this.lblAltitude, "lblAltitude");
			this.lblAltitude.Name = "lblAltitude";
			this.toolTip.SetToolTip(this.lblAltitude, resources.GetString("lblAltitude.ToolTip"));
			// 
			// cbCoord
			// 
			resources.ApplyResources(this.cbCoord, "cbCoord");
			this.cbCoord.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCoord.Items.AddRange(new object[] {
														 resources.GetString("cbCoord.Items")});
			this.cbCoord.Name = "cbCoord";
			this.toolTip.SetToolTip(this.cbCoord, resources.GetString("cbCoord.ToolTip"));
			// 
			// lblCoord
			// 
			resources.ApplyResources(this.lblCoord, "lblCoord");
			this.lblCoord.Name = "lblCoord";
			this.toolTip.SetToolTip(this.lblCoord, resources.GetString("lblCoord.ToolTip"));
			// 
			// cbTime
			// 
			resources.ApplyResources(this.cbTime, "cbTime");
			this.cbTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTime.Items.AddRange(new object[] {
														resources.GetString("cbTime.Items"),
														resources.GetString("cbTime.Items1"),
														resources.GetString("cbTime.Items2")});
			this.cbTime.Name = "cbTime";
			this.toolTip.SetToolTip(this.cbTime, resources.GetString("cbTime.ToolTip"));
			// 
			// cbSpeed
			// 
			resources.ApplyResources(this.cbSpeed, "cbSpeed");
			this.cbSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSpeed.Items.AddRange(new object[] {
														 resources.GetString("cbSpeed.Items"),
														 resources.GetString("cbSpeed.Items1"),
														 resources.GetString("cbSpeed.Items2")});
			this.cbSpeed.Name = "cbSpeed";
			this.toolTip.SetToolTip(this.cbSpeed, resources.GetString("cbSpeed.ToolTip"));
			// 
			// lblTime
			// 
			resources.ApplyResources(this.lblTime, "lblTime");
			this.lblTime.Name = "lblTime";
			this.toolTip.SetToolTip(this.lblTime, resources.GetString("lblTime.ToolTip"));
			// 
			// lblLength
			// 
			resources.ApplyResources(this.lblLength, "lblLength");
			this.lblLength.Name = "lblLength";
			this.toolTip.SetToolTip(this.lblLength, resources.GetString("lblLength.ToolTip"));
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			this.toolTip.SetToolTip(this.btnOK, resources.GetString("btnOK.ToolTip"));
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.toolTip.SetToolTip(this.btnCancel, resources.GetString("btnCancel.ToolTip"));
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.chkRemoveSegments);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.rbIntervallFix);
			this.groupBox2.Controls.Add(this.rbIntervallVar);
			this.groupBox2.Controls.Add(this.udIntervallValue);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			this.toolTip.SetToolTip(this.groupBox2, resources.GetString("groupBox2.ToolTip"));
			// 
			// chkRemoveSegments
			// 
			resources.ApplyResources(this.chkRemoveSegments, "chkRemoveSegments");
			this.chkRemoveSegments.Name = "chkRemoveSegments";
			this.toolTip.SetToolTip(this.chkRemoveSegments, resources.GetString("chkRemoveSegments.ToolTip"));
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			this.toolTip.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			this.toolTip.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.toolTip.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
			// 
			// rbIntervallFix
			// 
			resources.ApplyResources(this.rbIntervallFix, "rbIntervallFix");
			this.rbIntervallFix.Name = "rbIntervallFix";
			this.toolTip.SetToolTip(this.rbIntervallFix, resources.GetString("rbIntervallFix.ToolTip"));
			this.rbIntervallFix.CheckedChanged += new System.EventHandler(this.rbIntervallFix_CheckedChanged);
			// 
			// rbIntervallVar
			// 
			resources.ApplyResources(this.rbIntervallVar, "rbIntervallVar");
			this.rbIntervallVar.Checked = true;
			this.rbIntervallVar.Name = "rbIntervallVar";
			this.rbIntervallVar.TabStop = true;
			this.toolTip.SetToolTip(this.rbIntervallVar, resources.GetString("rbIntervallVar.ToolTip"));
			this.rbIntervallVar.CheckedChanged += new System.EventHandler(this.rbIntervallVar_CheckedChanged);
			// 
			// udIntervallValue
			// 
			resources.ApplyResources(this.udIntervallValue, "udIntervallValue");
			this.udIntervallValue.Maximum = new decimal(new int[] {
																	  60,
																	  0,
																	  0,
																	  0});
			this.udIntervallValue.Minimum = new decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			this.udIntervallValue.Name = "udIntervallValue";
			this.toolTip.SetToolTip(this.udIntervallValue, resources.GetString("udIntervallValue.ToolTip"));
			this.udIntervallValue.Value = new decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			// 
			// groupBox4
			// 
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Controls.Add(this.panel2);
			this.groupBox4.Controls.Add(this.panel1);
			this.groupBox4.Controls.Add(this.label9);
			this.groupBox4.Controls.Add(this.label8);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			this.toolTip.SetToolTip(this.groupBox4, resources.GetString("groupBox4.ToolTip"));
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add(this.rbVertical);
			this.panel2.Controls.Add(this.rbTrueAir);
			this.panel2.Name = "panel2";
			this.toolTip.SetToolTip(this.panel2, resources.GetString("panel2.ToolTip"));
			// 
			// rbVertical
			// 
			resources.ApplyResources(this.rbVertical, "rbVertical");
			this.rbVertical.Checked = true;
			this.rbVertical.Name = "rbVertical";
			this.rbVertical.TabStop = true;
			this.toolTip.SetToolTip(this.rbVertical, resources.GetString("rbVertical.ToolTip"));
			// 
			// rbTrueAir
			// 
			resources.ApplyResources(this.rbTrueAir, "rbTrueAir");
			this.rbTrueAir.Name = "rbTrueAir";
			this.toolTip.SetToolTip(this.rbTrueAir, resources.GetString("rbTrueAir.ToolTip"));
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.rbSphere);
			this.panel1.Controls.Add(this.rbEllipsoid);
			this.panel1.Name = "panel1";
			this.toolTip.SetToolTip(this.panel1, resources.GetString("panel1.ToolTip"));
			// 
			// rbSphere
			// 
			resources.ApplyResources(this.rbSphere, "rbSphere");
			this.rbSphere.Name = "rbSphere";
			this.toolTip.SetToolTip(this.rbSphere, resources.GetString("rbSphere.ToolTip"));
			// 
			// rbEllipsoid
			// 
			resources.ApplyResources(this.rbEllipsoid, "rbEllipsoid");
			this.rbEllipsoid.Checked = true;
			this.rbEllipsoid.Name = "rbEllipsoid";
			this.rbEllipsoid.TabStop = true;
			this.toolTip.SetToolTip(this.rbEllipsoid, resources.GetString("rbEllipsoid.ToolTip"));
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			this.toolTip.SetToolTip(this.label9, resources.GetString("label9.ToolTip"));
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			this.toolTip.SetToolTip(this.label8, resources.GetString("label8.ToolTip"));
			// 
			// grpMap
			// 
			resources.ApplyResources(this.grpMap, "grpMap");
			this.grpMap.Controls.Add(this.chkPath);
			this.grpMap.Controls.Add(this.pictureBoxPreview);
			this.grpMap.Controls.Add(this.chkPreview);
			this.grpMap.Controls.Add(this.cbMapPath);
			this.grpMap.Controls.Add(this.label5);
			this.grpMap.Controls.Add(this.label6);
			this.grpMap.Controls.Add(this.edtMapRight);
			this.grpMap.Controls.Add(this.edtMapBottom);
			this.grpMap.Controls.Add(this.label7);
			this.grpMap.Controls.Add(this.label4);
			this.grpMap.Controls.Add(this.lblTopLeftLat);
			this.grpMap.Controls.Add(this.edtMapLeft);
			this.grpMap.Controls.Add(this.edtMapTop);
			this.grpMap.Controls.Add(this.Topleft);
			this.grpMap.Controls.Add(this.btnFile);
			this.grpMap.Name = "grpMap";
			this.grpMap.TabStop = false;
			this.toolTip.SetToolTip(this.grpMap, resources.GetString("grpMap.ToolTip"));
			// 
			// chkPath
			// 
			resources.ApplyResources(this.chkPath, "chkPath");
			this.chkPath.Name = "chkPath";
			this.toolTip.SetToolTip(this.chkPath, resources.GetString("chkPath.ToolTip"));
			this.chkPath.CheckedChanged += new System.EventHandler(this.chkPath_CheckedChanged);
			// 
			// pictureBoxPreview
			// 
			resources.ApplyResources(this.pictureBoxPreview, "pictureBoxPreview");
			this.pictureBoxPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBoxPreview.Name = "pictureBoxPreview";
			this.pictureBoxPreview.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxPreview, resources.GetString("pictureBoxPreview.ToolTip"));
			// 
			// chkPreview
			// 
			resources.ApplyResources(this.chkPreview, "chkPreview");
			this.chkPreview.Checked = true;
			this.chkPreview.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkPreview.Name = "chkPreview";
			this.toolTip.SetToolTip(this.chkPreview, resources.GetString("chkPreview.ToolTip"));
			this.chkPreview.CheckedChanged += new System.EventHandler(this.chkPreview_CheckedChanged);
			// 
			// cbMapPath
			// 
			resources.ApplyResources(this.cbMapPath, "cbMapPath");
			this.cbMapPath.Name = "cbMapPath";
			this.toolTip.SetToolTip(this.cbMapPath, resources.GetString("cbMapPath.ToolTip"));
			this.cbMapPath.SelectedIndexChanged += new System.EventHandler(this.cbMapPath_SelectedIndexChanged);
			this.cbMapPath.TextChanged += new System.EventHandler(this.cbMapPath_TextChanged);
			this.cbMapPath.Leave += new System.EventHandler(this.cbMapPath_Leave);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			this.toolTip.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			this.toolTip.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));
			// 
			// edtMapRight
			// 
			resources.ApplyResources(this.edtMapRight, "edtMapRight");
			this.edtMapRight.Name = "edtMapRight";
			this.toolTip.SetToolTip(this.edtMapRight, resources.GetString("edtMapRight.ToolTip"));
			// 
			// edtMapBottom
			// 
			resources.ApplyResources(this.edtMapBottom, "edtMapBottom");
			this.edtMapBottom.Name = "edtMapBottom";
			this.toolTip.SetToolTip(this.edtMapBottom, resources.GetString("edtMapBottom.ToolTip"));
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			this.toolTip.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			this.toolTip.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
			// 
			// lblTopLeftLat
			// 
			resources.ApplyResources(this.lblTopLeftLat, "lblTopLeftLat");
			this.lblTopLeftLat.Name = "lblTopLeftLat";
			this.toolTip.SetToolTip(this.lblTopLeftLat, resources.GetString("lblTopLeftLat.ToolTip"));
			// 
			// edtMapLeft
			// 
			resources.ApplyResources(this.edtMapLeft, "edtMapLeft");
			this.edtMapLeft.Name = "edtMapLeft";
			this.toolTip.SetToolTip(this.edtMapLeft, resources.GetString("edtMapLeft.ToolTip"));
			// 
			// edtMapTop
			// 
			resources.ApplyResources(this.edtMapTop, "edtMapTop");
			this.edtMapTop.Name = "edtMapTop";
			this.toolTip.SetToolTip(this.edtMapTop, resources.GetString("edtMapTop.ToolTip"));
			// 
			// Topleft
			// 
			resources.ApplyResources(this.Topleft, "Topleft");
			this.Topleft.Name = "Topleft";
			this.toolTip.SetToolTip(this.Topleft, resources.GetString("Topleft.ToolTip"));
			// 
			// btnFile
			// 
			resources.ApplyResources(this.btnFile, "btnFile");
			this.btnFile.Name = "btnFile";
			this.toolTip.SetToolTip(this.btnFile, resources.GetString("btnFile.ToolTip"));
			this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
			// 
			// chkRemoveErrors
			// 
			resources.ApplyResources(this.chkRemoveErrors, "chkRemoveErrors");
			this.chkRemoveErrors.Name = "chkRemoveErrors";
			this.toolTip.SetToolTip(this.chkRemoveErrors, resources.GetString("chkRemoveErrors.ToolTip"));
			// 
			// groupBox3
			// 
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Controls.Add(this.lblErrorDetectionMax);
			this.groupBox3.Controls.Add(this.lblErrorDetectionOff);
			this.groupBox3.Controls.Add(this.chkRemoveErrors);
			this.groupBox3.Controls.Add(this.label12);
			this.groupBox3.Controls.Add(this.label11);
			this.groupBox3.Controls.Add(this.trkbErrorSenibility);
			this.groupBox3.Controls.Add(this.label10);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			this.toolTip.SetToolTip(this.groupBox3, resources.GetString("groupBox3.ToolTip"));
			// 
			// lblErrorDetectionMax
			// 
			resources.ApplyResources(this.lblErrorDetectionMax, "lblErrorDetectionMax");
			this.lblErrorDetectionMax.Name = "lblErrorDetectionMax";
			this.toolTip.SetToolTip(this.lblErrorDetectionMax, resources.GetString("lblErrorDetectionMax.ToolTip"));
			// 
			// lblErrorDetectionOff
			// 
			resources.ApplyResources(this.lblErrorDetectionOff, "lblErrorDetectionOff");
			this.lblErrorDetectionOff.Name = "lblErrorDetectionOff";
			this.toolTip.SetToolTip(this.lblErrorDetectionOff, resources.GetString("lblErrorDetectionOff.ToolTip"));
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			this.toolTip.SetToolTip(this.label12, resources.GetString("label12.ToolTip"));
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			this.toolTip.SetToolTip(this.label11, resources.GetString("label11.ToolTip"));
			// 
			// trkbErrorSenibility
			// 
			resources.ApplyResources(this.trkbErrorSenibility, "trkbErrorSenibility");
			this.trkbErrorSenibility.Name = "trkbErrorSenibility";
			this.toolTip.SetToolTip(this.trkbErrorSenibility, resources.GetString("trkbErrorSenibility.ToolTip"));
			this.trkbErrorSenibility.Value = 5;
			this.trkbErrorSenibility.ValueChanged += new System.EventHandler(this.trkbErrorSenibility_ValueChanged);
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			this.toolTip.SetToolTip(this.label10, resources.GetString("label10.ToolTip"));
			// 
			// FrmOpt
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.grpMap);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmOpt";
			this.ShowInTaskbar = false;
			this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udIntervallValue)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.grpMap.ResumeLayout(false);
			this.grpMap.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).EndInit();
			this.groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trkbErrorSenibility)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
        #region // Event-Handler

		private void rbIntervallVar_CheckedChanged(object sender, EventArgs e)
		{
			// The up-down control is usable only while the fixed interval is selected.
			udIntervallValue.Enabled = rbIntervallFix.Checked;
		}	
		/// <summary>
		/// Uses the same rule as the handler above. Both buttons raise CheckedChanged when the
		/// selection flips, so either handler keeps the up-down in step.
		/// </summary>
		private void rbIntervallFix_CheckedChanged(object sender, EventArgs e)
		{
			udIntervallValue.Enabled = rbIntervallFix.Checked;		
		}
		/// <summary>
		/// Set by cbMapPath_TextChanged and cleared by cbMapPath_Leave. This limits preview reloads
		/// to one per editing session in the box.
		/// </summary>
		private bool mapTextChanged = false;
		private void cbMapPath_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Picking a known map fills in its stored corner coordinates.
			if (Map != "" && listMaps.Contains(Map.ToLower()))
			{
				// listMaps values are MapInfo objects, and the null check guards the cast.
				MapInfo m = listMaps[Map.ToLower()] as MapInfo;
				if (m != null)
				{
					// The key is lower case, but m.Path keeps the stored spelling. Assigning it
					// also reloads the preview through the Map setter.
					Map = m.Path;
					MapTopLeft = m.TopLeft;
					MapBottomRight = m.BottomRight;
				}
			}
		}
		/// <summary>
		/// The preview is not reloaded on every keystroke. It waits until the box loses focus.
		/// </summary>
		private void cbMapPath_TextChanged(object sender, EventArgs e)
		{
			mapTextChanged = true;
			// For typed text, chkPath_CheckedChanged finds Map already matching the box and does
			// nothing. Clearing the box unchecks chkPath without storing anything in mapLast.
			chkPath.Checked = Map != "";
		}
		private void cbMapPath_Leave(object sender, EventArgs e)
		{
			if (mapTextChanged)
			{
				mapTextChanged = false;
				UpdatePreview();
			}
		}
		private void btnFile_Click(object sender, EventArgs e)
		{
			// Zeige die "Mapfile"-Box an
			Shared.Forms.ImgFileDialog f = new Shared.Forms.ImgFileDialog(this, false, "jpg", Map);
			if (f.ShowDialog() == DialogResult.OK)
			{
				// Paths under the program folder are stored relative to it.
				Map = f.FileName.Replace(System.Windows.Forms.Application.StartupPath + "\\", "");
				// The path can be empty only if the dialog returned nothing beyond the startup
				// folder. Both corners are cleared to match.
				if (Map == "")
				{
					MapTopLeft = PointF.Empty;
					MapBottomRight = PointF.Empty;
					return;
				}

				// Stored corners of a known map take precedence over numbers in its file name.
				if (listMaps.Contains(Map.ToLower()))
				{
					MapInfo m = listMaps[Map.ToLower()] as MapInfo;
					if (m != null)
					{
						Map = m.Path;
						MapTopLeft = m.TopLeft;
						MapBottomRight = m.BottomRight;
						return;
					}
				}
				else
				{
					// The file name is split at spaces and dots and every piece that parses as a
					// number with the current culture is taken in turn as top, left, bottom,
					// right. Zero counts as "not yet set". For "karte 48 11 47 12.jpg" this gives
					// TopLeft (11, 48) and BottomRight (12, 47). Names with four or fewer pieces
					// are ignored.
					string[] values = new System.IO.FileInfo(Map).Name.Split(new char[] { ' ', '.' });
					if (values.Length > 4)
					{
						float left = 0;
						float top = 0;
						float right = 0;
						float bottom = 0;
						float number = 0;
						for(int i=0; i < values.Length; i++)
						{
							try 
							{
								// Parsed with the current culture. In a culture with a comma
								// decimal separator, a piece such as 48,5 stays whole and reads as
								// 48.5.
								number = float.Parse(values[i]);
								// After all four slots are non-zero, any further numbers in the
								// name are ignored.
								if (top == 0)
									top = number;
								else if (left == 0)
									left = number;
								else if (bottom == 0)
									bottom = number;
								else if (right == 0)
									right = number;
							}
							catch { }
						}
						// A missing or non-positive coordinate leaves the corner fields as they
						// were.
						if (left <= 0 || top <= 0 || right <= 0 || bottom <= 0)
							return;

						// These go through the property setters, so the fields show the numbers in
						// the current culture.
						MapTopLeft = new PointF(left, top);
						MapBottomRight = new PointF(right, bottom);
					}
				}
			}
		}
		/// <summary>
		/// Runs before the form closes with DialogResult.OK. Any exception from SaveSettings other
		/// than UnauthorizedAccessException leaves this handler.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			// Settings sichern
			SaveSettings();
		}

		#endregion
		#region // XML Config-File

		/// <summary>
		/// Returns false if neither the per-user file nor the one in the startup folder exists, and
		/// true after a full read. Any read or parse error is rethrown. Example: for a
		/// LocalUserAppDataPath ending in \App\&lt;version&gt;, the file read is
		/// \App\jasta.config.xml.
		/// </summary>
		public bool LoadSettings()
		{
			// LocalUserAppDataPath ends in a version folder. Cutting off the last segment keeps
			// one config file for all versions.
			string filename = System.Windows.Forms.Application.LocalUserAppDataPath.Substring(0,System.Windows.Forms.Application.LocalUserAppDataPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\jasta.config.xml";
			if (!System.IO.File.Exists(filename))
			{
				// lese configdatei im Installationspfad
				filename = Application.StartupPath + "\\jasta.config.xml";
				if (!System.IO.File.Exists(filename))
					return false;
			}
			XmlTextReader r = null;
			try
			{
				r = new XmlTextReader(filename);
				// No DTD is processed and no resolver is set, so reading the file never fetches
				// external resources.
				r.DtdProcessing = DtdProcessing.Ignore;
				r.XmlResolver = null;
				while (r.Read()) 
				{ 
					// Elements are matched by name wherever they are nested, so Speed, Altitude
					// and Time are found inside Units. ReadString consumes the element text. Each
					// value passes through its property setter, so an out-of-range index or value
					// throws just as the control would.
					if (r.NodeType == XmlNodeType.Element)
					{
						// Lesen
						if (r.Name == "Speed")
							this.Speed = (UnitsSpeed) int.Parse(r.ReadString());
						if (r.Name == "Altitude")
							this.Altitude = (UnitsLength) int.Parse(r.ReadString());
						if (r.Name == "Time")
							this.Time = (TimeFormats) int.Parse(r.ReadString());
						if (r.Name == "Intervall")
							this.Intervall = int.Parse(r.ReadString());
						// Only 1 means true. Any other integer gives false, and text that is not
						// an integer throws FormatException.
						if (r.Name == "RemoveSegments")
							this.RemoveSegments = (int.Parse(r.ReadString()) == 1);
						if (r.Name == "CalcModel")
							this.CalculatingModel = int.Parse(r.ReadString());
						if (r.Name == "CalcTrue")
							this.CalculatingTrue = int.Parse(r.ReadString());
						if (r.Name == "DetectErrors")
							this.DetectErrors = int.Parse(r.ReadString());
						if (r.Name == "RemoveErrors")
							this.RemoveErrors = (int.Parse(r.ReadString()) == 1);
						if (r.Name == "File")
						{
							// A fixed number format that does not depend on the machine's culture,
							// matching the one SaveSettings writes with.
							System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
							nfi.NumberDecimalSeparator = nfi.CurrencyDecimalSeparator = ",";
							nfi.NumberGroupSeparator = nfi.CurrencyGroupSeparator = "";
						
							// Lese 
							string path = r.GetAttribute("Path");
							string left = r.GetAttribute("Left");
							string top = r.GetAttribute("Top");
							string right = r.GetAttribute("Right");
							string bottom = r.GetAttribute("Bottom");
							if (path != string.Empty && left != string.Empty && top != string.Empty && right != string.Empty && bottom != string.Empty)
							{
								try
								{
									// Coordinates are saved with a comma decimal separator and no
									// grouping, whatever the culture. Dots are turned into commas
									// so that both forms parse: "48.25" reads as 48.25.
									PointF ptTopLeft = new PointF(float.Parse(left.Replace(".", ","), System.Globalization.NumberStyles.Number, nfi), float.Parse(top.Replace(".", ","), System.Globalization.NumberStyles.Number, nfi));
									PointF ptBottomRight = new PointF(float.Parse(right.Replace(".", ","), System.Globalization.NumberStyles.Number, nfi), float.Parse(bottom.Replace(".", ","), System.Globalization.NumberStyles.Number, nfi));
									
									// SortedList.Add throws ArgumentException for a key already
									// present. The catch swallows it, so a second File entry with
									// the same path in any case is skipped. Because Add runs
									// first, the drop-down gets no duplicate either.
									listMaps.Add(path.ToLower(), new MapInfo(path, ptTopLeft, ptBottomRight));
									// The drop-down keeps file order while listMaps is sorted by
									// key, so drop-down positions and the saved Map index need not
									// match.
									cbMapPath.Items.Add(path);
								}
								catch { }
							}
						}
						// The index is only valid if every File element came before it in the
						// file. Any index out of range clears the map selection.
						if (r.Name == "Map")
						{
							// Example: with three maps loaded, both 3 and -1 take the else branch
							// and clear the map.
							int mapIndex = int.Parse(r.ReadString());
							// hole map aus listbox
							if (mapIndex < listMaps.Count && mapIndex >= 0)
							{
								// If Map is still empty here, checking the box runs
								// chkPath_CheckedChanged, which restores mapLast (empty at load)
								// and unchecks the box again. The Map assignment below then checks
								// it for good.
								chkPath.Checked = true;
								MapInfo info = listMaps.GetByIndex(mapIndex) as MapInfo;
								Map = info.Path;
								MapTopLeft = info.TopLeft;
								MapBottomRight = info.BottomRight;
							}
							else
							{
								chkPath.Checked = false;
								cbMapPath.SelectedIndex = -1;
								Map = "";
								MapTopLeft = PointF.Empty;
								MapBottomRight = PointF.Empty;
							}
						}

						// chkPreview_CheckedChanged fires here, but UpdatePreview does nothing
						// until the form is visible.
						if (r.Name == "MapPreview")
							this.chkPreview.Checked = (int.Parse(r.ReadString()) == 1);
					
					} 
				}
				r.Close();
				return true;
			}
			catch(Exception exp)
			{
				throw exp;
			}
			finally
			{
				if (r != null)
					r.Close();
			}
		}

		/// <summary>
		/// Always writes the per-user file, the same path LoadSettings tries first, and never the
		/// copy in the startup folder. Element names here must match the ones LoadSettings compares
		/// against.
		/// </summary>
		public void SaveSettings()
		{
			try
			{
				// Encoding.Default is the system ANSI code page.
				XmlTextWriter w = new XmlTextWriter(System.Windows.Forms.Application.LocalUserAppDataPath.Substring(0,System.Windows.Forms.Application.LocalUserAppDataPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\jasta.config.xml", System.Text.Encoding.Default);
				w.Formatting = Formatting.Indented;

				w.WriteStartDocument();
				w.WriteStartElement("ApplicationSettings");

				// The Units wrapper only groups the elements. LoadSettings matches names at any
				// depth, so the grouping does not matter for reading.
				w.WriteStartElement("Units");
				// Coord is always written as 0 and is never read back.
				w.WriteElementString("Coord", "0");
				w.WriteElementString("Speed", ((int) this.Speed).ToString());
				w.WriteElementString("Altitude", ((int) this.Altitude).ToString());
				w.WriteElementString("Time", ((int) this.Time).ToString());
				w.WriteEndElement();
				w.WriteElementString("Intervall", this.Intervall.ToString());
				w.WriteElementString("RemoveSegments", (this.RemoveSegments ? "1" : "0"));
				w.WriteElementString("CalcModel", this.CalculatingModel.ToString());
				w.WriteElementString("CalcTrue", this.CalculatingTrue.ToString());
				w.WriteElementString("DetectErrors", this.DetectErrors.ToString());
				w.WriteElementString("RemoveErrors", (this.RemoveErrors ? "1" : "0"));
				// The current map is added to the list first so that IndexOfKey below finds it and
				// does not return -1.
				if (this.Map != "" && !listMaps.Contains(Map.ToLower()))
					listMaps.Add(Map.ToLower(), new MapInfo(Map, MapTopLeft, MapBottomRight));
				// All File entries are written before the Map index, because LoadSettings resolves
				// that index against the list it has built up by then.
				w.WriteStartElement("Maps");
				// A SortedList enumerates in key order. Example: keys b.jpg and a.jpg are written
				// as a.jpg and then b.jpg, and a selected b.jpg is saved as Map 1.
				foreach(System.Collections.DictionaryEntry des in listMaps)
				{
					MapInfo m = des.Value as MapInfo;
					if (m != null)
					{
						System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
						nfi.NumberDecimalSeparator = nfi.CurrencyDecimalSeparator = ",";
						nfi.NumberGroupSeparator = nfi.CurrencyGroupSeparator = "";
						
						w.WriteStartElement("File");
						w.WriteAttributeString("Path", m.Path);

						// Top and Bottom are Y, Left and Right are X, matching how LoadSettings
						// builds its points. Example: TopLeft (11.5, 48.25) is written as
						// Top="48,25" Left="11,5".
						w.WriteAttributeString("Top", m.TopLeft.Y.ToString(nfi));
						w.WriteAttributeString("Left", m.TopLeft.X.ToString(nfi));
						w.WriteAttributeString("Bottom", m.BottomRight.Y.ToString(nfi));
						w.WriteAttributeString("Right", m.BottomRight.X.ToString(nfi));

						w.WriteEndElement();
					}
				}
				w.WriteEndElement();
				if (this.Map != "")
					w.WriteElementString("Map", listMaps.IndexOfKey(this.Map.ToLower()).ToString());
				else
					w.WriteElementString("Map", (-1).ToString());
				w.WriteElementString("MapPreview", (this.chkPreview.Checked == true) ? "1" : "0");
				w.WriteEndDocument();
				w.Flush();
				w.Close();
			}
			catch(System.UnauthorizedAccessException exp)
			{
				// A write-protected config file only produces a warning. Other exceptions
				// propagate to the caller.
				System.Resources.ResourceManager resources = new System.Resources.ResourceManager(this.GetType().Namespace + ".strings", System.Reflection.Assembly.GetExecutingAssembly());
				MessageBox.Show(this,  resources.GetString("ERR_WRITECONFIGFILE") + System.Environment.NewLine + exp.Message, "Jasta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			catch(Exception exp)
			{
				throw exp;
			}
		}
		#endregion
		#region // other funcs
		/// <summary>
		/// Loads the map image into the preview only when the form is shown, previews are enabled
		/// and the path names an existing file. In every other case any current image is disposed
		/// and removed.
		/// </summary>
		private void UpdatePreview()
		{
			if (this.Visible && this.chkPreview.Checked && this.Map != "" && System.IO.File.Exists(this.Map))
			{
				try
				{
					// A Bitmap made from a file keeps that file open until it is disposed, so the
					// old image is disposed before the new one is loaded.
					if (pictureBoxPreview.Image != null)
						pictureBoxPreview.Image.Dispose();

					pictureBoxPreview.Image = new Bitmap(this.Map);
				}
				catch { pictureBoxPreview.Image = null; }
			}
			else 
			{
				if (pictureBoxPreview.Image != null)
					pictureBoxPreview.Image.Dispose();
				pictureBoxPreview.Image = null;
			}
		
		}

		private void chkPreview_CheckedChanged(object sender, EventArgs e)
		{
			UpdatePreview();
		}
		/// <summary>
		/// The map and corners remembered while chkPath is unchecked, used to restore them when it
		/// is checked again. Point.Empty converts to PointF.Empty.
		/// </summary>
		private string mapLast = "";
		private PointF mapTopLeftLast = Point.Empty;
		private PointF mapBottomRightLast = Point.Empty;
		private void chkPath_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking remembers the map and its corners so that checking again restores them.
			// Setting Map sets chkPath again. If nothing was remembered, the box ends up
			// unchecked.
			if (chkPath.Checked == false && Map != "")
			{
				mapLast = Map;
				mapTopLeftLast = MapTopLeft;
				mapBottomRightLast = MapBottomRight;
				// chkPath is already unchecked here, so the Map setter's update of it changes
				// nothing and raises no further event.
				Map = "";
				MapTopLeft = PointF.Empty;
				MapBottomRight = PointF.Empty;
				UpdatePreview();
			}
			if (chkPath.Checked == true && Map == "")
			{
				Map = mapLast;
				MapTopLeft = mapTopLeftLast;
				MapBottomRight = mapBottomRightLast;
				UpdatePreview();
			}
		}

		/// <summary>
		/// A calibrated map: its path and the coordinates of its top-left and bottom-right corners.
		/// </summary>
		internal class MapInfo
		{
			/// <summary>
			/// Keeps the path as it was entered. The listMaps key is its lower-case form.
			/// </summary>
			public string Path = "";
			public PointF TopLeft = PointF.Empty;
			public PointF BottomRight = PointF.Empty;

			public MapInfo(string path, PointF topLeft, PointF bottomRight)
			{
				Path = path;
				TopLeft = topLeft;
				BottomRight = bottomRight;
			}

		}
		/// <summary>
		/// Keys are lower-case paths, so lookups ignore case. The list stays sorted by key, so the
		/// index saved as "Map" refers to this sorted order.
		/// </summary>
		SortedList listMaps = new SortedList();




		#endregion

		/// <summary>
		/// The designer sets Value = 5 before attaching this handler. The label visibility at start
		/// therefore comes from the resources until the value first changes, for example through
		/// DetectErrors in LoadSettings.
		/// </summary>
		private void trkbErrorSenibility_ValueChanged(object sender, EventArgs e)
		{
			// The "off" and "max" labels are shown only at the two ends of the slider.
			lblErrorDetectionOff.Visible = (trkbErrorSenibility.Value == trkbErrorSenibility.Minimum);
			lblErrorDetectionMax.Visible = (trkbErrorSenibility.Value == trkbErrorSenibility.Maximum);		
		}


	}
}
