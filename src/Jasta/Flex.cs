using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace Jasta
{
	/// <summary>
	/// Moves and sizes controls by fractions of the form's growth: when the client area has
	/// grown by (dw, dh), a control's left edge moves by left*dw, its right edge by right*dw, its
	/// top by top*dh and its bottom by bottom*dh.
	/// </summary>
	public class Flex
	{
		/// <summary>
		/// A control with its bounds and the form's client size at the time it was added.
		/// </summary>
		private class Item
		{
			public Control Control;
			public Rectangle Bounds;
			public Size ClientSize;
			public double Left, Right, Top, Bottom;
		}

		private Form form;
		private ArrayList items = new ArrayList();

		public Flex(Form form)
		{
			this.form = form;
			this.form.Resize += new EventHandler(this.form_Resize);
		}

		public void AddControl(Control control, double left, double right, double top, double bottom)
		{
			Item item = new Item();
			item.Control = control;
			item.Bounds = control.Bounds;
			item.ClientSize = this.form.ClientSize;
			item.Left = left;
			item.Right = right;
			item.Top = top;
			item.Bottom = bottom;
			this.items.Add(item);
		}

		private void form_Resize(object sender, EventArgs e)
		{
			foreach (Item item in this.items)
			{
				int dw = this.form.ClientSize.Width - item.ClientSize.Width;
				int dh = this.form.ClientSize.Height - item.ClientSize.Height;
				int x1 = item.Bounds.Left + (int)Math.Round(item.Left * dw);
				int x2 = item.Bounds.Right + (int)Math.Round(item.Right * dw);
				int y1 = item.Bounds.Top + (int)Math.Round(item.Top * dh);
				int y2 = item.Bounds.Bottom + (int)Math.Round(item.Bottom * dh);
				item.Control.Bounds = new Rectangle(x1, y1, x2 - x1, y2 - y1);
			}
		}
	}
}
