/*
 * Panel that scrolls the map picture. It centers a pixel point within the scroll limits, tests
 * whether a point lies in the scrolled view, and repaints its children whenever a scroll bar
 * moves.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Jasta
{
	public class MapPanel : Panel
	{
		#region Constants ---------------------------------------------------------
		private const int WM_HSCROLL    = 0x0114;
		private const int WM_VSCROLL    = 0x0115;
		#endregion

		#region Methods -----------------------------------------------------------
		public Point ScrollToPoint(Point pt)
		{
			// Target top-left is pt minus half the client size, clamped first to the far edge and
			// then to 0. Example: client 400×300, content 1000×800, pt (900,100) gives (700,-50),
			// which becomes (600,0).
			int tlScrollToX = (pt.X-this.ClientRectangle.Width/2);
			int tlScrollToY = (pt.Y-this.ClientRectangle.Height/2);
			if (tlScrollToX + this.ClientRectangle.Width > this.DisplayRectangle.Width)
			{
				tlScrollToX = this.DisplayRectangle.Width - this.ClientRectangle.Width;
			}
			if (tlScrollToY + this.ClientRectangle.Height > this.DisplayRectangle.Height)
			{
				tlScrollToY = this.DisplayRectangle.Height - this.ClientRectangle.Height;
			}
			if (tlScrollToX < 0) tlScrollToX = 0;
			if (tlScrollToY < 0) tlScrollToY = 0;
			this.AutoScrollPosition = new Point(tlScrollToX, tlScrollToY);
			return new Point(tlScrollToX, tlScrollToY);
		}
		public bool IsPointVisible(Point pt)
		{
			// The absolute DisplayRectangle offset is the scroll position, and the full Width and
			// Height give the far bounds.
			return ((pt.X >= Math.Abs(this.DisplayRectangle.Left)) &&
				(pt.X <= Math.Abs(this.DisplayRectangle.Left) + this.Width) &&
				(pt.Y >= Math.Abs(this.DisplayRectangle.Top)) &&
				(pt.Y <= Math.Abs(this.DisplayRectangle.Top) + this.Height));
		}
		#endregion

		protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);
			if ( ( m.Msg == WM_HSCROLL ) ||
				( m.Msg == WM_VSCROLL ) )
			{
				// Repaint the scroll region
				Invalidate(true);
			}
		}
	}
}
