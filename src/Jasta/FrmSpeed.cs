/*
 * Shows a speed analysis dialog for a GPS track passed in as an ArrayList of GpsPoint objects. The
 * constructor builds the dialog, then LoadStatistics fills the best-run table and a list of
 * distinct speeds, fastest first. It also fills slSpeeds, a sorted speed-to-point-index map that
 * later code uses to turn a list row back into a track index. UpdateStatisticsForSelection runs
 * once at startup and again on every speed-list selection change. It shows how much distance and
 * time the track spent at or above the selected speed, plus the average speed over that part.
 * SelectedTrackIndex exposes the chosen point's index, and double-clicking a speed row clicks OK.
 */
using System;
using System.Text;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Resources;
using System.Xml.Serialization;

using Shared.Tools.ListView;

namespace Jasta
{
    public class FrmSpeed : System.Windows.Forms.Form
    {
        // controls
        private System.Windows.Forms.ListView lvSpeed;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox edtTimespan;
        private System.Windows.Forms.TextBox edtDistance;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ColumnHeader chRunNr;
        private System.Windows.Forms.ColumnHeader chRunSpeed;
        private System.Windows.Forms.ListView lvRun;
        private System.Windows.Forms.ColumnHeader chRunPoint;

        // track info
        private System.Collections.ArrayList arTrack;
        private System.Windows.Forms.ColumnHeader chSpeed;
        private System.Windows.Forms.ColumnHeader chTime;
        private System.Windows.Forms.ColumnHeader chDirection;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Panel panelPropertyGrid;
        private System.Windows.Forms.Label lblDistance;
        private System.Windows.Forms.Label lblTimespan;
        private System.Windows.Forms.Label lblAvgSpeed;
        private System.Windows.Forms.TextBox edtAvgSpeed;

        // statistics
        private System.Collections.SortedList slSpeeds = new SortedList();

        /// <summary>
        /// Set by OnLoad; ProcessCmdKey only closes the form on Escape once this is true.
        /// </summary>
        protected bool loaded = false;

        /// <summary>
        /// Created in code and placed on tabPage2 by the constructor, where it takes the place of
        /// panelPropertyGrid.
        /// </summary>
        private PropertyGrid propertyGridFile = new PropertyGrid();

        /// <summary>
        /// Hold the label texts from the resources as composite format strings: {0} receives the
        /// selected speed and {1} the speed unit. They must be captured before
        /// UpdateStatisticsForSelection first overwrites the labels.
        /// </summary>
        string lblDistanceFmt = string.Empty;
        string lblTimespanFmt = string.Empty;
        string lblAvgSpeedFmt = string.Empty;

        /// <summary>
        /// The track is a list of GpsPoint objects in time order. The run and speed lists are
        /// computed once here; the totals below them follow the selected speed.
        /// </summary>
        public FrmSpeed(System.Collections.ArrayList arTrack, GpxFileInfo fileInfo)
        {
            // The grid copies the placeholder panel's size, location and anchor before the panel
            // is removed, so it takes the same spot in tabPage2.
            InitializeComponent();

            propertyGridFile.Size = new Size(panelPropertyGrid.Size.Width, panelPropertyGrid.Size.Height);
            propertyGridFile.Location = new Point(panelPropertyGrid.Location.X, panelPropertyGrid.Location.Y);
            propertyGridFile.Anchor = panelPropertyGrid.Anchor;

            tabPage2.Controls.Remove(panelPropertyGrid);
            tabPage2.Controls.Add(propertyGridFile);

            // This must run before UpdateStatisticsForSelection, which replaces the label texts
            // with formatted results.
            lblDistanceFmt = lblDistance.Text;
            lblTimespanFmt = lblTimespan.Text;
            lblAvgSpeedFmt = lblAvgSpeed.Text;

            // The wait cursor covers the full scan of the track in LoadStatistics and is restored
            // afterwards.
            Cursor oldC = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            // set column headers
            chSpeed.Text += " [" + JastaSettings.ToString(FrmMain.Settings.UnitSpeed) + "]";
            chRunSpeed.Text += " [" + JastaSettings.ToString(FrmMain.Settings.UnitSpeed) + "]";

            // arTrack must be set before LoadStatistics, which walks it and fills slSpeeds.
            this.arTrack = arTrack;


            propertyGridFile.SelectedObject = new GpxFileInfo.GpxFileInfoDisplay(fileInfo);

            // UpdateStatisticsForSelection reads slSpeeds, so LoadStatistics must run first; with
            // nothing selected yet, it shows the totals for the whole track.
            LoadStatistics();
            UpdateStatisticsForSelection();

            Cursor.Current = oldC;
        }

