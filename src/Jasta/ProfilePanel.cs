/*
 * A panel that scrolls its content to centre a given point and reports whether a point's X lies in
 * the visible range.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jasta
{
    public class ProfilePanel : System.Windows.Forms.Panel
    {
        public Point ScrollToPoint(Point pt)
        {
            // The point is centred, then clamped so the view stays inside the content and never
            // goes below zero. For example, with client width 400, content width 1000 and X = 900,
            // left becomes 700 and is clamped to 600.
            int left = pt.X - this.ClientRectangle.Width / 2;
            int top = pt.Y - this.ClientRectangle.Height / 2;

            if (left + this.ClientRectangle.Width > this.DisplayRectangle.Width)
            {
                left = this.DisplayRectangle.Width - this.ClientRectangle.Width;
            }
            if (top + this.ClientRectangle.Height > this.DisplayRectangle.Height)
            {
                top = this.DisplayRectangle.Height - this.ClientRectangle.Height;
            }

            if (left < 0)
            {
                left = 0;
            }

            if (top < 0)
            {
                top = 0;
            }

            AutoScrollPosition = new Point(left, top);

            return new Point(left, top);
        }

        public bool IsPointVisible(Point pt)
        {
            // DisplayRectangle.Left is negative by the scroll offset, so its absolute value is the
            // leftmost visible X. Y is not checked.
            if (pt.X < Math.Abs(this.DisplayRectangle.Left))
            {
                return false;
            }
            if (pt.X > Math.Abs(this.DisplayRectangle.Left) + this.Width)
            {
                return false;
            }

            return true;
        }


    }
}
