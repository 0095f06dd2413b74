/*
 * A list view that shows a speed bar in one column of each visible row by laying a real
 * ProgressBar control over that cell, together with GpsPoint, the record for one track point. Bars
 * are created lazily and kept in each row's Tag, sized from the cell rectangle, and removed from
 * the control when their row scrolls out of view. WndProc watches resizing, scrolling, the mouse
 * wheel and header and item notifications, and when the layout has moved it posts one private
 * message, so the bars are repositioned after the current message is done. Painting also
 * repositions them unless SuppressUpdateOnPaint is set. The nested ColumnHeaderControl attaches to
 * the native header to read column rectangles.
 */
namespace Jasta {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;


    /// <summary>
    /// Expects Parent to be FrmMain, which supplies MaxSpeed, and expects the speed text in column
    /// 6 and the bar in column 7.
    /// </summary>
    internal class ListViewPoints : ListView {
        [StructLayout(LayoutKind.Sequential)]

        public struct RECT {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public override string ToString() {
                return String.Format("X={0} Y={1} Width={2} Height={3}", left, top, right - left, bottom - top);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT {
            public Int32 x;
            public Int32 y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NMLISTVIEW {
            public NMHDR hdr;
            public Int32 iItem;
            public Int32 iSubItem;
            public UInt32 uNewState;
            public UInt32 uOldState;
            public UInt32 uChanged;
            public POINT ptAction;
            public IntPtr lParam;
        }

        /// <summary>
        /// Integer-lParam overload, used for LVM_GETHEADER.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, Int32 wParam, Int32 lParam);

        /// <summary>
        /// Overload that passes a RECT by reference so that HDM_GETITEMRECT can fill it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, Int32 wParam, ref RECT rect);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);

        /// <summary>
        /// Queues a message without waiting, which lets the bar update run after the current
        /// message finishes.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr PostMessage(IntPtr hWnd, int msg, Int32 wParam, Int32 lParam);

        /// <summary>
        /// When true, painting no longer rebuilds the bars, so a caller can change many rows
        /// without a bar update on every paint.
        /// </summary>
        public bool SuppressUpdateOnPaint = false;
        ColumnHeaderControl ctlColumnHeader;
        /// <summary>
        /// Last seen rectangle of row 0's bar cell; a scroll or header event reschedules the bars
        /// only if this rectangle changed.
        /// </summary>
        Rectangle rectTopMost = Rectangle.Empty;

        /// <summary>
        /// Column indices: the speed text is read from column 6 and the bar covers column 7.
        /// </summary>
        const int colIdxSpeedValue = 6;
        const int colIdxProgressBar = 7;
        const int WM_SIZE = 0x5;
        const int WM_MOUSEWHEEL = 0x20A;
        const int LVM_FIRST = 0x1000;
        const int WM_USER = 0x400;
        const int OCM__BASE = 0x2000;
        const int WM_NOTIFY = 0x004E;
        /// <summary>
        /// Notification reflected back to the control itself, handled the same way as WM_NOTIFY.
        /// </summary>
        const int OCM_NOTIFY = OCM__BASE + WM_NOTIFY;
        const int LVN_FIRST = -100;
        /// <summary>
        /// Notification codes are negative offsets from their range start, e.g. LVN_FIRST - 1 =
        /// -101.
        /// </summary>
        const int LVN_ITEMCHANGED = LVN_FIRST - 1;
        const int LVN_DELETEITEM = LVN_FIRST - 3;
        const int LVM_SCROLL = LVM_FIRST + 20;
        const int LVM_GETHEADER = LVM_FIRST + 31;
        const int WM_HSCROLL = 0x0114;
        const int WM_VSCROLL = 0x0115;
        const int HDN_FIRST = (0 - 300);
        const int HDN_BEGINTRACKW = (HDN_FIRST - 26);
        const int HDN_BEGINTRACKA = (HDN_FIRST - 6);
        const int HDN_DIVIDERDBLCLICKW = (HDN_FIRST - 25);
        const int HDN_DIVIDERDBLCLICKA = (HDN_FIRST - 5);
        const int HDN_ITEMCHANGEDA = (HDN_FIRST - 1);
        const int HDN_ITEMCHANGEDW = (HDN_FIRST - 21);
        const int HDN_ENDTRACKA = (HDN_FIRST - 7);
        const int HDN_ENDTRACKW = (HDN_FIRST - 27);
        const int HDM_FIRST = 0x1200;     // Header messages
        const int HDM_GETITEMRECT = (HDM_FIRST + 7);

        /// <summary>
        /// True while the WM_USER + 1000 message is queued, so further triggers do not post
        /// duplicates; UpdateSubItemSpeedProgressBars clears it.
        /// </summary>
        bool updateProgressBarsMsgPending = false;

        /// <summary>
        /// Sums the widths of the columns before iSubItem, taken in Columns collection order. For
        /// example, with widths 50 and 80, subitem 2 starts at item.X + 130 and takes the row's Y
        /// and height.
        /// </summary>
        public Rectangle GetSubItemRect(int iItem, int iSubItem) {

            Rectangle item = this.GetItemRect(iItem);
            int left = 0;

            for (int i = 0; i < iSubItem; i++)
                left += this.Columns[i].Width;

            return new Rectangle(item.X + left, item.Y, this.Columns[iSubItem].Width, item.Height);
        }

        /// <summary>
        /// Rebuilds the bars for rows on screen: it finds the visible index range, removes bars
        /// outside it, and creates, fills and places bars inside it. An empty list returns at once.
        /// </summary>
        public void UpdateSubItemSpeedProgressBars() {

            if (Items.Count <= 0)
                return;

            // The bar maximum is the parent's MaxSpeed rounded up, e.g. 47.2 gives 48.
            int maxSpeed = int.Parse(Math.Ceiling(((Parent as FrmMain).MaxSpeed)).ToString());

            ListViewItem topLeftItem = this.GetItemAt(this.Left + 1, this.Top + 1);
            ListViewItem topLeftItem1 = this.GetItemAt(this.ClientRectangle.Left + 1, this.ClientRectangle.Top + 1);
            Rectangle bounds = ctlColumnHeader.GetItemBounds(colIdxProgressBar);
            // Probes just below the header row to find the first visible row; if nothing is there,
            // index 0 is used.
            ListViewItem firstVisibleItem = this.GetItemAt(0 + 1, bounds.Height + 5);
            int topIndex = (firstVisibleItem == null) ? 0 : firstVisibleItem.Index;
            // Probes the bottom pixel row; when the list ends above the bottom, no item is found
            // and the last item's index is used instead.
            ListViewItem lastVisibleItem = this.GetItemAt(0 + 1, this.ClientSize.Height - 1);
            int bottomIndex = ((lastVisibleItem == null) ? this.Items[this.Items.Count - 1].Index : lastVisibleItem.Index);

            for (int rowIndex = 0; rowIndex < this.Items.Count; rowIndex++) {

                ListViewItem lvItem = this.Items[rowIndex];
                // Off-screen bars are removed from Controls but stay in Tag, so they are reused
                // when the row scrolls back.
                if (rowIndex < topIndex || rowIndex > bottomIndex) {
                    //remove progress bars of scrolled out items
                    if (lvItem.Tag != null)
                        this.Controls.Remove(lvItem.Tag as ProgressBar);

                    continue;
                }
                // A bar is created only the first time its row becomes visible.
                if (lvItem.Tag == null)
                    lvItem.Tag = new ProgressBar();

                (lvItem.Tag as ProgressBar).Minimum = 0;
                (lvItem.Tag as ProgressBar).Maximum = maxSpeed;
                (lvItem.Tag as ProgressBar).Value = 0;

                {
                    double v = 0;
                    // The speed text is parsed with the current culture. Infinity fills the bar,
                    // NaN empties it, values above the maximum are clamped, and others are
                    // rounded, e.g. with maximum 48, 52.6 gives 48 and 12.4 gives 12. Text that
                    // fails to parse leaves the bar at 0.
                    if (double.TryParse(lvItem.SubItems[colIdxSpeedValue].Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out v)) {
                        if (double.IsInfinity(v))
                            (lvItem.Tag as ProgressBar).Value = maxSpeed;
                        else if (double.IsNaN(v))
                            (lvItem.Tag as ProgressBar).Value = 0;
                        else
                            (lvItem.Tag as ProgressBar).Value = v > maxSpeed ? maxSpeed : Convert.ToInt32(Math.Round(v, 0));
                    }
                }

                // Places the bar exactly over the cell of column 7 in this row.
                Rectangle subItemRect = this.GetSubItemRect(rowIndex, colIdxProgressBar);
                (lvItem.Tag as ProgressBar).Size = new Size(subItemRect.Width, subItemRect.Height);
                (lvItem.Tag as ProgressBar).Location = new Point(subItemRect.X, subItemRect.Y);

                this.Controls.Add(lvItem.Tag as ProgressBar);
            }
            // Clearing the flag here lets the next layout change post a new update message.
            updateProgressBarsMsgPending = false;
        }

        /// <summary>
        /// Painting runs the bar update directly, after the list itself has painted.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {

            base.OnPaint(e);

            if (!SuppressUpdateOnPaint)
                UpdateSubItemSpeedProgressBars();
        }

