/*
 * Shows a dialog that computes the distance and speed between two positions, and converts
 * coordinates between decimal degrees and degrees, minutes and seconds. The constructor fills the
 * inputs and runs Calculate. After that, every text change, time change or model change runs
 * Calculate again. Calculate reads the boxes, takes the sphere or ellipsoid distance, adds any
 * height difference, and derives a speed from the two times. SetUnits swaps the unit suffixes on
 * the labels and recalculates. Two converter handlers rewrite each other's fields, and a pair of
 * flags guards them. The geometry and unit helpers are public static and need no form instance.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Shared.Tools.ListView;

namespace Jasta
{
	public class FrmCalc : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// Length unit for the distance and the heights. SetUnits finds the suffix currently shown
		/// by rebuilding it from this field, so the field must still hold the old unit when the
		/// replacement runs.
		/// </summary>
		private UnitsLength unitLength = UnitsLength.Kilometer;
		/// <summary>
		/// Time unit that Speed divides by. Unlike the other two units, it appears in no label
		/// suffix.
		/// </summary>
		private UnitsTime unitTime = UnitsTime.Hour;
		private UnitsSpeed unitSpeed = UnitsSpeed.KilometerPerHour;
		private System.Windows.Forms.TextBox edtLat1;
		private System.Windows.Forms.TextBox edtLon1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox edtLon2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox edtLat2;
		private System.Windows.Forms.TextBox edtDist;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.DateTimePicker time1;
		private System.Windows.Forms.DateTimePicker time2;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox edtSpeed;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.RadioButton rbSphere;
		private System.Windows.Forms.RadioButton rbEllipsoid;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox edtHeight1;
		private System.Windows.Forms.TextBox edtHeight2;
		private System.Windows.Forms.Label lblDistance;
		private System.Windows.Forms.Label lblSpeed;
		private System.Windows.Forms.Label lblHeight1;
		private System.Windows.Forms.Label lblHeight2;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label lblLatConvDeg;
		private System.Windows.Forms.Label lblLatConvMin;
		private System.Windows.Forms.Label lblLatConvSec;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox edtConvGeoDeg;
		private System.Windows.Forms.TextBox edtConvGeoMin;
		private System.Windows.Forms.TextBox edtConvGeoSec;
		private System.Windows.Forms.TextBox edtConvDec;
		private System.Windows.Forms.ErrorProvider errorProvider;
		
		/// <summary>
		/// Set only in OnLoad. Until then, Escape does not close the form.
		/// </summary>
		protected bool loaded;

		/// <summary>
		/// l1 and g1 fill the first latitude and longitude boxes, and l2 and g2 the second. Each
		/// assignment that changes a box raises TextChanged and runs Calculate while the other
		/// boxes may still be empty. Those runs fail quietly until all four coordinates are
		/// present.
		/// </summary>
		public FrmCalc(double l1, double g1, double l2, double g2, DateTime dt1, DateTime dt2)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			edtLat1.Text = l1.ToString();
			edtLon1.Text = g1.ToString();
			edtLat2.Text = l2.ToString();
			edtLon2.Text = g2.ToString();
			time1.Value = dt1;
			time2.Value = dt2;
			// The suffixes use the field defaults until SetUnits puts in the units it is given.
			lblHeight1.Text += " [" + JastaSettings.ToString(unitLength) + "]";
			lblHeight2.Text += " [" + JastaSettings.ToString(unitLength) + "]";
			lblDistance.Text += " [" + JastaSettings.ToString(unitLength) + "]";
			lblSpeed.Text += " [" + JastaSettings.ToString(unitSpeed) + "]";

			// Assigning equal values raises no TextChanged/ValueChanged, so compute once
			// explicitly.
			Calculate();
		}

		/// <summary>
		/// Puts the new units into the label suffixes and calculates again in them.
		/// </summary>
		public void SetUnits(UnitsLength unitLength, UnitsTime unitTime, UnitsSpeed unitSpeed)
		{
			// The old suffix is rebuilt from the fields before they are overwritten. If a label no
			// longer contains that exact text, Replace leaves the label unchanged.
			string oldLength = " [" + JastaSettings.ToString(this.unitLength) + "]", newLength = " [" + JastaSettings.ToString(unitLength) + "]";
			lblHeight1.Text = lblHeight1.Text.Replace(oldLength, newLength);
			lblHeight2.Text = lblHeight2.Text.Replace(oldLength, newLength);
			lblDistance.Text = lblDistance.Text.Replace(oldLength, newLength);
			lblSpeed.Text = lblSpeed.Text.Replace(" [" + JastaSettings.ToString(this.unitSpeed) + "]", " [" + JastaSettings.ToString(unitSpeed) + "]");
			// The fields must be assigned after the replacements above, and before Calculate so
			// that it works in the new units.
			this.unitLength = unitLength;
			this.unitTime = unitTime;
			this.unitSpeed = unitSpeed;
			Calculate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCalc));
			this.edtLat1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.edtLon1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.edtLon2 = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.edtLat2 = new System.Windows.Forms.TextBox();
			this.edtDist = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.time1 = new System.Windows.Forms.DateTimePicker();
			this.time2 = new System.Windows.Forms.DateTimePicker();
			this.label6 = new System.Windows.Forms.Label();
			this.lblDistance = new System.Windows.Forms.Label();
			this.lblSpeed = new System.Windows.Forms.Label();
			this.edtSpeed = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblHeight1 = new System.Windows.Forms.Label();
			this.edtHeight1 = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lblHeight2 = new System.Windows.Forms.Label();
			this.edtHeight2 = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.rbEllipsoid = new System.Windows.Forms.RadioButton();
			this.rbSphere = new System.Windows.Forms.RadioButton();
			this.edtConvGeoDeg = new System.Windows.Forms.TextBox();
			this.edtConvGeoMin = new System.Windows.Forms.TextBox();
			this.edtConvGeoSec = new System.Windows.Forms.TextBox();
			this.lblLatConvDeg = new System.Windows.Forms.Label();
			this.lblLatConvMin = new System.Windows.Forms.Label();
			this.lblLatConvSec = new System.Windows.Forms.Label();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.edtConvDec = new System.Windows.Forms.TextBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// edtLat1
			// 
			resources.ApplyResources(this.edtLat1, "edtLat1");
			this.errorProvider.SetError(this.edtLat1, resources.GetString("edtLat1.Error"));
			this.errorProvider.SetIconAlignment(this.edtLat1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtLat1.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtLat1, ((int)(resources.GetObject("edtLat1.IconPadding"))));
			this.edtLat1.Name = "edtLat1";
			this.edtLat1.TextChanged += new System.EventHandler(this.Value_TextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.errorProvider.SetError(this.label1, resources.GetString("label1.Error"));
			this.errorProvider.SetIconAlignment(this.label1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label1.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.label1, ((int)(resources.GetObject("label1.IconPadding"))));
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.errorProvider.SetError(this.label2, resources.GetString("label2.Error"));
			this.errorProvider.SetIconAlignment(this.label2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label2.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.label2, ((int)(resources.GetObject("label2.IconPadding"))));
			this.label2.Name = "label2";
			// 
			// edtLon1
			// 
			resources.ApplyResources(this.edtLon1, "edtLon1");
			this.errorProvider.SetError(this.edtLon1, resources.GetString("edtLon1.Error"));
			this.errorProvider.SetIconAlignment(this.edtLon1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtLon1.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtLon1, ((int)(resources.GetObject("edtLon1.IconPadding"))));
			this.edtLon1.Name = "edtLon1";
			this.edtLon1.TextChanged += new System.EventHandler(this.Value_TextChanged);
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.errorProvider.SetError(this.button1, resources.GetString("button1.Error"));
			this.errorProvider.SetIconAlignment(this.button1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("button1.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.button1, ((int)(resources.GetObject("button1.IconPadding"))));
			this.button1.Name = "button1";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.errorProvider.SetError(this.label3, resources.GetString("label3.Error"));
			this.errorProvider.SetIconAlignment(this.label3, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label3.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.label3, ((int)(resources.GetObject("label3.IconPadding"))));
			this.label3.Name = "label3";
			// 
			// edtLon2
			// 
			resources.ApplyResources(this.edtLon2, "edtLon2");
			this.errorProvider.SetError(this.edtLon2, resources.GetString("edtLon2.Error"));
			this.errorProvider.SetIconAlignment(this.edtLon2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtLon2.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtLon2, ((int)(resources.GetObject("edtLon2.IconPadding"))));
			this.edtLon2.Name = "edtLon2";
			this.edtLon2.TextChanged += new System.EventHandler(this.Value_TextChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.errorProvider.SetError(this.label4, resources.GetString("label4.Error"));
			this.errorProvider.SetIconAlignment(this.label4, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label4.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.label4, ((int)(resources.GetObject("label4.IconPadding"))));
			this.label4.Name = "label4";
			// 
			// edtLat2
			// 
			resources.ApplyResources(this.edtLat2, "edtLat2");
			this.errorProvider.SetError(this.edtLat2, resources.GetString("edtLat2.Error"));
			this.errorProvider.SetIconAlignment(this.edtLat2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtLat2.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtLat2, ((int)(resources.GetObject("edtLat2.IconPadding"))));
			this.edtLat2.Name = "edtLat2";
			this.edtLat2.TextChanged += new System.EventHandler(this.Value_TextChanged);
			// 
			// edtDist
			// 
			resources.ApplyResources(this.edtDist, "edtDist");
			this.errorProvider.SetError(this.edtDist, resources.GetString("edtDist.Error"));
			this.errorProvider.SetIconAlignment(this.edtDist, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtDist.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtDist, ((int)(resources.GetObject("edtDist.IconPadding"))));
			this.edtDist.Name = "edtDist";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.errorProvider.SetError(this.label5, resources.GetString("label5.Error"));
			this.errorProvider.SetIconAlignment(this.label5, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label5.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.label5, ((int)(resources.GetObject("label5.IconPadding"))));
			this.label5.Name = "label5";
			// 
			// time1
			// 
			resources.ApplyResources(this.time1, "time1");
			this.errorProvider.SetError(this.time1, resources.GetString("time1.Error"));
			this.time1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.errorProvider.SetIconAlignment(this.time1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("time1.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.time1, ((int)(resources.GetObject("time1.IconPadding"))));
			this.time1.Name = "time1";
			this.time1.ValueChanged += new System.EventHandler(this.Value_TextChanged);
			// 
			// time2
			// 
			resources.ApplyResources(this.time2, "time2");
			this.errorProvider.SetError(this.time2, resources.GetString("time2.Error"));
			this.time2.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.errorProvider.SetIconAlignment(this.time2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("time2.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.time2, ((int)(resources.GetObject("time2.IconPadding"))));
			this.time2.Name = "time2";
			this.time2.ValueChanged += new System.EventHandler(this.Value_TextChanged);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.errorProvider.SetError(this.label6, resources.GetString("label6.Error"));
			this.errorProvider.SetIconAlignment(this.label6, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label6.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.label6, ((int)(resources.GetObject("label6.IconPadding"))));
			this.label6.Name = "label6";
			// 
			// lblDistance
			// 
			resources.ApplyResources(this.lblDistance, "lblDistance");
			this.errorProvider.SetError(this.lblDistance, resources.GetString("lblDistance.Error"));
			this.errorProvider.SetIconAlignment(this.lblDistance, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblDistance.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.lblDistance, ((int)(resources.GetObject("lblDistance.IconPadding"))));
			this.lblDistance.Name = "lblDistance";
			// 
			// lblSpeed
			// 
			resources.ApplyResources(this.lblSpeed, "lblSpeed");
			this.errorProvider.SetError(this.lblSpeed, resources.GetString("lblSpeed.Error"));
			this.errorProvider.SetIconAlignment(this.lblSpeed, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblSpeed.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.lblSpeed, ((int)(resources.GetObject("lblSpeed.IconPadding"))));
			this.lblSpeed.Name = "lblSpeed";
			// 
			// edtSpeed
			// 
			resources.ApplyResources(this.edtSpeed, "edtSpeed");
			this.errorProvider.SetError(this.edtSpeed, resources.GetString("edtSpeed.Error"));
			this.errorProvider.SetIconAlignment(this.edtSpeed, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtSpeed.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtSpeed, ((int)(resources.GetObject("edtSpeed.IconPadding"))));
			this.edtSpeed.Name = "edtSpeed";
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.lblHeight1);
			this.groupBox1.Controls.Add(this.edtHeight1);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.edtLat1);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.edtLon1);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.time1);
			this.errorProvider.SetError(this.groupBox1, resources.GetString("groupBox1.Error"));
			this.errorProvider.SetIconAlignment(this.groupBox1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupBox1.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.groupBox1, ((int)(resources.GetObject("groupBox1.IconPadding"))));
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// lblHeight1
			// 
			resources.ApplyResources(this.lblHeight1, "lblHeight1");
			this.errorProvider.SetError(this.lblHeight1, resources.GetString("lblHeight1.Error"));
			this.errorProvider.SetIconAlignment(this.lblHeight1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblHeight1.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.lblHeight1, ((int)(resources.GetObject("lblHeight1.IconPadding"))));
			this.lblHeight1.Name = "lblHeight1";
			// 
			// edtHeight1
			// 
			resources.ApplyResources(this.edtHeight1, "edtHeight1");
			this.errorProvider.SetError(this.edtHeight1, resources.GetString("edtHeight1.Error"));
			this.errorProvider.SetIconAlignment(this.edtHeight1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtHeight1.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtHeight1, ((int)(resources.GetObject("edtHeight1.IconPadding"))));
			this.edtHeight1.Name = "edtHeight1";
			this.edtHeight1.TextChanged += new System.EventHandler(this.Value_TextChanged);
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.lblHeight2);
			this.groupBox2.Controls.Add(this.edtHeight2);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.edtLat2);
			this.groupBox2.Controls.Add(this.edtLon2);
			this.groupBox2.Controls.Add(this.time2);
			this.errorProvider.SetError(this.groupBox2, resources.GetString("groupBox2.Error"));
			this.errorProvider.SetIconAlignment(this.groupBox2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupBox2.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.groupBox2, ((int)(resources.GetObject("groupBox2.IconPadding"))));
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// lblHeight2
			// 
			resources.ApplyResources(this.lblHeight2, "lblHeight2");
			this.errorProvider.SetError(this.lblHeight2, resources.GetString("lblHeight2.Error"));
			this.errorProvider.SetIconAlignment(this.lblHeight2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblHeight2.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.lblHeight2, ((int)(resources.GetObject("lblHeight2.IconPadding"))));
			this.lblHeight2.Name = "lblHeight2";
			// 
			// edtHeight2
			// 
			resources.ApplyResources(this.edtHeight2, "edtHeight2");
			this.errorProvider.SetError(this.edtHeight2, resources.GetString("edtHeight2.Error"));
			this.errorProvider.SetIconAlignment(this.edtHeight2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtHeight2.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtHeight2, ((int)(resources.GetObject("edtHeight2.IconPadding"))));
			this.edtHeight2.Name = "edtHeight2";
			this.edtHeight2.TextChanged += new System.EventHandler(this.Value_TextChanged);
			// 
			// groupBox3
			// 
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Controls.Add(this.lblDistance);
			this.groupBox3.Controls.Add(this.edtDist);
			this.groupBox3.Controls.Add(this.lblSpeed);
			this.groupBox3.Controls.Add(this.edtSpeed);
			this.errorProvider.SetError(this.groupBox3, resources.GetString("groupBox3.Error"));
			this.errorProvider.SetIconAlignment(this.groupBox3, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupBox3.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.groupBox3, ((int)(resources.GetObject("groupBox3.IconPadding"))));
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// groupBox4
			// 
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Controls.Add(this.rbEllipsoid);
			this.groupBox4.Controls.Add(this.rbSphere);
			this.errorProvider.SetError(this.groupBox4, resources.GetString("groupBox4.Error"));
			this.errorProvider.SetIconAlignment(this.groupBox4, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupBox4.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.groupBox4, ((int)(resources.GetObject("groupBox4.IconPadding"))));
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// rbEllipsoid
			// 
			resources.ApplyResources(this.rbEllipsoid, "rbEllipsoid");
			this.rbEllipsoid.Checked = true;
			this.errorProvider.SetError(this.rbEllipsoid, resources.GetString("rbEllipsoid.Error"));
			this.errorProvider.SetIconAlignment(this.rbEllipsoid, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbEllipsoid.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.rbEllipsoid, ((int)(resources.GetObject("rbEllipsoid.IconPadding"))));
			this.rbEllipsoid.Name = "rbEllipsoid";
			this.rbEllipsoid.TabStop = true;
			this.rbEllipsoid.CheckedChanged += new System.EventHandler(this.rbEllipsoid_CheckedChanged);
			// 
			// rbSphere
			// 
			resources.ApplyResources(this.rbSphere, "rbSphere");
			this.errorProvider.SetError(this.rbSphere, resources.GetString("rbSphere.Error"));
			this.errorProvider.SetIconAlignment(this.rbSphere, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("rbSphere.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.rbSphere, ((int)(resources.GetObject("rbSphere.IconPadding"))));
			this.rbSphere.Name = "rbSphere";
			this.rbSphere.CheckedChanged += new System.EventHandler(this.rbSphere_CheckedChanged);
			// 
			// edtConvGeoDeg
			// 
			this.edtConvGeoDeg.AcceptsReturn = true;
			resources.ApplyResources(this.edtConvGeoDeg, "edtConvGeoDeg");
			this.errorProvider.SetError(this.edtConvGeoDeg, resources.GetString("edtConvGeoDeg.Error"));
			this.errorProvider.SetIconAlignment(this.edtConvGeoDeg, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtConvGeoDeg.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtConvGeoDeg, ((int)(resources.GetObject("edtConvGeoDeg.IconPadding"))));
			this.edtConvGeoDeg.Name = "edtConvGeoDeg";
			this.edtConvGeoDeg.TextChanged += new System.EventHandler(this.edtConvGeo_TextChanged);
			// 
			// edtConvGeoMin
			// 
			resources.ApplyResources(this.edtConvGeoMin, "edtConvGeoMin");
			this.errorProvider.SetError(this.edtConvGeoMin, resources.GetString("edtConvGeoMin.Error"));
			this.errorProvider.SetIconAlignment(this.edtConvGeoMin, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtConvGeoMin.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtConvGeoMin, ((int)(resources.GetObject("edtConvGeoMin.IconPadding"))));
			this.edtConvGeoMin.Name = "edtConvGeoMin";
			this.edtConvGeoMin.TextChanged += new System.EventHandler(this.edtConvGeo_TextChanged);
			// 
			// edtConvGeoSec
			// 
			resources.ApplyResources(this.edtConvGeoSec, "edtConvGeoSec");
			this.errorProvider.SetError(this.edtConvGeoSec, resources.GetString("edtConvGeoSec.Error"));
			this.errorProvider.SetIconAlignment(this.edtConvGeoSec, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtConvGeoSec.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtConvGeoSec, ((int)(resources.GetObject("edtConvGeoSec.IconPadding"))));
			this.edtConvGeoSec.Name = "edtConvGeoSec";
			this.edtConvGeoSec.TextChanged += new System.EventHandler(this.edtConvGeo_TextChanged);
			// 
			// lblLatConvDeg
			// 
			resources.ApplyResources(this.lblLatConvDeg, "lblLatConvDeg");
			this.errorProvider.SetError(this.lblLatConvDeg, resources.GetString("lblLatConvDeg.Error"));
			this.errorProvider.SetIconAlignment(this.lblLatConvDeg, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblLatConvDeg.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.lblLatConvDeg, ((int)(resources.GetObject("lblLatConvDeg.IconPadding"))));
			this.lblLatConvDeg.Name = "lblLatConvDeg";
			// 
			// lblLatConvMin
			// 
			resources.ApplyResources(this.lblLatConvMin, "lblLatConvMin");
			this.errorProvider.SetError(this.lblLatConvMin, resources.GetString("lblLatConvMin.Error"));
			this.errorProvider.SetIconAlignment(this.lblLatConvMin, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblLatConvMin.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.lblLatConvMin, ((int)(resources.GetObject("lblLatConvMin.IconPadding"))));
			this.lblLatConvMin.Name = "lblLatConvMin";
			// 
			// lblLatConvSec
			// 
			resources.ApplyResources(this.lblLatConvSec, "lblLatConvSec");
			this.errorProvider.SetError(this.lblLatConvSec, resources.GetString("lblLatConvSec.Error"));
			this.errorProvider.SetIconAlignment(this.lblLatConvSec, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblLatConvSec.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.lblLatConvSec, ((int)(resources.GetObject("lblLatConvSec.IconPadding"))));
			this.lblLatConvSec.Name = "lblLatConvSec";
			// 
			// groupBox5
			// 
			resources.ApplyResources(this.groupBox5, "groupBox5");
			this.groupBox5.Controls.Add(this.label8);
			this.groupBox5.Controls.Add(this.label7);
			this.groupBox5.Controls.Add(this.edtConvDec);
			this.groupBox5.Controls.Add(this.lblLatConvDeg);
			this.groupBox5.Controls.Add(this.edtConvGeoDeg);
			this.groupBox5.Controls.Add(this.lblLatConvMin);
			this.groupBox5.Controls.Add(this.lblLatConvSec);
			this.groupBox5.Controls.Add(this.edtConvGeoMin);
			this.groupBox5.Controls.Add(this.edtConvGeoSec);
			this.errorProvider.SetError(this.groupBox5, resources.GetString("groupBox5.Error"));
			this.errorProvider.SetIconAlignment(this.groupBox5, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupBox5.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.groupBox5, ((int)(resources.GetObject("groupBox5.IconPadding"))));
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.TabStop = false;
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.errorProvider.SetError(this.label8, resources.GetString("label8.Error"));
			this.errorProvider.SetIconAlignment(this.label8, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label8.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.label8, ((int)(resources.GetObject("label8.IconPadding"))));
			this.label8.Name = "label8";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.errorProvider.SetError(this.label7, resources.GetString("label7.Error"));
			this.errorProvider.SetIconAlignment(this.label7, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label7.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.label7, ((int)(resources.GetObject("label7.IconPadding"))));
			this.label7.Name = "label7";
			// 
			// edtConvDec
			// 
			resources.ApplyResources(this.edtConvDec, "edtConvDec");
			this.errorProvider.SetError(this.edtConvDec, resources.GetString("edtConvDec.Error"));
			this.errorProvider.SetIconAlignment(this.edtConvDec, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("edtConvDec.IconAlignment"))));
			this.errorProvider.SetIconPadding(this.edtConvDec, ((int)(resources.GetObject("edtConvDec.IconPadding"))));
			this.edtConvDec.Name = "edtConvDec";
			this.edtConvDec.TextChanged += new System.EventHandler(this.edtConvDec_TextChanged);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			resources.ApplyResources(this.errorProvider, "errorProvider");
			// 
			// FrmCalc
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmCalc";
			this.ShowInTaskbar = false;
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
	
			// Set after base.OnLoad, so that Escape during loading falls through to normal key
			// handling.
			loaded = true;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Escape first closes an open combo drop-down. It closes the form only after OnLoad
			// has run.
			if (keyData == Keys.Escape)
			{
				if (this.ActiveControl != null && this.ActiveControl is ComboBox && ((ComboBox)this.ActiveControl).DroppedDown == true)
				{
					((ComboBox)this.ActiveControl).DroppedDown = false;
					return true;
				}
				else if (this.loaded == true)
				{
					this.Close();					
					return true;
				}
			}
			// Any other key, including Escape when neither branch applies, goes to the default
			// handling.
			return base.ProcessCmdKey (ref msg, keyData);
		}

		private void Calculate()
		{
			// Clear first so that a failed parse never leaves an old result showing.
			edtDist.Text = "";
			edtSpeed.Text = "";
			try
			{
				// double.Parse uses the current culture's decimal separator. Incomplete input
				// throws into the empty catch, so distance and speed stay blank.
				double lat1 = double.Parse(edtLat1.Text);
				double lat2 = double.Parse(edtLat2.Text);
				double lon1 = double.Parse(edtLon1.Text);
				double lon2 = double.Parse(edtLon2.Text);
				// rbEllipsoid starts checked in InitializeComponent, so the ellipsoid formula is
				// the default.
				double distance = rbSphere.Checked ? 
					DistanceSphere(lat1, lon1, lat2, lon2, unitLength) : 
					DistanceEllipsoid(lat1, lon1, lat2, lon2, unitLength);
				// If either height box is empty, the ground distance stands alone. Non-numeric
				// text in a height box throws and blanks both results.
				if (edtHeight1.Text != string.Empty && edtHeight2.Text != string.Empty)
				{
					double height1 = double.Parse(edtHeight1.Text);
					double height2 = double.Parse(edtHeight2.Text);
					// Heights are taken in the same length unit as the distance. Both heights must
					// be present; then the height difference is added by Pythagoras.
					double height = height1 > height2 ? height1 - height2 : height2 - height1;
					// Example: a 3 km ground distance and a 4 km height difference give 5 km.
					distance = Math.Sqrt(distance * distance + height * height);
				}
				// The value is written with the culture's default format, which the speed step
				// below parses back.
				edtDist.Text = distance.ToString();
				if (time1.Value != time2.Value)
				{
					// Speed reuses the distance text as displayed. Its unit is the length unit per
					// unitTime. The inequality guard keeps TotalSeconds etc. from being zero.
					edtSpeed.Text = Speed(double.Parse(edtDist.Text), time1.Value, time2.Value, unitTime).ToString();
				}
			}
			catch 
			{
			}
		}

		/// <summary>
		/// Spherical law of cosines: cos c = sin l1·sin l2 + cos l1·cos l2·cos(Δlon). Example: two
		/// points on the equator 1° apart give cos 1°, an arc of 1°, and 111.12 km. Identical
		/// points give sin² + cos² = 1, and so 0. An enum value not matched by the switch leaves
		/// the result in degrees of arc.
		/// </summary>
		public static double DistanceSphere(double l1, double g1, double l2, double g2, UnitsLength unitLength)
		{
			double deltaLon = g2 - g1;
			double ds = Math.Sin(l1*Math.PI/180) * Math.Sin(l2*Math.PI/180) + Math.Cos(l1*Math.PI/180) * Math.Cos(l2*Math.PI/180) * Math.Cos(deltaLon*Math.PI/180);
			// Central angle in degrees. One degree of arc is 60 nautical miles, so 111.12 km = 60
			// × 1.852 and 111120 m follows from that.
			ds = Math.Acos(ds) * 180 / Math.PI;
			switch (unitLength)
			{
				case UnitsLength.NauticalMile : 
					ds = 60 * ds;
					break;
				case UnitsLength.Kilometer :
					ds = 111.12 * ds;
					break;
				case UnitsLength.Meter :
					ds = 111120 * ds;
					break;
				case UnitsLength.Feet :
					ds = 111120 / 0.3048 * ds;
					break;
			}
			return ds;
		}

		public static double ConvDistance(double s, UnitsLength unitLengthFrom, UnitsLength unitLengthTo)
		{
			// When both units are the same, the input is returned untouched and no rounding from
			// the two steps is introduced.
			if (unitLengthFrom == unitLengthTo)
			{
				return s;
			}
			// Converts through metres. Metre has no case, so it passes through unchanged. Example:
			// 1 NM → 1852 m → 1.852 km.
			double x = s;
			switch (unitLengthFrom)
			{
				case UnitsLength.NauticalMile : 
					x *= 1852.0;
					break;
				case UnitsLength.Kilometer :
					x *= 1000.0;
					break;
				case UnitsLength.Feet :
					x *= 0.3048;
					break;
			}
			switch (unitLengthTo)
			{
				case UnitsLength.NauticalMile : 
					x /= 1852.0;
					break;
				case UnitsLength.Kilometer :
					x /= 1000.0;
					break;
				case UnitsLength.Feet :
					x /= 0.3048;
					break;
			}
			return x;
		}

		/// <summary>
		/// Works in metres on a sphere whose radius is a scaled by 1 - e·sin²(mean latitude). The
		/// cosine term equals sin l1·sin l2 + cos l1·cos l2·cos(Δlon), because cos(l1−l2) expands
		/// to cos l1·cos l2 + sin l1·sin l2.
		/// </summary>
		public static double DistanceEllipsoid(double l1, double g1, double l2, double g2, UnitsLength unitLength)
		{
			// a is in metres. At a mean latitude of 0 the radius equals a, and at ±90 it is a·(1 −
			// e).
			double a = 6378137.0;
			double e = 0.0033493;
			double radius = a * (1.0 - e * Math.Pow(Math.Sin((l1 + l2) / 2.0 * Math.PI / 180), 2.0));
			double ds = (Math.Cos((g1 * Math.PI / 180) - (g2 * Math.PI / 180)) - 1.0) * Math.Cos(l1 * Math.PI / 180) * Math.Cos(l2 * Math.PI / 180) 
				+ Math.Cos((l1 * Math.PI / 180) - (l2 * Math.PI / 180));
			// The arc in radians times the radius gives metres. Example: two points on the equator
			// 1° apart give 0.0174533 × 6378137 ≈ 111319.5 m.
			ds = radius * Math.Acos(ds);
			switch (unitLength)
			{
				case UnitsLength.NauticalMile : 
					ds /= 1852.0;
					break;
				case UnitsLength.Kilometer :
					ds /= 1000.0;
					break;
				case UnitsLength.Meter :
					break;
				case UnitsLength.Feet :
					ds /= 0.3048;
					break;
			}
			return ds;
		}
		
		public static double ConvSpeed(double v, UnitsSpeed unitSpeedFrom, UnitsSpeed unitSpeedTo)
		{
			if (unitSpeedFrom == unitSpeedTo)
			{
				return v;
			}
			// Converts through m/s. Example: 10 knots → 5.144 m/s → 18.52 km/h.
			double x = v;
			switch (unitSpeedFrom)
			{
				case UnitsSpeed.Knots : 
					x *= 1852.0;
					x /= 3600;
					break;
				case UnitsSpeed.KilometerPerHour :
					x *= 1000.0;
					x /= 3600;
					break;
				case UnitsSpeed.MeterPerSecond :
					break;
			}
			switch (unitSpeedTo)
			{
				// From m/s back to the target unit. Example: 5.144 m/s × 3600 / 1852 ≈ 10 knots.
				case UnitsSpeed.Knots : 
					x *= 3600;
					x /= 1852.0;
					break;
				case UnitsSpeed.KilometerPerHour :
					x *= 3600;
					x /= 1000.0;
					break;
				case UnitsSpeed.MeterPerSecond :
					break;
			}
			return x;
		}

		/// <summary>
		/// d keeps whatever length unit it came in, so the result is that unit per unitTime.
		/// Calculate skips equal times. Called directly with equal times, the double division gives
		/// Infinity, or NaN when d is 0, rather than an exception.
		/// </summary>
		public static double Speed(double d, DateTime dt1, DateTime dt2, UnitsTime unitTime)
		{
			// Order of the two times does not matter. Example: 30 km over 30 minutes with Hour
			// gives 60.
			TimeSpan ts = dt2 > dt1 ? dt2 - dt1 : dt1 - dt2;
			// An unitTime value not matched by the switch returns 0.
			double speed = 0.0;
			switch (unitTime)
			{
				case UnitsTime.Second : 
					speed = d / ts.TotalSeconds;
					break;
				case UnitsTime.Minute :
					speed = d / ts.TotalMinutes;
					break;
				case UnitsTime.Hour :
					speed = d / ts.TotalHours;
					break;
			}
			return speed;
		}

		public static double Acceleration(double v1, double v2, DateTime dt1, DateTime dt2)
		{
			// As in Speed, the order of the times does not matter. Example: a rise from 0 to 9.81
			// m/s over 1 s gives 1.
			TimeSpan ts = dt2 > dt1 ? dt2 - dt1 : dt1 - dt2;
			// With speeds in m/s the result is in multiples of 9.81 m/s². The sign follows v2 −
			// v1.
			return (v2 - v1) / ts.TotalSeconds / 9.81;
		}

		// Berechnung der Richtung (gegenüber geographisch Nord: 0°=N, 90=O, 180°=S, 270°=W) anhand von Lat1, Long1, Lat2, Long2.
		public static double Direction(double lat1, double lon1, double lat2, double lon2)
		{
			double dir = 0.0;
			double lonDiff = lon2 > lon1 ? lon2 - lon1 : lon1 - lon2;
			double latDiff = lat2 > lat1 ? lat2 - lat1 : lat1 - lat2;
			// The exact zero tests catch due north, south, east and west first. None of the four
			// quadrant tests below would match when a difference is zero. Identical points give 0.
			if (lonDiff == 0)
			{
				dir = lat1 <= lat2 ? 0 : 180;
			}
			else if (latDiff == 0)
			{
				dir = lon1 <= lon2 ? 90 : 270;
			}
			else
			{
				// Treats the degree differences as plane coordinates. The angle is measured from
				// the east-west axis and then mapped into its quadrant; 1° east and 1° north gives
				// 45.
				dir = Math.Acos(lonDiff / Math.Sqrt(lonDiff * lonDiff + latDiff * latDiff)) * 180 / Math.PI;
				// Example: 1° east and 1° south gives 45 from the acos, then lon1 < lon2 and lat1
				// > lat2 map it to 90 + 45 = 135.
				if (lon1 < lon2 && lat1 < lat2)
				{
					dir = 90 - dir;
				}
				if (lon1 < lon2 && lat1 > lat2)
				{
					dir = 90 + dir;
				}
				if (lon1 > lon2 && lat1 > lat2)
				{
					dir = 270 - dir;
				}
				if (lon1 > lon2 && lat1 < lat2)
				{
					dir = 270 + dir;
				}
			}
			return dir;
		}

		/// <summary>
		/// Shared by the TextChanged events of the coordinate and height boxes and the ValueChanged
		/// events of both time pickers.
		/// </summary>
		private void Value_TextChanged(object sender, System.EventArgs e)
		{
			Calculate();
		}

		/// <summary>
		/// Switching the model fires CheckedChanged on both radio buttons, one unchecking and one
		/// checking, so Calculate runs twice.
		/// </summary>
		private void rbSphere_CheckedChanged(object sender, System.EventArgs e)
		{
			Calculate();
		}

		private void rbEllipsoid_CheckedChanged(object sender, System.EventArgs e)
		{
			Calculate();
		}

		/// <summary>
		/// Raised by edtConvGeo_TextChanged while it writes edtConvDec, so this handler does not
		/// convert the result back into degrees, minutes and seconds.
		/// </summary>
		private bool set_edtConvDec = false;
		private void edtConvDec_TextChanged(object sender, System.EventArgs e)
		{
			if (set_edtConvDec)
			{
				return;
			}
			try
			{
				// Error marks from a previous degrees, minutes and seconds entry are removed,
				// because this decimal entry replaces those fields.
				errorProvider.SetError(edtConvGeoDeg, "");
				errorProvider.SetError(edtConvGeoMin, "");
				errorProvider.SetError(edtConvGeoSec, "");
				// Unparsable text throws before the flag is raised. The catch returns, leaving the
				// degrees, minutes and seconds fields as they were, and finally still lowers the
				// flag.
				double decimalDegrees = edtConvDec.Text.Trim().Length == 0 ? 0 : double.Parse(edtConvDec.Text.Trim());
				// Raise the flag so the DMS fields' TextChanged handler ignores these programmatic
				// writes. Otherwise the two converters would keep rewriting each other.
				this.set_edtConvGeo = true;
				// The sign goes in front separately, because the digits come from the absolute value.
				// An empty field counts as 0.
				edtConvGeoDeg.Text = decimalDegrees < 0 ? "-" : "";
				// The format pads to three digits. For example, 5.5 gives "005".
				edtConvGeoDeg.Text += Math.Floor(Math.Abs(decimalDegrees)).ToString("000");
				edtConvGeoMin.Text = (Math.Floor((Math.Abs(decimalDegrees) - Math.Floor(Math.Abs(decimalDegrees))) * 60)).ToString("00");
				// Seconds are the fraction times 3600, mod 60. Example: 12.5125 gives "012", 30
				// (0.5125 × 60 = 30.75, floored) and 45 (1845 mod 60).
				edtConvGeoSec.Text = (Math.Floor((Math.Abs(decimalDegrees) - Math.Floor(Math.Abs(decimalDegrees))) * 3600 % 60)).ToString("00");
			}
			catch
			{
				return;
			}
			finally
			{
				this.set_edtConvGeo = false;
			}
		}

		/// <summary>
		/// Raised by edtConvDec_TextChanged while it writes the three degrees, minutes and seconds
		/// boxes.
		/// </summary>
		private bool set_edtConvGeo = false;
		private void edtConvGeo_TextChanged(object sender, System.EventArgs e)
		{
			if (set_edtConvGeo)
			{
				return;
			}
			try
			{
				errorProvider.SetError(edtConvGeoDeg, "");
				errorProvider.SetError(edtConvGeoMin, "");
				errorProvider.SetError(edtConvGeoSec, "");
				double degrees = edtConvGeoDeg.Text.Trim().Length == 0 ? 0 : double.Parse(edtConvGeoDeg.Text.Trim());
				double minutes = edtConvGeoMin.Text.Trim().Length == 0 ? 0 : double.Parse(edtConvGeoMin.Text.Trim());
				// A failed range check marks the offending box and returns without touching
				// edtConvDec. The finally block still lowers set_edtConvDec.
				if (degrees < -180 || degrees > 180)
				{
					errorProvider.SetError(edtConvGeoDeg, "-180..180");
					return;
				}
				else if (minutes < 0 || minutes > 59)
				{
					errorProvider.SetError(edtConvGeoMin, "0..59");
					return;
				}
				// Seconds are parsed only after degrees and minutes pass their range checks. The
				// maximum is 59, so 59.5 is rejected.
				double seconds = edtConvGeoSec.Text.Trim().Length == 0 ? 0 : double.Parse(edtConvGeoSec.Text.Trim());
				if (seconds < 0 || seconds > 59)
				{
					errorProvider.SetError(edtConvGeoSec, "0..59");
					return;
				}
				// Only the degrees field carries the sign. Example: -12, 30, 45 gives 12 + (1800 +
				// 45) / 3600 = 12.5125, shown as "-12.5125".
				double dd = Math.Abs(degrees) + ((minutes * 60 + seconds) / 3600);
				// The flag is raised before the two writes below, because each write fires
				// edtConvDec's TextChanged event.
				this.set_edtConvDec = true;
				this.edtConvDec.Text = degrees < 0 ? "-" : "";
				this.edtConvDec.Text += dd.ToString();
			}
			catch
			{
				return;
			}
			finally
			{
				// Runs on every exit, including the early returns and the catch, so the decimal
				// field is never left locked against user input.
				this.set_edtConvDec = false;
			}
		}

	}
}
