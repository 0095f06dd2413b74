/*
 * Draws owner-draw progress panels in a status bar as a filled bar with centred text.
 * ProgressPanel holds the minimum, maximum, value and bar colour, and sets its style to owner
 * draw, which makes the bar call OnDrawItem for it. OnDrawItem fills a width proportional to Value
 * / Maximum. Callers change progress through UpdateValue, which repaints the panel only when the
 * filled width changes by at least one pixel.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;


namespace Jasta
{
    public class ProgressStatusBar : StatusBar
    {
        #region Constructor

        public ProgressStatusBar()
        {
            this.SizingGrip = false;
            // Panels, and so the owner-drawn progress panels, are shown only while ShowPanels is
            // true.
            this.ShowPanels = true;
        }
        #endregion Constructor

        #region Drawing
        // Draws a ProgressPanel's bar and its text over it; other panels are drawn by the base class.
        protected override void OnDrawItem(StatusBarDrawItemEventArgs sbdevent)
        {
            // This is an exact type match: a class derived from ProgressPanel fails it and is
            // drawn by the base class.
            if (sbdevent.Panel.GetType() == System.Type.GetType("Jasta.ProgressPanel"))
            {
                ProgressPanel panel = (ProgressPanel)sbdevent.Panel;

                if (panel.Value > panel.Minimum)
                {
                    // The fill width ignores Minimum and is painted from the left of the panel
                    // bounds; e.g. Value 25, Maximum 100 and panel width 200 give 50 pixels.
                    int l = (int)(((float)panel.Value / (float)panel.Maximum) * panel.Width);
                    Rectangle r = sbdevent.Bounds;
                    SolidBrush b = new SolidBrush(panel.ForeColor);
                    r.Width = l;
                    sbdevent.Graphics.FillRectangle(b, r);
                    b.Dispose();
                }
                else
                {
                    // At or below Minimum no bar is drawn; the base call raises the DrawItem event
                    // for the panel.
                    base.OnDrawItem(sbdevent);
                }
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // The text is drawn in black in both cases, centred over the whole panel and on
                // top of the fill.
                sbdevent.Graphics.DrawString(panel.Text, this.Font, Brushes.Black, new Rectangle(sbdevent.Bounds.X, sbdevent.Bounds.Y, sbdevent.Bounds.Width, sbdevent.Bounds.Height), sf);
                return;
            }
            base.OnDrawItem(sbdevent);
        }
        /// <summary>
        /// If the changes exceed the width of the panels divided by maximum, repaint the panel, using DoEvents, so
        /// any other processing is not interrupted.  We are trading visual precision for speed.
        /// </summary>
        /// <param name="progressPanel"></param>
        /// <param name="newValue"></param>
        public void UpdateValue(ProgressPanel progressPanel, int newValue)
        {
            // Pixel widths before and after the change decide whether to repaint. E.g. with
            // Maximum 100 and width 50, going from 10 to 11 stays at 5 pixels, so nothing is
            // redrawn.
            int oldProgress = (int)(((float)progressPanel.Value / (float)progressPanel.Maximum) * progressPanel.Width);
            progressPanel.Value = newValue;
            int newProgress = (int)(((float)progressPanel.Value / (float)progressPanel.Maximum) * progressPanel.Width);
            if (oldProgress != newProgress)
            {
                int panelLeft = 0;
                // The panel's left edge is the sum of the widths of the panels before it. A panel
                // not in this bar gives index -1 and a left of 0.
                for (int i = 0; i < this.Panels.IndexOf(progressPanel); i++)
                {
                    panelLeft += this.Panels[i].Width;
                }
                this.Invalidate(new Rectangle(panelLeft, 0, progressPanel.Width, this.Height));
                // DoEvents processes pending messages, including the paint just requested, so the
                // bar updates during a long operation on the UI thread.
                System.Windows.Forms.Application.DoEvents();
            }
        }
        #endregion
    }
    /// <summary>
    /// Represents a StatusBarPanel suitable for hosting within a ProgressStatusbar.
    /// </summary>
    public class ProgressPanel : StatusBarPanel
    {
        #region Fields
        private int m_Minimum;
        private int m_Maximum = 100;
        private int m_Value;
        private Color m_Color;
        private const StatusBarPanelStyle styleDefault = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;

        public ProgressPanel()
            : base()
        {
            // Owner-draw style is what routes this panel's painting through
            // ProgressStatusBar.OnDrawItem.
            Style = styleDefault;
            m_Color = Color.LightSkyBlue;
        }
        #endregion Fields

        #region Properties
        /// <summary> 
        /// Minimum Value.
        /// </summary>
        [Category("Progress"), Description("Minimum"), DefaultValue(0)]
        public int Minimum
        {
            get
            {
                return m_Minimum;
            }
            set
            {
                m_Minimum = value;
            }
        }

        /// <summary> 
        /// Maximum Value.
        /// </summary>
        [Category("Progress"), Description("Maximum"), DefaultValue(100)]
        public int Maximum
        {
            get
            {
                return m_Maximum;
            }
            set
            {
                m_Maximum = value;
            }
        }

        /// <summary> 
        /// Gets or sets the progressbar's current value
        /// </summary>
        [Category("Progress"), Description("Value"), DefaultValue(0)]
        public int Value
        {
            get
            {
                return m_Value;
            }
            // Setting Value directly does not repaint; UpdateValue does.
            set
            {
                m_Value = value;
            }
        }

        /// <summary>
        /// Colour of the filled part; its default matches the LightSkyBlue set in the constructor.
        /// </summary>
        [Category("Progress"), Description("Progressbar color"), DefaultValue(typeof(Color), "LightSkyBlue")]
        public Color ForeColor
        {
            get
            {
                return m_Color;
            }
            set
            {
                m_Color = value;
            }
        }
        #endregion Properties
    }

}
