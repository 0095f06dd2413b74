/*
 * Borderless window that shows a text tip with its bottom-left corner at the mouse, owned by the
 * map's form, and does not take focus. ShowTooltipText measures the text, sizes and places the
 * window, then shows it; HideForm parks the window off screen at (-2,-2), size 1×1, instead of
 * closing it. When the owner is top-most, Win32 calls reorder both windows so the tip stays above
 * it.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace Jasta
{
	internal class MapToolTip : Form
	{
		String toolTipText;
		StringFormat toolTipStringFormat;
		bool ownerIsTopMost;
		bool fadeOut;
		Timer fadeOutTimer;
		EventHandler ehFadeOut;
		private MapImage mapImage;

		/// <summary>
		/// Screen mouse position at the last ShowTooltipText call; (-1,-1) before the first one.
		/// </summary>
		Point ptShowTooltipTextMousePosition = new Point(-1, -1);

		#region Win32 declarations
		const int WM_MOUSEACTIVATE = 0x21;
		const int MA_NOACTIVATE = 3;
		const int SW_SHOWNA = 8;
		const int HWND_TOPMOST = -1;

		const int SWP_NOMOVE = 0x0002;
		const int SWP_NOSIZE = 0x0001;
		const int SWP_NOACTIVATE = 0x0010;

		[DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern
			bool ShowWindow( IntPtr hWnd, int nCmdShow  );

		[DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern
			bool SetWindowPos( IntPtr hWnd, int hWndInsertAfter,
			int X, int Y, int cx, int cy, uint uFlags );
		#endregion

		#region Constructor
		public MapToolTip(MapImage mapImage)
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.Manual;

			this.Font = new Font("Times New Roman", 8);

			this.ShowInTaskbar = false;

			fadeOutTimer = new Timer();
			fadeOutTimer.Interval = 100;
			ehFadeOut = new EventHandler(OnFadeOut);
			fadeOutTimer.Enabled = false;

			this.mapImage = mapImage;
			// Starts in the same parked, off-screen state that HideForm uses.
			this.Bounds = new Rectangle(-2, -2, 1, 1);

			StringFormat format = new StringFormat(StringFormat.GenericDefault);
			format.Alignment = StringAlignment.Near;
			format.LineAlignment = StringAlignment.Near;
			format.Trimming = StringTrimming.Character;
			format.FormatFlags = (StringFormatFlags)0;
			toolTipStringFormat = format;

			HideForm();
		}
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			GC.SuppressFinalize(this);

			if( toolTipStringFormat != null )
			{
				toolTipStringFormat.Dispose();
				toolTipStringFormat = null;
			}

			this.Owner = null;

			base.Dispose( disposing );
		}
		#endregion

		public Point ShowTooltipTextMousePosition
		{
			get
			{
				return ptShowTooltipTextMousePosition;
			}
		}
		public void ShowTooltipText(string text)
		{
			ptShowTooltipTextMousePosition = Control.MousePosition;
			// Nothing is redone when the text is unchanged and the mouse still sits at the tip's
			// bottom-left corner, where the last call placed it; otherwise the tip is hidden,
			// measured again and shown again. An empty text leaves the tip hidden.
			if (toolTipText == text)
			{
				if (ptShowTooltipTextMousePosition.X == this.Bounds.X)
				{
					// The tip's bottom sits at the cursor (see below).
					if (ptShowTooltipTextMousePosition.Y == this.Bounds.Bottom)
					{
						return;
					}
				}

			}

			HideForm();
			toolTipText = text;

			if( toolTipText.Length > 0 )
			{
				Graphics graphic = mapImage.FindForm().CreateGraphics();
				SizeF size = graphic.MeasureString( text, this.Font );
				graphic.Dispose();
				// The height gains 4 pixels, and the top moves by -2 then +2, so the box's bottom
				// lands on the cursor. Example: cursor (100,500), measured 60×14 gives a 66×18 box
				// from y 482 to 500.
				int yMoveTextTop = 4;
				size.Height += yMoveTextTop;
				Rectangle rect = new Rectangle(
					new Point(ptShowTooltipTextMousePosition.X, ptShowTooltipTextMousePosition.Y - yMoveTextTop/2),
					new Size((int)(size.Width + 6), (int)size.Height));
				rect.Y += yMoveTextTop/2;
				rect.Y -= rect.Height;



				this.Bounds = rect;
				this.BackColor = SystemColors.Info;
				this.ForeColor = SystemColors.InfoText;
				ShowForm();
				this.Bounds = rect;
			}
			this.Update();
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);
			// Take away the ability to give focus to
			// this window
			if ( m.Msg == WM_MOUSEACTIVATE )
				m.Result = (IntPtr)MA_NOACTIVATE;
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// A click on the tip hides it.
			this.HideForm();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			// Leaving the tip clears it, unless the mouse is still where the tip was last shown.
			if (ShowTooltipTextMousePosition != Control.MousePosition)
			{
				ShowTooltipText("");
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			if (e.Button == MouseButtons.None)
			{
				// Moving without a button pressed shows the same text again at the new cursor
				// position, so the tip follows the pointer.
				ShowTooltipText(toolTipText);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Pen pen = new Pen(this.ForeColor);
			SolidBrush brush = new SolidBrush(this.ForeColor);
			g.DrawRectangle(pen, new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, 
				this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
			g.DrawString(toolTipText, this.Font, brush, 
				new RectangleF( 4, 1, ClientSize.Width - 5, ClientSize.Height - 3 ),
				toolTipStringFormat );
			pen.Dispose();
			brush.Dispose();
		}

		void ShowForm()
		{
			if( fadeOut && fadeOutTimer != null )
			{
				fadeOutTimer.Enabled = false;
				fadeOutTimer.Tick -= ehFadeOut;
				this.Opacity = 1.0;
			}

			// The owner is attached on the first show, and its TopMost state is stored at that
			// time.
			if (Owner == null)
			{
				this.Owner = mapImage.FindForm();
				ownerIsTopMost = this.Owner.TopMost;
			}

			if( ownerIsTopMost )
			{
				// The tip is made top-most, then the owner is placed just below it, so the tip
				// stays in front without being activated.
				ShowWindow( this.Handle, SW_SHOWNA );
				SetWindowPos( this.Handle, HWND_TOPMOST, 0, 0, 0, 0,
					SWP_NOACTIVATE|SWP_NOMOVE|SWP_NOSIZE );
				SetWindowPos( Owner.Handle, (int)this.Handle, 0, 0, 0, 0,
					SWP_NOACTIVATE|SWP_NOMOVE|SWP_NOSIZE );
			}
			else
			{
				ShowWindow( this.Handle, SW_SHOWNA );
			}
		}

		void OnFadeOut( object sender, EventArgs e )
		{
			if( Opacity > 0.0 )
			{
				Opacity -= 0.1;
				fadeOutTimer.Enabled = true;
			}
			else
			{
				this.Bounds = new Rectangle(-2, -2, 1, 1);
				fadeOutTimer.Enabled = false;
				fadeOutTimer.Tick -= ehFadeOut;
			}
		}

		void HideForm()
		{
			// The window is moved off screen instead of hidden; a top-most owner is then made
			// top-most again.
			if( fadeOut && fadeOutTimer != null )
			{
				fadeOutTimer.Tick += ehFadeOut;
				fadeOutTimer.Enabled = true;
			}
			else
				this.Bounds = new Rectangle(-2, -2, 1, 1);

			if( ownerIsTopMost )
				SetWindowPos( this.Owner.Handle, HWND_TOPMOST, 0, 0, 0, 0,
					SWP_NOACTIVATE|SWP_NOMOVE|SWP_NOSIZE );
		}
	}
}