        /// <summary>
        /// The header handle exists only once the list's handle does, so the header wrapper is
        /// created here.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            ctlColumnHeader = new ColumnHeaderControl(this);
        }


        /// <summary>
        /// The base handler runs first, so the native list has already moved or scrolled before any
        /// rectangles are read.
        /// </summary>
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);

            bool doUpdateProgressBarsPos = false;

            switch (m.Msg) {
                // A resize always schedules an update when there are rows.
                case WM_SIZE: {
                        if (Items.Count > 0)
                            doUpdateProgressBarsPos = true;
                        break;
                    }

                // The mouse wheel always schedules an update when there are rows.
                case WM_MOUSEWHEEL: {
                        if (Items.Count > 0)
                            doUpdateProgressBarsPos = true;
                        break;
                    }

                case WM_HSCROLL:
                case WM_VSCROLL:
                // Scrolling schedules an update only if row 0's bar cell actually moved, e.g. a
                // scroll message at the end of the range leaves it in place and nothing is posted.
                case LVM_SCROLL: {
                        if (Items.Count > 0) {
                            Rectangle r = this.GetSubItemRect(0, colIdxProgressBar);
                            doUpdateProgressBarsPos = r != rectTopMost;
                            rectTopMost = r;
                        }

                        break;
                    }

                case WM_NOTIFY:
                case OCM_NOTIFY: {
                        // The header codes cover column width changes and dragging;
                        // LVN_ITEMCHANGED is treated the same way. Each one reschedules only if
                        // the cell moved.
                        NMHDR nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));
                        switch (nmhdr.code) {
							case HDN_ITEMCHANGEDA:
                            case HDN_ITEMCHANGEDW:
                            case HDN_ENDTRACKA:
                            case HDN_ENDTRACKW:
                            case HDN_BEGINTRACKA:
                            case HDN_BEGINTRACKW:
                            case HDN_DIVIDERDBLCLICKA:
                            case HDN_DIVIDERDBLCLICKW:
                            case LVN_ITEMCHANGED: {
                                    if (Items.Count > 0) {
                                        Rectangle r = this.GetSubItemRect(0, colIdxProgressBar);
                                        doUpdateProgressBarsPos = r != rectTopMost;
                                        rectTopMost = r;
                                    }
                                    break;
                                }

                            case LVN_DELETEITEM: {
                                    // A deleted row's bar is taken off the control and disposed,
                                    // so it does not stay on screen after its row is gone.
                                    NMLISTVIEW nmlv = (NMLISTVIEW)m.GetLParam(typeof(NMLISTVIEW));
                                    if (Items[nmlv.iItem].Tag != null) {
                                        this.Controls.Remove(Items[nmlv.iItem].Tag as ProgressBar);
                                        (Items[nmlv.iItem].Tag as ProgressBar).Dispose();
                                    }
                                    break;
                                }

                        }
                        break;
                    }