        /// <summary>
        /// Returns the track index behind the current row of the visible tab, or -1 if that tab has
        /// no selection. Index 0 is tabPage1 with lvSpeed and index 1 is tabPage3 with lvRun,
        /// because the tabs are added in that order. The property grid tab always yields -1.
        /// lvSpeed lists slSpeeds in reverse, so row r maps to slSpeeds index Count-1-r. For
        /// example, with 5 distinct speeds, row 0 is slSpeeds entry 4, the highest speed.
        /// </summary>
        public int SelectedTrackIndex
        {
            get
            {
                switch (tabControl1.SelectedIndex)
                {
                    case 0:
                        if (lvSpeed.SelectedItems.Count > 0)
                        {
                            return int.Parse(slSpeeds.GetByIndex((slSpeeds.Count - 1) - lvSpeed.SelectedItems[0].Index).ToString());
                        }
                        break;

                    case 1:
                        if (lvRun.SelectedItems.Count > 0)
                        {
                            // lvRun stores the start point of each best run as text in the
                            // chRunPoint column, so it is read back from there.
                            return int.Parse(lvRun.SelectedItems[0].SubItems[chRunPoint.Index].Text);
                        }
                        break;

                }
                return -1;
            }
        }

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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSpeed));
            this.lvSpeed = new System.Windows.Forms.ListView();
            this.chSpeed = new System.Windows.Forms.ColumnHeader();
            this.chTime = new System.Windows.Forms.ColumnHeader();
            this.chDirection = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.edtDistance = new System.Windows.Forms.TextBox();
            this.lblDistance = new System.Windows.Forms.Label();
            this.edtTimespan = new System.Windows.Forms.TextBox();
            this.lblTimespan = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.lblAvgSpeed = new System.Windows.Forms.Label();
            this.edtAvgSpeed = new System.Windows.Forms.TextBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.lvRun = new System.Windows.Forms.ListView();
            this.chRunNr = new System.Windows.Forms.ColumnHeader();
            this.chRunSpeed = new System.Windows.Forms.ColumnHeader();
            this.chRunPoint = new System.Windows.Forms.ColumnHeader();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.panelPropertyGrid = new System.Windows.Forms.Panel();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvSpeed
            // 
            resources.ApplyResources(this.lvSpeed, "lvSpeed");
            this.lvSpeed.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chSpeed,
            this.chTime,
            this.chDirection});
            this.lvSpeed.FullRowSelect = true;
            this.lvSpeed.Name = "lvSpeed";
            this.lvSpeed.UseCompatibleStateImageBehavior = false;
            this.lvSpeed.View = System.Windows.Forms.View.Details;
            this.lvSpeed.SelectedIndexChanged += new System.EventHandler(this.lvSpeed_SelectedIndexChanged);
            this.lvSpeed.DoubleClick += new System.EventHandler(this.lvSpeed_DoubleClick);
            // 
            // chSpeed
            // 
            resources.ApplyResources(this.chSpeed, "chSpeed");
            // 
            // chTime
            // 
            resources.ApplyResources(this.chTime, "chTime");
            // 
            // chDirection
            // 
            resources.ApplyResources(this.chDirection, "chDirection");
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            // 
            // edtDistance
            // 
            resources.ApplyResources(this.edtDistance, "edtDistance");
            this.edtDistance.Name = "edtDistance";
            this.edtDistance.ReadOnly = true;
            // 
            // lblDistance
            // 
            resources.ApplyResources(this.lblDistance, "lblDistance");
            this.lblDistance.Name = "lblDistance";
            // 
            // edtTimespan
            // 
            resources.ApplyResources(this.edtTimespan, "edtTimespan");
            this.edtTimespan.Name = "edtTimespan";
            this.edtTimespan.ReadOnly = true;
            // 
            // lblTimespan
            // 
            resources.ApplyResources(this.lblTimespan, "lblTimespan");
            this.lblTimespan.Name = "lblTimespan";
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.lblAvgSpeed);
            this.tabPage1.Controls.Add(this.edtAvgSpeed);
            this.tabPage1.Controls.Add(this.lblDistance);
            this.tabPage1.Controls.Add(this.lblTimespan);
            this.tabPage1.Controls.Add(this.edtTimespan);
            this.tabPage1.Controls.Add(this.edtDistance);
            this.tabPage1.Controls.Add(this.lvSpeed);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            // 
            // lblAvgSpeed
            // 
            resources.ApplyResources(this.lblAvgSpeed, "lblAvgSpeed");
            this.lblAvgSpeed.Name = "lblAvgSpeed";
            // 
            // edtAvgSpeed
            // 
            resources.ApplyResources(this.edtAvgSpeed, "edtAvgSpeed");
            this.edtAvgSpeed.Name = "edtAvgSpeed";
            this.edtAvgSpeed.ReadOnly = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.lvRun);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            // 
            // lvRun
            // 
            resources.ApplyResources(this.lvRun, "lvRun");
            this.lvRun.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chRunNr,
            this.chRunSpeed,
            this.chRunPoint});
            this.lvRun.MultiSelect = false;
            this.lvRun.Name = "lvRun";
            this.lvRun.UseCompatibleStateImageBehavior = false;
            this.lvRun.View = System.Windows.Forms.View.Details;
            // 
            // chRunNr
            // 
            resources.ApplyResources(this.chRunNr, "chRunNr");
            // 
            // chRunSpeed
            // 
            resources.ApplyResources(this.chRunSpeed, "chRunSpeed");
            // 
            // chRunPoint
            // 
            resources.ApplyResources(this.chRunPoint, "chRunPoint");
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.panelPropertyGrid);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            // 
            // panelPropertyGrid
            // 
            resources.ApplyResources(this.panelPropertyGrid, "panelPropertyGrid");
            this.panelPropertyGrid.Name = "panelPropertyGrid";
            // 
            // FrmSpeed
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSpeed";
            this.ShowInTaskbar = false;
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Marks the form as loaded only after the base class has raised the Load event.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            loaded = true;
        }


        /// <summary>
        /// Walks the track once, keeping twelve sliding windows (five time spans and seven
        /// distances) that each find the fastest stretch for one threshold. The results fill lvRun.
        /// The same pass records each distinct speed in slSpeeds, which then fills lvSpeed from
        /// fastest to slowest. Results depend on arTrack being in time order with DistanceTrack not
        /// decreasing.
        /// </summary>
        protected void LoadStatistics()
        {
            // fill RUN logger

            lvRun.Items.Clear();
            // Best speed found so far for each threshold; it stays 0.0 if no pair of points ever
            // reaches that threshold.
            double iSpeed2SecMax = 0.0;
            double iSpeed5SecMax = 0.0;
            double iSpeed10SecMax = 0.0;
            double iSpeed30SecMax = 0.0;
            double iSpeed60SecMax = 0.0;
            double iSpeed50MeterMax = 0.0;
            double iSpeed100MeterMax = 0.0;
            double iSpeed250MeterMax = 0.0;
            double iSpeed500MeterMax = 0.0;
            double iSpeed1000MeterMax = 0.0;
            double iSpeed0_5NmMax = 0.0;
            double iSpeed1NmMax = 0.0;

            // Index of the start point of the best run for each threshold; it stays 0 when no run
            // was found.
            int iRun2SecMax = 0;
            int iRun5SecMax = 0;
            int iRun10SecMax = 0;
            int iRun30SecMax = 0;
            int iRun60SecMax = 0;
            int iRun50MeterMax = 0;
            int iRun100MeterMax = 0;
            int iRun250MeterMax = 0;
            int iRun500MeterMax = 0;
            int iRun1000MeterMax = 0;
            int iRun0_5NmMax = 0;
            int iRun1NmMax = 0;

            // Window start pointer for each threshold; it only moves forward, so the whole scan is
            // linear in the track length.
            int iRun2SecChk = 0;
            int iRun5SecChk = 0;
            int iRun10SecChk = 0;
            int iRun30SecChk = 0;
            int iRun60SecChk = 0;
            int iRun50MeterChk = 0;
            int iRun100MeterChk = 0;
            int iRun250MeterChk = 0;
            int iRun500MeterChk = 0;
            int iRun1000MeterChk = 0;
            int iRun0_5NmChk = 0;
            int iRun1NmChk = 0;

            // main loop, calc max speed
            for (int i = 0; i < arTrack.Count; i++)
            {
                GpsPoint actPoint = arTrack[i] as GpsPoint;

                // The fixed-width format makes the string order of the SortedList keys match
                // numeric order for non-negative speeds up to ten integer digits. For example, 3.5
                // becomes "0000000003.500000000", which sorts before "0000000012.000000000".
                string speed = actPoint.Speed.ToString("0000000000.000000000");

                // For duplicate speeds, only the first point with that speed is kept, so each
                // speed appears once in lvSpeed.
                if (slSpeeds.ContainsKey(speed) == false)
                {
                    // The value is the point index as a string; readers get it back with
                    // int.Parse.
                    slSpeeds.Add(speed, i.ToString());
                }

                // check 2 second run ...
                if (i > 0)
                {
                    GpsPoint checkPoint = null;
                    double speed_ = 0.0;

                    // check 2 second run
                    checkPoint = arTrack[iRun2SecChk] as GpsPoint;
                    // For each start point, only the first end point that lies at least 2 s later
                    // is measured; after that the start moves on. For example, with points at 0,
                    // 1, 2 and 3 s, i=2 measures 0→2 and moves the start to 1, and i=3 measures
                    // 1→3. The loop stops by itself when the start reaches i, because the time
                    // difference there is zero.
                    while ((actPoint.Time - checkPoint.Time).TotalSeconds >= 2.0)
                    {
                        // The speed is the distance along the track between the two points over
                        // their time difference, in the time unit from the settings.
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed2SecMax)
                        {
                            iSpeed2SecMax = speed_;
                            iRun2SecMax = iRun2SecChk;
                        }
                        // The start is advanced whether or not this window beat the maximum, so
                        // each start point is measured once per threshold.
                        iRun2SecChk++;
                        checkPoint = arTrack[iRun2SecChk] as GpsPoint;
                    }

                    // check 5 second run
                    checkPoint = arTrack[iRun5SecChk] as GpsPoint;
                    while ((actPoint.Time - checkPoint.Time).TotalSeconds >= 5.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed5SecMax)
                        {
                            iSpeed5SecMax = speed_;
                            iRun5SecMax = iRun5SecChk;
                        }
                        iRun5SecChk++;
                        checkPoint = arTrack[iRun5SecChk] as GpsPoint;
                    }

                    // check 10 second run
                    checkPoint = arTrack[iRun10SecChk] as GpsPoint;
                    while ((actPoint.Time - checkPoint.Time).TotalSeconds >= 10.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed10SecMax)
                        {
                            iSpeed10SecMax = speed_;
                            iRun10SecMax = iRun10SecChk;
                        }
                        iRun10SecChk++;
                        checkPoint = arTrack[iRun10SecChk] as GpsPoint;
                    }

                    // check 30 second run
                    checkPoint = arTrack[iRun30SecChk] as GpsPoint;
                    while ((actPoint.Time - checkPoint.Time).TotalSeconds >= 30.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed30SecMax)
                        {
                            iSpeed30SecMax = speed_;
                            iRun30SecMax = iRun30SecChk;
                        }
                        iRun30SecChk++;
                        checkPoint = arTrack[iRun30SecChk] as GpsPoint;
                    }

                    // check 60 second run
                    checkPoint = arTrack[iRun60SecChk] as GpsPoint;
                    while ((actPoint.Time - checkPoint.Time).TotalSeconds >= 60.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed60SecMax)
                        {
                            iSpeed60SecMax = speed_;
                            iRun60SecMax = iRun60SecChk;
                        }
                        iRun60SecChk++;
                        checkPoint = arTrack[iRun60SecChk] as GpsPoint;
                    }

                    // check 50 Meter run
                    checkPoint = arTrack[iRun50MeterChk] as GpsPoint;
                    // Distance windows work like the time windows, but the track distance between
                    // the points is first converted from the configured length unit to metres
                    // before it is compared with the threshold.
                    while (FrmCalc.ConvDistance(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                        FrmMain.Settings.UnitLength, UnitsLength.Meter) >= 50.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed50MeterMax)
                        {
                            iSpeed50MeterMax = speed_;
                            iRun50MeterMax = iRun50MeterChk;
                        }
                        iRun50MeterChk++;
                        checkPoint = arTrack[iRun50MeterChk] as GpsPoint;
                    }

                    // check 100 Meter run
                    checkPoint = arTrack[iRun100MeterChk] as GpsPoint;
                    while (FrmCalc.ConvDistance(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                        FrmMain.Settings.UnitLength, UnitsLength.Meter) >= 100.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed100MeterMax)
                        {
                            iSpeed100MeterMax = speed_;
                            iRun100MeterMax = iRun100MeterChk;
                        }
                        iRun100MeterChk++;
                        checkPoint = arTrack[iRun100MeterChk] as GpsPoint;
                    }

                    // check 250 Meter run
                    checkPoint = arTrack[iRun250MeterChk] as GpsPoint;
                    while (FrmCalc.ConvDistance(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                        FrmMain.Settings.UnitLength, UnitsLength.Meter) >= 250.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed250MeterMax)
                        {
                            iSpeed250MeterMax = speed_;
                            iRun250MeterMax = iRun250MeterChk;
                        }
                        iRun250MeterChk++;
                        checkPoint = arTrack[iRun250MeterChk] as GpsPoint;
                    }

                    // check 500 Meter run
                    checkPoint = arTrack[iRun500MeterChk] as GpsPoint;
                    while (FrmCalc.ConvDistance(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                        FrmMain.Settings.UnitLength, UnitsLength.Meter) >= 500.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed500MeterMax)
                        {
                            iSpeed500MeterMax = speed_;
                            iRun500MeterMax = iRun500MeterChk;
                        }
                        iRun500MeterChk++;
                        checkPoint = arTrack[iRun500MeterChk] as GpsPoint;
                    }

                    // check 1000 Meter run
                    checkPoint = arTrack[iRun1000MeterChk] as GpsPoint;
                    while (FrmCalc.ConvDistance(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                        FrmMain.Settings.UnitLength, UnitsLength.Meter) >= 1000.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed1000MeterMax)
                        {
                            iSpeed1000MeterMax = speed_;
                            iRun1000MeterMax = iRun1000MeterChk;
                        }
                        iRun1000MeterChk++;
                        checkPoint = arTrack[iRun1000MeterChk] as GpsPoint;
                    }

                    // check 0.5 Nm run
                    checkPoint = arTrack[iRun0_5NmChk] as GpsPoint;
                    // The two nautical-mile windows convert the distance difference to nautical
                    // miles instead of metres.
                    while (FrmCalc.ConvDistance(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                        FrmMain.Settings.UnitLength, UnitsLength.NauticalMile) >= 0.5)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed0_5NmMax)
                        {
                            iSpeed0_5NmMax = speed_;
                            iRun0_5NmMax = iRun0_5NmChk;
                        }
                        iRun0_5NmChk++;
                        checkPoint = arTrack[iRun0_5NmChk] as GpsPoint;
                    }

                    // check 1 Nm run
                    checkPoint = arTrack[iRun1NmChk] as GpsPoint;
                    while (FrmCalc.ConvDistance(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                        FrmMain.Settings.UnitLength, UnitsLength.NauticalMile) >= 1.0)
                    {
                        speed_ = FrmCalc.Speed(actPoint.DistanceTrack - checkPoint.DistanceTrack,
                            checkPoint.Time, actPoint.Time, FrmMain.Settings.UnitTime);
                        if (speed_ > iSpeed1NmMax)
                        {
                            iSpeed1NmMax = speed_;
                            iRun1NmMax = iRun1NmChk;
                        }
                        iRun1NmChk++;
                        checkPoint = arTrack[iRun1NmChk] as GpsPoint;
                    }

                }
            }

            // load resource manager
            ResourceManager mngr = new ResourceManager(GetType().Namespace + ".strings",
            Assembly.GetExecutingAssembly());

            // fill list control
            ListViewItem item1 = lvRun.Items.Add(mngr.GetString("RUN_2SEC"));
            item1.SubItems.Add(iSpeed2SecMax.ToString("0.00"));
            item1.SubItems.Add(iRun2SecMax.ToString());

            ListViewItem item2 = lvRun.Items.Add(mngr.GetString("RUN_5SEC"));
            item2.SubItems.Add(iSpeed5SecMax.ToString("0.00"));
            item2.SubItems.Add(iRun5SecMax.ToString());

            ListViewItem item3 = lvRun.Items.Add(mngr.GetString("RUN_10SEC"));
            item3.SubItems.Add(iSpeed10SecMax.ToString("0.00"));
            item3.SubItems.Add(iRun10SecMax.ToString());

            ListViewItem item4 = lvRun.Items.Add(mngr.GetString("RUN_30SEC"));
            item4.SubItems.Add(iSpeed30SecMax.ToString("0.00"));
            item4.SubItems.Add(iRun30SecMax.ToString());

            ListViewItem item5 = lvRun.Items.Add(mngr.GetString("RUN_60SEC"));
            item5.SubItems.Add(iSpeed60SecMax.ToString("0.00"));
            item5.SubItems.Add(iRun60SecMax.ToString());

            ListViewItem item6 = lvRun.Items.Add(mngr.GetString("RUN_50M"));
            item6.SubItems.Add(iSpeed50MeterMax.ToString("0.00"));
            item6.SubItems.Add(iRun50MeterMax.ToString());

            ListViewItem item7 = lvRun.Items.Add(mngr.GetString("RUN_100M"));
            item7.SubItems.Add(iSpeed100MeterMax.ToString("0.00"));
            item7.SubItems.Add(iRun100MeterMax.ToString());

            ListViewItem item8 = lvRun.Items.Add(mngr.GetString("RUN_250M"));
            item8.SubItems.Add(iSpeed250MeterMax.ToString("0.00"));
            item8.SubItems.Add(iRun250MeterMax.ToString());

            ListViewItem item9 = lvRun.Items.Add(mngr.GetString("RUN_500M"));
            item9.SubItems.Add(iSpeed500MeterMax.ToString("0.00"));
            item9.SubItems.Add(iRun500MeterMax.ToString());

            ListViewItem item10 = lvRun.Items.Add(mngr.GetString("RUN_1000M"));
            item10.SubItems.Add(iSpeed1000MeterMax.ToString("0.00"));
            item10.SubItems.Add(iRun1000MeterMax.ToString());

            ListViewItem item11 = lvRun.Items.Add(mngr.GetString("RUN_05NM"));
            item11.SubItems.Add(iSpeed0_5NmMax.ToString("0.00"));
            item11.SubItems.Add(iRun0_5NmMax.ToString());

            ListViewItem item12 = lvRun.Items.Add(mngr.GetString("RUN_1NM"));
            item12.SubItems.Add(iSpeed1NmMax.ToString("0.00"));
            item12.SubItems.Add(iRun1NmMax.ToString());


            // fill SPEED logger
            lvSpeed.Items.Clear();
            GpsPoint firstTrackPoint = null;
            // The first point is the reference for the Timespan time format; the check guards an
            // empty track.
            if (arTrack.Count > 0)
                firstTrackPoint = arTrack[0] as GpsPoint;

            // Walking slSpeeds backwards puts the fastest speed in row 0; SelectedTrackIndex and
            // UpdateStatisticsForSelection depend on this reversed order.
            for (int i = slSpeeds.Count - 1; i >= 0; i--)
            {
                GpsPoint actPoint = arTrack[int.Parse(slSpeeds.GetByIndex(i).ToString())] as GpsPoint;
                // The item's text is subitem 0, and the two empty subitems added here make the
                // time and direction columns, so the indexes 0 to 2 below exist.
                ListViewItem lvi = lvSpeed.Items.Add("");
                lvi.SubItems.Add("");
                lvi.SubItems.Add("");
                lvi.SubItems[0].Text = actPoint.Speed.ToString("0.00");
                lvi.SubItems[1].Text = actPoint.Time.ToString();
                switch (FrmMain.Settings.TimeFormat)
                {
                    case TimeFormats.Time:
                        lvi.SubItems[1].Text = actPoint.Time.ToString("T");
                        break;

                    // Shows the time elapsed since the first track point instead of the clock
                    // time, for example 00:12:30 for a point 12.5 minutes into the track.
                    case TimeFormats.Timespan:
                        System.TimeSpan span = new System.TimeSpan(0);
                        if (firstTrackPoint != null)
                            span = new System.TimeSpan(actPoint.Time.Ticks - firstTrackPoint.Time.Ticks);
                        lvi.SubItems[1].Text = span.ToString();
                        break;

                    default:
                        lvi.SubItems[1].Text = actPoint.Time.ToString();
                        break;
                }

                lvi.SubItems[2].Text = actPoint.Direction.ToString("000");




            }



        }

        /// <summary>
        /// Escape first closes an open combo box drop-down and consumes the key. Otherwise it
        /// closes the dialog, but only after OnLoad has run; before that, the key goes to the base
        /// handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {

            switch (keyData)
            {
                case Keys.Escape:
                    if (this.ActiveControl != null && this.ActiveControl is ComboBox)
                    {
                        if (((ComboBox)this.ActiveControl).DroppedDown == true)
                        {
                            ((ComboBox)this.ActiveControl).DroppedDown = false;
                            return true;
                        }
                    }
                    if (loaded == true)
                    {
                        Close();
                        return true;
                    }
                    break;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// btnOK has DialogResult OK, so clicking it ends the dialog with OK. The caller can then
        /// read SelectedTrackIndex for the double-clicked row.
        /// </summary>
        private void lvSpeed_DoubleClick(object sender, System.EventArgs e)
        {
            if (lvSpeed.SelectedItems.Count == 1)
            {
                btnOK.PerformClick();
            }
        }

        /// <summary>
        /// Resets the three labels and boxes, then, for a non-empty track, sums how much distance
        /// and time was spent at or above the selected speed. These sums are shown against the
        /// track totals and as an average speed.
        /// </summary>
        private void UpdateStatisticsForSelection()
        {
            // Until results are available, each label shows the selected speed as 0 with the
            // configured speed unit.
            lblDistance.Text = String.Format(lblDistanceFmt, 0, JastaSettings.ToString(FrmMain.Settings.UnitSpeed));
            edtDistance.Text = "";

            lblTimespan.Text = String.Format(lblTimespanFmt, 0, JastaSettings.ToString(FrmMain.Settings.UnitSpeed));
            edtTimespan.Text = "";

            lblAvgSpeed.Text = String.Format(lblAvgSpeedFmt, 0, JastaSettings.ToString(FrmMain.Settings.UnitSpeed));
            edtAvgSpeed.Text = "";


            if (arTrack.Count > 0)
            {

                double fSpeed = 0.0;

                double iSelectedDist = 0.0;
                double iTotalDist = 0.0;
                long iSelectedTimespan = 0;
                long iTotalTimespan = 0;

                GpsPoint firstTP = arTrack[0] as GpsPoint;
                GpsPoint lastTP = arTrack[arTrack.Count - 1] as GpsPoint;

                if (lvSpeed.SelectedItems.Count > 0)
                {

                    // Maps the list row back to a track index through the reversed slSpeeds order,
                    // the same way SelectedTrackIndex does.
                    int i = int.Parse(slSpeeds.GetByIndex((slSpeeds.Count - 1) - lvSpeed.SelectedItems[0].Index).ToString());
                    GpsPoint actPoint = arTrack[i] as GpsPoint;
                    fSpeed = actPoint.Speed;


                    // Each point's DeltaT and DeltaS count toward the totals; they count toward
                    // the selection only when the point's speed is at or above the selected speed.
                    // For example, with speeds 3, 5 and 7 and DeltaS 10, 20 and 30, selecting 5
                    // gives 50 of 60, or 83.33%.
                    for (i = 0; i < arTrack.Count; i++)
                    {
                        actPoint = arTrack[i] as GpsPoint;

                        iTotalTimespan += actPoint.DeltaT.Ticks;
                        iTotalDist += actPoint.DeltaS;

                        if (actPoint.Speed >= fSpeed)
                        {
                            // timespan
                            iSelectedTimespan += actPoint.DeltaT.Ticks;

                            // wegstrecke
                            iSelectedDist += actPoint.DeltaS;
                        }
                    }


                }

                // This branch covers both no selection and a selected speed of zero. It uses the
                // distance at the last point and the time between the first and last point, so the
                // percentages show 100% of the whole track.
                if (fSpeed <= 0.0)
                {
                    iSelectedDist = iTotalDist = lastTP.DistanceTrack;
                    iSelectedTimespan = iTotalTimespan = lastTP.Time.Ticks - firstTP.Time.Ticks;
                }

                // The selected time is summed as ticks and turned into a TimeSpan for display and
                // for the average speed.
                System.TimeSpan timespanSelected = new System.TimeSpan(iSelectedTimespan);

                lblDistance.Text = String.Format(lblDistanceFmt, fSpeed, JastaSettings.ToString(FrmMain.Settings.UnitSpeed));
                // Distance has four decimals in the configured length unit, followed by its share
                // of the total distance in percent.
                edtDistance.Text = String.Format("{0:0.0000} {1} [{2:0.00}%]",
                    iSelectedDist, JastaSettings.ToString(FrmMain.Settings.UnitLength), iSelectedDist * 100.0 / iTotalDist);

                lblTimespan.Text = String.Format(lblTimespanFmt, fSpeed, JastaSettings.ToString(FrmMain.Settings.UnitSpeed));
                edtTimespan.Text = String.Format("{0} [{1:0.00}%]", timespanSelected.ToString(), iSelectedTimespan * 100.0 / iTotalTimespan);

                lblAvgSpeed.Text = String.Format(lblAvgSpeedFmt, fSpeed, JastaSettings.ToString(FrmMain.Settings.UnitSpeed));
                // speed is calculated in m/s here and converted to jasta speed setting
                double avgSpeedMeterPerSecond = FrmCalc.ConvDistance(iSelectedDist,
                    FrmMain.Settings.UnitLength, UnitsLength.Meter) / timespanSelected.TotalSeconds;
                double avgSpeedConverted = FrmCalc.ConvSpeed(avgSpeedMeterPerSecond, UnitsSpeed.MeterPerSecond, FrmMain.Settings.UnitSpeed);
                edtAvgSpeed.Text = String.Format("{0:0.0000} {1}",
                     avgSpeedConverted, JastaSettings.ToString(FrmMain.Settings.UnitSpeed));
            }

        }

        /// <summary>
        /// Every change in the speed list's selection recomputes the totals, including when the
        /// selection is cleared, which shows the whole-track totals again.
        /// </summary>
        private void lvSpeed_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateStatisticsForSelection();
        }

    }
}
