/*
 * Collects a list view's visible columns (width above zero) in display order, and its rows as
 * strings, through GetColumns, GetHeader and GetRows. It writes them as HTML, CSV, tab-separated
 * text, clipboard text or printed pages. Printing runs across PrintDocument events: doc_BeginPrint
 * takes a snapshot of the rows into the print fields, and each doc_PrintPage call draws the header
 * and then continues from printIndex. Saving and printing read SelectedRows from
 * LvExportProperties. Copy takes its own flag instead. ShowExportProperties edits a clone, so
 * Cancel leaves the settings unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Shared.Tools.ListView
{
	/// <summary>
	/// Saves, copies and prints the columns and rows of a list view as they are shown.
	/// </summary>
	public class LvTool
	{
		private System.Windows.Forms.ListView listView;
		private LvExportProperties exportProperties = new LvExportProperties();
		/// <summary>
		/// State of one print run, reset by doc_BeginPrint before the first page of each run, so a
		/// preview followed by a print measures again.
		/// </summary>
		private List<string[]> printRows;
		private int printIndex;
		private float[] printWidths;

		public LvTool(System.Windows.Forms.ListView listView)
		{
			this.listView = listView;
		}

		/// <summary>
		/// Settings for saving and printing; SelectedRows limits them to the selected rows.
		/// </summary>
		public LvExportProperties ExportProperties
		{
			get {return this.exportProperties;}
		}

		/// <summary>
		/// Edits a copy of the export properties in a dialog and keeps it on OK.
		/// </summary>
		public void ShowExportProperties()
		{
			// The grid edits this copy directly; only OK replaces the reference the tool holds.
			LvExportProperties copy = this.exportProperties.Clone();
			using (FrmExportProperties frm = new FrmExportProperties(copy))
			{
				if (frm.ShowDialog(this.listView.FindForm()) == DialogResult.OK)
				{
					this.exportProperties = copy;
				}
			}
		}

		public void SaveHTML(string file)
		{
			// Encoding.Default is the system's ANSI code page; the meta tag names the same
			// encoding, so a browser decodes the file with the encoding it was written in.
			using (StreamWriter writer = new StreamWriter(file, false, Encoding.Default))
			{
				writer.WriteLine("<html>");
				writer.WriteLine("<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + Encoding.Default.WebName + "\"></head>");
				writer.WriteLine("<body>");
				writer.WriteLine("<table border=\"1\" cellspacing=\"0\" cellpadding=\"2\">");
				this.WriteHtmlRow(writer, "th", this.GetHeader());
				foreach (string[] row in this.GetRows(this.exportProperties.SelectedRows))
				{
					this.WriteHtmlRow(writer, "td", row);
				}
				writer.WriteLine("</table>");
				writer.WriteLine("</body>");
				writer.WriteLine("</html>");
			}
		}

		/// <summary>
		/// Uses the current culture's list separator, which differs from its decimal separator
		/// (";" where the decimal separator is ",").
		/// </summary>
		public void SaveCSV(string file)
		{
			using (StreamWriter writer = new StreamWriter(file, false, Encoding.Default))
			{
				// With quote set, a field containing the separator, a double quote or a line break
				// is wrapped in quotes with inner quotes doubled: with separator ";", a;b becomes
				// "a;b", and say "hi" becomes "say ""hi""".
				this.WriteSeparated(writer, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator, true, this.exportProperties.SelectedRows);
			}
		}

		public void SaveText(string file)
		{
			using (StreamWriter writer = new StreamWriter(file, false, Encoding.Default))
			{
				// Fields are written without any quoting.
				this.WriteSeparated(writer, "\t", false, this.exportProperties.SelectedRows);
			}
		}

		/// <summary>
		/// Puts header and rows on the clipboard as tab-separated text.
		/// </summary>
		public void Copy(bool selectedOnly)
		{
			StringWriter writer = new StringWriter();
			this.WriteSeparated(writer, "\t", false, selectedOnly);
			// Passing true asks the clipboard to keep the text after the program exits.
			Clipboard.SetDataObject(writer.ToString(), true);
		}

		/// <summary>
		/// Prints header and rows, the header repeated on each page; shows a preview first when
		/// preview is true, else the print dialog.
		/// </summary>
		public void Print(bool preview)
		{
			using (PrintDocument doc = new PrintDocument())
			{
				doc.BeginPrint += new PrintEventHandler(this.doc_BeginPrint);
				doc.PrintPage += new PrintPageEventHandler(this.doc_PrintPage);
				if (preview)
				{
					using (PrintPreviewDialog dlg = new PrintPreviewDialog())
					{
						dlg.Document = doc;
						dlg.ShowDialog(this.listView.FindForm());
					}
				}
				else
				{
					using (PrintDialog dlg = new PrintDialog())
					{
						dlg.Document = doc;
						dlg.UseEXDialog = true;
						if (dlg.ShowDialog(this.listView.FindForm()) == DialogResult.OK)
						{
							doc.Print();
						}
					}
				}
			}
		}

		private void doc_BeginPrint(object sender, PrintEventArgs e)
		{
			// Rows are read once here, so every page of this run works from the same list.
			this.printRows = this.GetRows(this.exportProperties.SelectedRows);
			this.printIndex = 0;
			this.printWidths = null;
		}

		private void doc_PrintPage(object sender, PrintPageEventArgs e)
		{
			ColumnHeader[] columns = this.GetColumns();
			string[] header = this.GetHeader();
			RectangleF bounds = e.MarginBounds;
			Font font = this.listView.Font;
			if (!((PrintDocument)sender).PrintController.IsPreview)
			{
				// Mono's printer places text in points whatever the page unit, and enlarges a
				// font given in points: the printed page is laid out in points (the margins are in
				// 1/100 inch), with the font's size given in that unit.
				e.Graphics.PageUnit = GraphicsUnit.Point;
				// Margin bounds are in hundredths of an inch and a point is 1/72 inch, so 0.72
				// converts them: a 100-unit margin becomes 72 points.
				bounds = new RectangleF(bounds.X * 0.72f, bounds.Y * 0.72f, bounds.Width * 0.72f, bounds.Height * 0.72f);
				font = new Font(font.FontFamily, font.SizeInPoints, font.Style, GraphicsUnit.World);
			}
			using (Font bold = new Font(font, FontStyle.Bold))
			using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip))
			{
				if (this.printWidths == null)
				{
					// Measured once a print, on its first page: each column gets the room its
					// header and cells need, and a share of the rest of the page's width in
					// proportion to its width in the list.
					float total = 0;
					foreach (ColumnHeader ch in columns)
					{
						total += ch.Width;
					}
					this.printWidths = new float[columns.Length];
					float free = bounds.Width;
					for (int i = 0; i < columns.Length; i++)
					{
						// Example: on a 600-wide page, two columns measuring 100 and 200 become
						// 104 and 204, leaving 292 free. With list widths 50 and 150 they get
						// shares of 73 and 219, ending at 177 and 423. When the measured widths
						// exceed the page, free is clamped to 0 and the columns keep their
						// measured widths.
						this.printWidths[i] = e.Graphics.MeasureString(header[i], bold).Width;
						foreach (string[] row in this.printRows)
						{
							this.printWidths[i] = Math.Max(this.printWidths[i], e.Graphics.MeasureString(row[i], font).Width);
						}
						this.printWidths[i] += 4;
						free -= this.printWidths[i];
					}
					for (int i = 0; i < columns.Length; i++)
					{
						this.printWidths[i] += total > 0 ? Math.Max(free, 0) * columns[i].Width / total : 0;
					}
				}
				format.Trimming = StringTrimming.EllipsisCharacter;
				// One height, taken from the bold font, serves both the header and the data rows.
				float height = bold.GetHeight(e.Graphics) + 2;
				float y = bounds.Top;
				this.PrintRow(e.Graphics, bold, format, columns, this.printWidths, header, bounds.Left, y, height);
				y += height;
				e.Graphics.DrawLine(Pens.Black, bounds.Left, y, bounds.Right, y);
				y += 2;
				// At least one row per page, so a page too small for any still ends.
				int first = this.printIndex;
				while (this.printIndex < this.printRows.Count && (y + height <= bounds.Bottom || this.printIndex == first))
				{
					this.PrintRow(e.Graphics, font, format, columns, this.printWidths, this.printRows[this.printIndex++], bounds.Left, y, height);
					y += height;
				}
			}
			// Only the font built for the printer path is disposed; the list view's own font stays
			// with the list view.
			if (font != this.listView.Font)
			{
				font.Dispose();
			}
			// Setting this to true makes PrintDocument raise PrintPage again, which continues from
			// printIndex.
			e.HasMorePages = this.printIndex < this.printRows.Count;
		}

		private void PrintRow(Graphics g, Font font, StringFormat format, ColumnHeader[] columns, float[] widths, string[] cells, float x, float y, float height)
		{
			for (int i = 0; i < columns.Length; i++)
			{
				float width = widths[i];
				// The printed cell takes the column's alignment: Right maps to Far, Center to
				// Center, and everything else to Near.
				format.Alignment = columns[i].TextAlign == HorizontalAlignment.Right ? StringAlignment.Far : columns[i].TextAlign == HorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
				// The 2-unit inset on each side uses up the 4 units added to each measured width.
				g.DrawString(cells[i], font, Brushes.Black, new RectangleF(x + 2, y, width - 4, height), format);
				x += width;
			}
		}

		/// <summary>
		/// The visible columns in display order.
		/// </summary>
		private ColumnHeader[] GetColumns()
		{
			List<ColumnHeader> columns = new List<ColumnHeader>();
			foreach (ColumnHeader ch in this.listView.Columns)
			{
				if (ch.Width > 0)
				{
					columns.Add(ch);
				}
			}
			// Sorting by DisplayIndex keeps columns the user has dragged in the order they are
			// shown, not the order they were added.
			columns.Sort(delegate(ColumnHeader a, ColumnHeader b) {return a.DisplayIndex.CompareTo(b.DisplayIndex);});
			return columns.ToArray();
		}

		private string[] GetHeader()
		{
			ColumnHeader[] columns = this.GetColumns();
			string[] header = new string[columns.Length];
			for (int i = 0; i < columns.Length; i++)
			{
				header[i] = columns[i].Text;
			}
			return header;
		}

		private List<string[]> GetRows(bool selectedOnly)
		{
			ColumnHeader[] columns = this.GetColumns();
			List<string[]> rows = new List<string[]>();
			foreach (ListViewItem item in this.listView.Items)
			{
				if (selectedOnly && !item.Selected)
				{
					continue;
				}
				string[] row = new string[columns.Length];
				for (int i = 0; i < columns.Length; i++)
				{
					// A column's Index is its position in Columns, which is the sub-item index; an
					// item with fewer sub-items gets an empty string for the missing cells.
					row[i] = columns[i].Index < item.SubItems.Count ? item.SubItems[columns[i].Index].Text : "";
				}
				rows.Add(row);
			}
			return rows;
		}

		private void WriteSeparated(TextWriter writer, string separator, bool quote, bool selectedOnly)
		{
			List<string[]> rows = this.GetRows(selectedOnly);
			// Putting the header in as row 0 sends it through the same quoting as the data.
			rows.Insert(0, this.GetHeader());
			foreach (string[] row in rows)
			{
				for (int i = 0; i < row.Length; i++)
				{
					string field = row[i];
					if (quote && (field.Contains(separator) || field.IndexOfAny(new char[] {'"', '\r', '\n'}) >= 0))
					{
						field = "\"" + field.Replace("\"", "\"\"") + "\"";
					}
					writer.Write(i > 0 ? separator + field : field);
				}
				writer.WriteLine();
			}
		}

		private void WriteHtmlRow(TextWriter writer, string tag, string[] cells)
		{
			writer.Write("<tr>");
			foreach (string cell in cells)
			{
				// Cell text is HTML-encoded; an empty cell is written as a non-breaking space, so
				// it still has content.
				writer.Write("<" + tag + ">" + (cell.Length > 0 ? WebUtility.HtmlEncode(cell) : "&nbsp;") + "</" + tag + ">");
			}
			writer.WriteLine("</tr>");
		}
	}

	/// <summary>
	/// What LvTool saves, copies and prints; edited in a PropertyGrid.
	/// </summary>
	public class LvExportProperties
	{
		private bool selectedRows;

		[Description("Only the selected rows are exported and printed.")]
		[DefaultValue(false)]
		public bool SelectedRows
		{
			get {return this.selectedRows;}
			set {this.selectedRows = value;}
		}

		public LvExportProperties Clone()
		{
			// A memberwise copy is a full copy here, because the only field is a bool.
			return (LvExportProperties)this.MemberwiseClone();
		}
	}

	/// <summary>
	/// Edits export properties in a PropertyGrid; OK or Cancel.
	/// </summary>
	public class FrmExportProperties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public FrmExportProperties(LvExportProperties properties)
		{
			InitializeComponent();
			// Edits in the grid go straight into the object passed in, which ShowExportProperties
			// makes a clone.
			this.propertyGrid.SelectedObject = properties;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid.Location = new System.Drawing.Point(12, 12);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(300, 200);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.ToolbarVisible = false;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(156, 222);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(237, 222);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// FrmExportProperties
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(324, 257);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.propertyGrid);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FrmExportProperties";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Export properties";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
