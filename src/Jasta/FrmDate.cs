/*
 * Shifts every point time in a track by one fixed offset, chosen as the difference between a start
 * and an end date-time that the user picks. Both pairs of pickers open on the first point's time,
 * so the offset starts at zero. The constructor loads the pickers, and the OK click applies the
 * offset to the caller's list in place.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Jasta
{
/// <summary>
/// Summary description for FrmDate.
/// </summary>
public class FrmDate : System.Windows.Forms.Form
{
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.GroupBox groupBox2;
    /// <summary>
    /// Start date-time: the date comes from datePicker1 and the time of day from timePicker1; pair
    /// 2 holds the end.
    /// </summary>
    private System.Windows.Forms.DateTimePicker timePicker1;
    private System.Windows.Forms.DateTimePicker datePicker1;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.DateTimePicker timePicker2;
    private System.Windows.Forms.DateTimePicker datePicker2;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    /// <summary>
    /// The caller's list of GpsPoint objects; the OK handler changes their Time values directly.
    /// </summary>
    private ArrayList arTrack;

    public FrmDate(ArrayList arTrack)
    {
        //
        // Required for Windows Form Designer support
        //
        this.arTrack = arTrack;
        InitializeComponent();
        // With an empty track the pickers keep their default values and OK shifts nothing.
        if (arTrack.Count > 0)
        {
            GpsPoint gpsPoint = arTrack[0] as GpsPoint;
            datePicker1.Value = gpsPoint.Time;
            timePicker1.Value = gpsPoint.Time;
            datePicker2.Value = gpsPoint.Time;
            timePicker2.Value = gpsPoint.Time;
        }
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
    #endregion
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmDate));
        this.btnCancel = new System.Windows.Forms.Button();
        this.btnOK = new System.Windows.Forms.Button();
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.timePicker1 = new System.Windows.Forms.DateTimePicker();
        this.datePicker1 = new System.Windows.Forms.DateTimePicker();
        this.groupBox2 = new System.Windows.Forms.GroupBox();
        this.timePicker2 = new System.Windows.Forms.DateTimePicker();
        this.datePicker2 = new System.Windows.Forms.DateTimePicker();
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.groupBox1.SuspendLayout();
        this.groupBox2.SuspendLayout();
        this.tableLayoutPanel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // btnCancel
        // 
        resources.ApplyResources(this.btnCancel, "btnCancel");
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Name = "btnCancel";
        // 
        // btnOK
        // 
        resources.ApplyResources(this.btnOK, "btnOK");
        this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.btnOK.Name = "btnOK";
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        // 
        // groupBox1
        // 
        resources.ApplyResources(this.groupBox1, "groupBox1");
        this.groupBox1.Controls.Add(this.timePicker1);
        this.groupBox1.Controls.Add(this.datePicker1);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.TabStop = false;
        // 
        // timePicker1
        // 
        resources.ApplyResources(this.timePicker1, "timePicker1");
        this.timePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
        this.timePicker1.Name = "timePicker1";
        this.timePicker1.ShowUpDown = true;
        // 
        // datePicker1
        // 
        resources.ApplyResources(this.datePicker1, "datePicker1");
        this.datePicker1.Name = "datePicker1";
        // 
        // groupBox2
        // 
        resources.ApplyResources(this.groupBox2, "groupBox2");
        this.groupBox2.Controls.Add(this.timePicker2);
        this.groupBox2.Controls.Add(this.datePicker2);
        this.groupBox2.Name = "groupBox2";
        this.groupBox2.TabStop = false;
        // 
        // timePicker2
        // 
        resources.ApplyResources(this.timePicker2, "timePicker2");
        this.timePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Time;
        this.timePicker2.Name = "timePicker2";
        this.timePicker2.ShowUpDown = true;
        // 
        // datePicker2
        // 
        resources.ApplyResources(this.datePicker2, "datePicker2");
        this.datePicker2.Name = "datePicker2";
        // 
        // tableLayoutPanel1
        // 
        resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
        this.tableLayoutPanel1.Controls.Add(this.btnOK, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.btnCancel, 1, 0);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        // 
        // FrmDate
        // 
        resources.ApplyResources(this, "$this");
        this.Controls.Add(this.tableLayoutPanel1);
        this.Controls.Add(this.groupBox2);
        this.Controls.Add(this.groupBox1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FrmDate";
        this.ShowInTaskbar = false;
        this.groupBox1.ResumeLayout(false);
        this.groupBox2.ResumeLayout(false);
        this.tableLayoutPanel1.ResumeLayout(false);
        this.ResumeLayout(false);

    }
    private void btnOK_Click(object sender, System.EventArgs e)
    {
        // Joins a picker's date with the other picker's time of day, e.g. date 3rd and 10:00, end
        // 12:30 on the same day, gives a 2.5 h offset added to every point.
        DateTime startTime = datePicker1.Value.Date + timePicker1.Value.TimeOfDay;
        DateTime endTime = datePicker2.Value.Date + timePicker2.Value.TimeOfDay;
        TimeSpan timeDiv = endTime - startTime;
        if (timeDiv.TotalSeconds != 0.0)
        {
            for (int i = 0; i < arTrack.Count; i++)
            {
                GpsPoint gpsPoint = arTrack[i] as GpsPoint;
                gpsPoint.Time = gpsPoint.Time.Add(timeDiv);
            }
        }
        else
        {
            // A zero offset overrides the OK result that the button set before its Click ran, so
            // the caller sees Cancel.
            DialogResult = DialogResult.Cancel;
        }
    }
}
}
