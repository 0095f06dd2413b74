/*
 * Modal open/save dialog built from its own controls instead of the common dialog. The constructor
 * turns the filter into type names and patterns, selects the start type and takes the start folder
 * from the given file name. OnLoad checks the folder and fills the list. List clicks,
 * double-clicks and OK then enter folders or resolve the typed name into a full path. The result
 * is read from FileName after ShowDialog returns, and OnClosing hands out the typed name even when
 * the dialog is cancelled.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Shared.Forms
{
	/// <summary>
	/// Modal open/save dialog: the folder with its sub-folders and the files of the chosen type, a
	/// file-name box, the types of the filter, and an optional extra control beside the list.
	/// </summary>
	public class FileDialog : System.Windows.Forms.Form
	{
		public delegate void TypeChangedHandler(object sender, EventArgs e);
		/// <summary>Raised when the user picks another type.</summary>
		public event TypeChangedHandler TypeChanged;

		private System.Windows.Forms.Label lblDir;
		private System.Windows.Forms.ListBox lbFiles;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.ComboBox cbType;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// In save mode OK adds an extension when the typed name has none.
		/// </summary>
		private bool save;
		/// <summary>
		/// Used as the extension when the first pattern of the chosen type is not a plain "*.ext".
		/// </summary>
		private string defaultExt;
		private string fileName;
		private string directory = Environment.CurrentDirectory;
		/// <summary>
		/// One pattern string per type, at the same index as its description in cbType.
		/// </summary>
		private string[] patterns;
		/// <summary>An empty name is accepted by OK and gives FileName "".</summary>
		protected bool allowEmptyName = false;

		/// <summary>
		/// filterIndex is 1-based like FilterIndex; fileName may be a bare name or a path.
		/// </summary>
		public FileDialog(Form owner, bool save, Control extra, string defaultExt, string fileName, string filter, int filterIndex)
		{
			InitializeComponent();
			this.Owner = owner;
			this.save = save;
			this.defaultExt = defaultExt;
			this.fileName = fileName;
			this.Text = save ? "Save as" : "Open";
			if (extra != null)
			{
				this.AddExtra(extra);
			}

			// Filter pairs "description|*.a;*.b": the descriptions fill the combo, the patterns are kept.
			string[] parts = filter.Split('|');
			// Integer division drops an unpaired last part, e.g. "Tracks|*.gpx|All|*.*" gives 4
			// parts and 2 types, and 5 parts would also give 2.
			this.patterns = new string[parts.Length / 2];
			for (int i = 0; i < this.patterns.Length; i++)
			{
				this.cbType.Items.Add(parts[2 * i]);
				this.patterns[i] = parts[2 * i + 1];
			}
			// Must follow the loop, since the setter clamps with patterns.Length; the resulting
			// index change does not refill the list because the form is not yet visible.
			this.FilterIndex = filterIndex;

			// A relative folder part is resolved against the current directory; a bare name keeps
			// the current directory.
			if (fileName != "" && Path.GetDirectoryName(fileName) != "")
			{
				this.directory = Path.GetFullPath(Path.GetDirectoryName(fileName));
			}
			this.txtName.Text = Path.GetFileName(fileName);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblDir = new System.Windows.Forms.Label();
			this.lbFiles = new System.Windows.Forms.ListBox();
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblType = new System.Windows.Forms.Label();
			this.cbType = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblDir
			// 
			this.lblDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDir.Location = new System.Drawing.Point(8, 8);
			this.lblDir.Name = "lblDir";
			this.lblDir.Size = new System.Drawing.Size(464, 16);
			// 
			// lbFiles
			// 
			this.lbFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lbFiles.IntegralHeight = false;
			this.lbFiles.Location = new System.Drawing.Point(8, 28);
			this.lbFiles.Name = "lbFiles";
			this.lbFiles.Size = new System.Drawing.Size(464, 220);
			this.lbFiles.TabIndex = 0;
			this.lbFiles.SelectedIndexChanged += new System.EventHandler(this.lbFiles_SelectedIndexChanged);
			this.lbFiles.DoubleClick += new System.EventHandler(this.lbFiles_DoubleClick);
			// 
			// lblName
			// 
			this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblName.Location = new System.Drawing.Point(8, 259);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(72, 16);
			this.lblName.Text = "File &name:";
			// 
			// txtName
			// 
			this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtName.Location = new System.Drawing.Point(80, 256);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(304, 20);
			this.txtName.TabIndex = 1;
			// 
			// lblType
			// 
			this.lblType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblType.Location = new System.Drawing.Point(8, 287);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(72, 16);
			this.lblType.Text = "File &type:";
			// 
			// cbType
			// 
			this.cbType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbType.Location = new System.Drawing.Point(80, 284);
			this.cbType.Name = "cbType";
			this.cbType.Size = new System.Drawing.Size(304, 21);
			this.cbType.TabIndex = 2;
			this.cbType.SelectedIndexChanged += new System.EventHandler(this.cbType_SelectedIndexChanged);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(392, 255);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(392, 283);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// FileDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(480, 314);
			this.Controls.Add(this.lblDir);
			this.Controls.Add(this.lbFiles);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.cbType);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(320, 240);
			this.Name = "FileDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Properties
		/// <summary>1-based index of the chosen type.</summary>
		public int FilterIndex
		{
			get { return this.cbType.SelectedIndex + 1; }
			// Out-of-range values are clamped, e.g. with 2 types 0 selects the first type and 5
			// selects the last.
			set { this.cbType.SelectedIndex = Math.Max(0, Math.Min(value, this.patterns.Length) - 1); }
		}

		/// <summary>
		/// Set before ShowDialog; OnLoad replaces a folder that no longer exists with the current
		/// directory.
		/// </summary>
		public string InitialDirectory
		{
			get { return this.directory; }
			set { this.directory = value; }
		}

		/// <summary>Full path of the chosen file; after a cancel the name typed so far.</summary>
		public string FileName
		{
			get { return this.fileName; }
		}
		#endregion

		/// <summary>Widens the dialog by the extra control and puts it at the right of the list, as high as the list.</summary>
		protected void AddExtra(Control extra)
		{
			// The dialog grows by the extra control's width plus an 8-pixel gap.
			this.ClientSize = new System.Drawing.Size(this.ClientSize.Width + extra.Width + 8, this.ClientSize.Height);
			this.lbFiles.Width -= extra.Width + 8;
			// With this anchoring the control stays at the right edge and follows the list's
			// height when the dialog is resized.
			extra.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			extra.Bounds = new System.Drawing.Rectangle(this.lbFiles.Right + 8, this.lbFiles.Top, extra.Width, this.lbFiles.Height);
			this.Controls.Add(extra);
		}

		/// <summary>Called with the full path of the file selected in the list, or null.</summary>
		protected virtual void OnFileSelected(string path)
		{
		}

		protected override void WndProc(ref Message m)
		{
			// WM_CLOSE, also when sent from outside, cancels the dialog.
			if (m.Msg == 0x10)
			{
				// Setting DialogResult closes the modal dialog, so OnClosing still runs and
				// records the typed name.
				this.DialogResult = DialogResult.Cancel;
				return;
			}
			base.WndProc(ref m);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Checked here rather than in the constructor so a folder set through InitialDirectory
			// is checked too.
			if (!Directory.Exists(this.directory))
			{
				this.directory = Environment.CurrentDirectory;
			}
			this.FillList();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Also on a cancel the typed name is handed out (SelectFile passes it to the download).
			if (this.DialogResult != DialogResult.OK && this.txtName.Text.Trim() != "")
			{
				// After OK, btnOK_Click has already set fileName; after a cancel with an empty box
				// it keeps the value given to the constructor.
				this.fileName = Path.Combine(this.directory, this.txtName.Text.Trim());
			}
			base.OnClosing(e);
		}

		/// <summary>Lists ".." and the sub-folders (with a trailing separator), then the files of the type.</summary>
		private void FillList()
		{
			// The typed name is saved because clearing and refilling the list can change the
			// selection; it is restored below and selected again if it is listed.
			string name = this.txtName.Text;
			this.lbFiles.BeginUpdate();
			this.lbFiles.Items.Clear();
			// If the folder cannot be read, the message is shown and the list keeps whatever
			// entries were added before the error.
			try
			{
				DirectoryInfo dir = new DirectoryInfo(this.directory);
				// A root folder has no parent, so no ".." entry is added.
				if (dir.Parent != null)
				{
					this.lbFiles.Items.Add(".." + Path.DirectorySeparatorChar);
				}
				foreach (DirectoryInfo sub in dir.GetDirectories())
				{
					if ((sub.Attributes & FileAttributes.Hidden) == 0)
					{
						// The trailing separator is how the handlers tell folders from files.
						this.lbFiles.Items.Add(sub.Name + Path.DirectorySeparatorChar);
					}
				}
				foreach (FileInfo file in dir.GetFiles())
				{
					if ((file.Attributes & FileAttributes.Hidden) == 0 && this.Matches(file.Name))
					{
						this.lbFiles.Items.Add(file.Name);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message);
			}
			this.lbFiles.EndUpdate();
			this.lblDir.Text = this.directory;
			// IndexOf gives -1 when the name is not listed, which leaves nothing selected.
			this.lbFiles.SelectedIndex = this.lbFiles.Items.IndexOf(name);
			this.txtName.Text = name;
		}

		/// <summary>
		/// "*" and "*.*" match every file, "*suffix" matches a name ending in suffix ignoring case,
		/// and any other pattern must equal the name ignoring case; e.g. "*.gpx;*.xml" matches
		/// "Track.GPX".
		/// </summary>
		private bool Matches(string name)
		{
			foreach (string pattern in this.patterns[this.cbType.SelectedIndex].Split(';'))
			{
				string p = pattern.Trim();
				if (p == "*" || p == "*.*" || (p.StartsWith("*") && name.EndsWith(p.Substring(1), StringComparison.OrdinalIgnoreCase))
					|| string.Compare(name, p, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Enters a folder of the list: ".." goes up.</summary>
		private void EnterFolder(string path)
		{
			// The trailing separator is removed before GetFullPath, so an item like "C:\t\sub\..\"
			// resolves to "C:\t".
			this.directory = Path.GetFullPath(path.TrimEnd(Path.DirectorySeparatorChar));
			this.txtName.Text = "";
			this.FillList();
		}

		private void lbFiles_SelectedIndexChanged(object sender, EventArgs e)
		{
			string item = this.lbFiles.SelectedItem as string;
			// Folder entries do not fill the name box; the hook gets null for them and for an
			// empty selection.
			if (item != null && !item.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				this.txtName.Text = item;
				this.OnFileSelected(Path.Combine(this.directory, item));
			}
			else
			{
				this.OnFileSelected(null);
			}
		}

		private void lbFiles_DoubleClick(object sender, EventArgs e)
		{
			string item = this.lbFiles.SelectedItem as string;
			if (item == null)
			{
				return;
			}
			if (item.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				this.EnterFolder(Path.Combine(this.directory, item));
			}
			else
			{
				// Double-clicking a file acts like pressing OK.
				this.btnOK_Click(sender, e);
			}
		}

		private void cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only a type picked while the dialog is shown is reported; OnLoad fills the list first.
			if (this.Visible)
			{
				this.FillList();
				if (this.TypeChanged != null)
				{
					this.TypeChanged(this, EventArgs.Empty);
				}
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string name = this.txtName.Text.Trim();
			string item = this.lbFiles.SelectedItem as string;
			// With the name box empty, OK on a selected folder enters that folder.
			if (name == "" && item != null && item.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				this.EnterFolder(Path.Combine(this.directory, item));
				return;
			}
			if (name == "")
			{
				if (this.allowEmptyName)
				{
					this.fileName = "";
					this.DialogResult = DialogResult.OK;
				}
				// Without allowEmptyName an empty name leaves the dialog open.
				return;
			}

			// A typed full path is taken as is; a folder is entered.
			string path = Path.Combine(this.directory, name);
			// Path.Combine returns the name unchanged when it is rooted, so a typed full path
			// ignores the current folder.
			if (Directory.Exists(path))
			{
				this.EnterFolder(path);
				return;
			}
			if (this.save && Path.GetExtension(path) == "")
			{
				string ext = this.patterns[this.cbType.SelectedIndex].Split(';')[0].Trim();
				// The first pattern supplies the extension only when it is "*." followed by no
				// further wildcard, e.g. "*.gpx;*.xml" turns "trip" into "trip.gpx"; for "*.*" the
				// second '*' is found and defaultExt is used.
				ext = ext.StartsWith("*.") && ext.IndexOfAny(new char[] { '*', '?' }, 1) < 0 ? ext.Substring(2) : this.defaultExt;
				path += "." + ext;
			}
			this.fileName = path;
			this.DialogResult = DialogResult.OK;
		}
	}
}