                // Private message posted below; this is where a deferred update runs.
                case WM_USER + 1000: {
                        UpdateSubItemSpeedProgressBars();
                        break;
                    }
            }

            // Several triggers before the queued message is handled post only one message, e.g.
            // three scroll messages in a row lead to a single update.
            if (doUpdateProgressBarsPos && !updateProgressBarsMsgPending) {

                updateProgressBarsMsgPending = true;
                PostMessage(this.Handle, WM_USER + 1000, 0, 0);
            }
        }

        /// <summary>
        /// Subclasses the list's native header window, found with LVM_GETHEADER, to read column
        /// rectangles from it.
        /// </summary>
        internal class ColumnHeaderControl : NativeWindow {
            IntPtr hwndHeader = IntPtr.Zero;
            ListView parent;

            public ColumnHeaderControl(ListView Parent) {
                this.parent = Parent;
                this.hwndHeader = SendMessage(parent.Handle, LVM_GETHEADER, 0, 0);
                this.AssignHandle(hwndHeader);
            }

            /// <summary>
            /// Width and height come from the first column's rectangle, which each later column
            /// offsets horizontally; X is then set to the list width minus the header's client
            /// width minus 4.
            /// </summary>
            public Rectangle Bounds {
                get {
                    RECT r = new RECT();
                    Rectangle bounds = new Rectangle(0, 0, 0, 0); ;
                    for (int i = 0; i < parent.Columns.Count; i++) {
                        SendMessage(hwndHeader, HDM_GETITEMRECT, i, ref r);
                        if (i == 0)
                            bounds = new Rectangle(r.left, r.top, r.right - r.left, r.bottom - r.top);
                        else
                            bounds.Offset(r.right - r.left, 0);
                    }
                    GetClientRect(hwndHeader, ref r);
                    bounds.X = parent.Bounds.Width - (r.right - r.left) - 4;
                    return bounds;
                }
            }

            /// <summary>
            /// Rectangle of one header column, used by the bar update to get the header height.
            /// </summary>
            public Rectangle GetItemBounds(int index) {
                RECT r = new RECT();
                SendMessage(hwndHeader, HDM_GETITEMRECT, index, ref r);
                return new Rectangle(r.left, r.top, r.right - r.left, r.bottom - r.top);
            }
        }
    }

    /// <summary>
    /// One track point: position, time and derived values such as speed, deltas and running
    /// distances. The values are filled by callers.
    /// </summary>
    public class GpsPoint {
        public double Latitude;
        public double Longitude;
        public int TrackNr = 1;
        public int SegmentNr = 1;
        public int PointNr = 1;
        public double Altitude;
        public DateTime Time;
        public double Speed;
        /// <summary>
        /// Stays -1 unless a direction is assigned.
        /// </summary>
        public double Direction = -1;
        public double Acceleration;
        public double Gradient;
        public double DistanceTrack;            //length of track up to point
        public double HDistanceTrack;           //horizontal distance of track up to point
        public double DistanceTrackUp;          //length of up track up to point
        public double DistanceTrackDown;        //length of down track up to point
        public double AltitudeTrackUp;          //gain of altitude up to point
        public double AltitudeTrackDown;        //loss of altitude up to point
        public double DeltaV;
        public double DeltaS;
        public double DeltaSHorz;
        public double DeltaAlt;
        public string Name = string.Empty;                  //optional
        public TimeSpan DeltaT = new TimeSpan(0);            //optional
        public string Sym = string.Empty;                   //optional

        /// <summary>
        /// True only for points built with the parameterless constructor; the four-argument
        /// constructor sets it to false.
        /// </summary>
        private bool empty = true;

        public GpsPoint() {
            empty = true;
        }

        public GpsPoint(double latitude, double longitude, double altitude, DateTime time) {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            Time = time;
            empty = false;
        }

        public bool IsEmpty {
            get { return empty; }
        }
    }
}
