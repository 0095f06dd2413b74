/*
 * Shows a boat's speed on each heading as a polar chart that is turned to fit a wind direction,
 * inside a form where that direction can be changed and the chart copied or saved as an image.
 * FrmPolar passes a track, an ArrayList of GpsPoint, to PolarSpeedImage.LoadTrack. That call keeps
 * the top speed for each heading and derives Degree from the sine and cosine sums of the headings.
 * The form then moves its trackbar to Degree and labels it with a compass point, and moving the
 * trackbar writes back into Degree and repaints. OnPaint and both button handlers draw through
 * PaintPolar, so the screen and the exported bitmaps come from one drawing routine.
 */
namespace Jasta
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Resources;
	using System.ComponentModel;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	/// <summary>
	/// Zeigt den Polar-Graph, der die Geschwindigkeiten des Bootes im Verhältnis zur Windrichtung anzeigt
	/// </summary>
	public class FrmPolar:Form
	{
		#region Attribute
		private System.Windows.Forms.Label lblS180, lblN360, lblW270, lblE90, lblN0;
		/// <summary>
		/// Ranges from 0 to 360: Maximum is set in InitializeComponent and Minimum keeps its
		/// default of 0. The ValueChanged handler copies its value into pictureBoxPolar.Degree.
		/// </summary>
		private System.Windows.Forms.TrackBar trackBarWindDirection;
		/// <summary>
		/// Keeps the track statistics and does all the drawing; this form only reads and writes its
		/// Degree, Mark and Image.
		/// </summary>
		private PolarSpeedImage pictureBoxPolar;
		private System.Windows.Forms.Label lblWind1;
		private System.Windows.Forms.Button btnCopy;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox picWind;
		private System.Windows.Forms.Label lblWind2;
		private Flex flex;
		#endregion

		#region Konstruktor
		public FrmPolar()
		{
			this.flex = new Flex(this);

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// These calls must follow InitializeComponent, because the control fields stay null
			// until it assigns them. For each compass label the first two numbers equal its degree
			// over 360; for example lblE90 gets 0.25.
			this.flex.AddControl(this.lblWind1, 0.5, 0.5, 1, 1);
			this.flex.AddControl(this.picWind, 0.5, 0.5, 1, 1);
			this.flex.AddControl(this.lblWind2, 0.5, 0.5, 1, 1);
			this.flex.AddControl(this.lblN0, 0.0, 0.0, 1, 1);
			this.flex.AddControl(this.lblE90, 0.25, 0.25, 1, 1);
			this.flex.AddControl(this.lblS180, 0.5, 0.5, 1, 1);
			this.flex.AddControl(this.lblW270, 0.75, 0.75, 1, 1);
			this.flex.AddControl(this.lblN360, 1, 1, 1, 1);
		}

		#endregion
		#region Methoden

		/// <summary>
		/// The order matters. The mark is cleared first, which also invalidates the picture box so
		/// it repaints later with the new data. Next the picture box computes Degree, and only then
		/// is the trackbar set. Setting Value raises ValueChanged, but the handler finds Degree
		/// already equal and skips its work.
		/// </summary>
		public void LoadTrack(ArrayList arTrack)
		{
			// Markierung löschen
			Mark = null;

			// Polar laden
			pictureBoxPolar.LoadTrack(arTrack);

			// Windrichtungs Trackbar laden
			this.trackBarWindDirection.Value = this.pictureBoxPolar.Degree;
			// Needed because the handler skipped the label update, and because ValueChanged does
			// not fire at all when the trackbar already held this value.
			UpdateLabelWindDirection();
		}

		private void UpdateLabelWindDirection()
		{
			this.lblWind2.Text = this.trackBarWindDirection.Value.ToString() + "°";
			// Splits the circle into sixteen sectors of 22.5 degrees, shifted by 10.25. Examples:
			// 12 gives floor(22.25/22.5) = 0, N; 13 gives floor(23.25/22.5) = 1, NNE; 350 gives
			// floor(360.25/22.5) = 16. Every value from 0 to 360 yields 0 to 16, and the cases
			// cover all of these.
			int Richtung = Convert.ToInt32(Math.Floor((this.trackBarWindDirection.Value + 10.25) / (360.0 / 16)));
			switch (Richtung)
			{
				// Values from 350 to 360 reach 16, which is folded onto N together with 0 to close
				// the circle.
				case 16:
				case 0:
					this.lblWind2.Text += " N";
					break;
					
				case 1:
					this.lblWind2.Text += " NNE";
					break;

				case 2:
					this.lblWind2.Text += " NE";
					break;

				case 3:
					this.lblWind2.Text += " ENE";
					break;

				case 4:
					this.lblWind2.Text += " E";
					break;

				case 5:
					this.lblWind2.Text += " ESE";
					break;

				case 6:
					this.lblWind2.Text += " SE";
					break;

				case 7:
					this.lblWind2.Text += " SSE";
					break;

				case 8:
					this.lblWind2.Text += " S";
					break;

				case 9:
					this.lblWind2.Text += " SSW";
					break;

				case 10:
					this.lblWind2.Text += " SW";
					break;

				case 11:
					this.lblWind2.Text += " WSW";
					break;

				case 12:
					this.lblWind2.Text += " W";
					break;

				case 13:
					this.lblWind2.Text += " WNW";
					break;

				case 14:
					this.lblWind2.Text += " NW";
					break;

				case 15:
					this.lblWind2.Text += " NNW";
					break;

			}
		}

		/// <summary>
		/// Markierung
		/// </summary>
		public GpsPoint Mark
		{
			// Both accessors forward to the picture box. A null set therefore becomes its
			// zero-speed point there and schedules a repaint.
			set
			{
				this.pictureBoxPolar.Mark = value;
			}
			get
			{
				return this.pictureBoxPolar.Mark;
			}
		}
		#endregion
		#region Code, der vom Windows Form-Designer generiert wird
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			// Only the ToolTip was created with the components container; the child controls are
			// disposed by base.Dispose.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-Unterstützung - ändern Sie den Inhalt dieses Codeabschnittes nicht mit
		/// dem Code-Editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPolar));
			GpsPoint gpsPointGpsMark = new GpsPoint();
			this.lblS180 = new System.Windows.Forms.Label();
			this.lblN360 = new System.Windows.Forms.Label();
			this.lblW270 = new System.Windows.Forms.Label();
			this.lblE90 = new System.Windows.Forms.Label();
			this.lblN0 = new System.Windows.Forms.Label();
			this.lblWind1 = new System.Windows.Forms.Label();
			this.trackBarWindDirection = new System.Windows.Forms.TrackBar();
			this.pictureBoxPolar = new PolarSpeedImage();
			this.btnCopy = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.picWind = new System.Windows.Forms.PictureBox();
			this.lblWind2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.trackBarWindDirection)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPolar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picWind)).BeginInit();
			this.SuspendLayout();
			// 
			// lblS180
			// 
			resources.ApplyResources(this.lblS180, "lblS180");
			this.lblS180.Name = "lblS180";
			this.toolTip.SetToolTip(this.lblS180, resources.GetString("lblS180.ToolTip"));
			// 
			// lblN360
			// 
			resources.ApplyResources(this.lblN360, "lblN360");
			this.lblN360.Name = "lblN360";
			this.toolTip.SetToolTip(this.lblN360, resources.GetString("lblN360.ToolTip"));
			// 
			// lblW270
			// 
			resources.ApplyResources(this.lblW270, "lblW270");
			this.lblW270.Name = "lblW270";
			this.toolTip.SetToolTip(this.lblW270, resources.GetString("lblW270.ToolTip"));
			// 
			// lblE90
			// 
			resources.ApplyResources(this.lblE90, "lblE90");
			this.lblE90.Name = "lblE90";
			this.toolTip.SetToolTip(this.lblE90, resources.GetString("lblE90.ToolTip"));
			// 
			// lblN0
			// 
			resources.ApplyResources(this.lblN0, "lblN0");
			this.lblN0.Name = "lblN0";
			this.toolTip.SetToolTip(this.lblN0, resources.GetString("lblN0.ToolTip"));
			// 
			// lblWind1
			// 
			resources.ApplyResources(this.lblWind1, "lblWind1");
			this.lblWind1.Name = "lblWind1";
			this.toolTip.SetToolTip(this.lblWind1, resources.GetString("lblWind1.ToolTip"));
			// 
			// trackBarWindDirection
			// 
			resources.ApplyResources(this.trackBarWindDirection, "trackBarWindDirection");
			this.trackBarWindDirection.LargeChange = 10;
			this.trackBarWindDirection.Maximum = 360;
			this.trackBarWindDirection.Name = "trackBarWindDirection";
			this.trackBarWindDirection.TickFrequency = 45;
			this.toolTip.SetToolTip(this.trackBarWindDirection, resources.GetString("trackBarWindDirection.ToolTip"));
			this.trackBarWindDirection.ValueChanged += new System.EventHandler(this.trackBarWindDirection_ValueChanged);
			// 
			// pictureBoxPolar
			// 
			resources.ApplyResources(this.pictureBoxPolar, "pictureBoxPolar");
			this.pictureBoxPolar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBoxPolar.Mark = gpsPointGpsMark;
			this.pictureBoxPolar.Name = "pictureBoxPolar";
			this.pictureBoxPolar.TabStop = false;
			this.toolTip.SetToolTip(this.pictureBoxPolar, resources.GetString("pictureBoxPolar.ToolTip"));
			// 
			// btnCopy
			// 
			resources.ApplyResources(this.btnCopy, "btnCopy");
			this.btnCopy.Name = "btnCopy";
			this.toolTip.SetToolTip(this.btnCopy, resources.GetString("btnCopy.ToolTip"));
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// btnSave
			// 
			resources.ApplyResources(this.btnSave, "btnSave");
			this.btnSave.Name = "btnSave";
			this.toolTip.SetToolTip(this.btnSave, resources.GetString("btnSave.ToolTip"));
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// picWind
			// 
			resources.ApplyResources(this.picWind, "picWind");
			this.picWind.Name = "picWind";
			this.picWind.TabStop = false;
			this.toolTip.SetToolTip(this.picWind, resources.GetString("picWind.ToolTip"));
			// 
			// lblWind2
			// 
			resources.ApplyResources(this.lblWind2, "lblWind2");
			this.lblWind2.Name = "lblWind2";
			this.toolTip.SetToolTip(this.lblWind2, resources.GetString("lblWind2.ToolTip"));
			// 
			// FrmPolar
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnCopy);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.lblS180);
			this.Controls.Add(this.lblN360);
			this.Controls.Add(this.lblW270);
			this.Controls.Add(this.lblE90);
			this.Controls.Add(this.lblN0);
			this.Controls.Add(this.trackBarWindDirection);
			this.Controls.Add(this.pictureBoxPolar);
			this.Controls.Add(this.picWind);
			this.Controls.Add(this.lblWind1);
			this.Controls.Add(this.lblWind2);
			this.Name = "FrmPolar";
			this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			((System.ComponentModel.ISupportInitialize)(this.trackBarWindDirection)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPolar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picWind)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void trackBarWindDirection_ValueChanged(object sender, EventArgs e)
		{
			// The guard stops LoadTrack's own assignment of Value from causing a second repaint.
			// Only a value that differs from Degree, such as a user's move, gets through.
			if (this.pictureBoxPolar.Degree != this.trackBarWindDirection.Value)
			{
				this.pictureBoxPolar.Degree = this.trackBarWindDirection.Value;
				// Refresh repaints at once, so the chart turns on every value change while the
				// trackbar is dragged.
				this.pictureBoxPolar.Refresh();
				UpdateLabelWindDirection();
			}
		}

		/// <summary>
		/// Depends on pictureBoxPolar.Image, which only PolarSpeedImage.LoadTrack creates.
		/// </summary>
		private void btnCopy_Click(object sender, EventArgs e)
		{
			// The bitmap is drawn at the control's current size, so the copy matches what is on
			// screen. The save path does the same.
			Bitmap saveImage = new Bitmap(pictureBoxPolar.Image, pictureBoxPolar.Width, pictureBoxPolar.Height);
			// PaintPolar measures with the control's Width and Height, and these match this
			// bitmap. With no track loaded it draws nothing, and the copy is just the scaled
			// image.
			System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(saveImage);
			this.pictureBoxPolar.PaintPolar(g);
			g.Dispose();
			IDataObject data = new DataObject();
			data.SetData(DataFormats.Bitmap, false, saveImage);
			// Passing true keeps the data on the clipboard after the application exits. The bitmap
			// is handed over to the clipboard together with the data object.
			Clipboard.SetDataObject(data, true);
		}


		private void btnSave_Click(object sender, EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.InitialDirectory = Environment.CurrentDirectory;
			sfd.RestoreDirectory = true;
			sfd.Filter = "JPG files (*.jpg)|*.jpg|"
						+ "GIF files (*.gif)|*.gif|"
						+ "PNG files (*.png)|*.png|"
						+ "BMP files (*.bmp)|*.bmp|"
						+ "TIFF files (*.tiff)|*.tiff|"
						+ "WMF files (*.wmf)|*.wmf";

			sfd.FilterIndex = 1;
			sfd.AddExtension = true;
			sfd.RestoreDirectory = true;
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				System.Drawing.Imaging.ImageFormat imgformat = System.Drawing.Imaging.ImageFormat.Jpeg;
				// FilterIndex is 1-based and follows the order of the Filter entries. Because JPEG
				// is preset, any index outside 1 to 6 also gives JPEG.
				switch(sfd.FilterIndex)
				{
					case 1:
						imgformat = System.Drawing.Imaging.ImageFormat.Jpeg;
						break;
					case 2:
						imgformat = System.Drawing.Imaging.ImageFormat.Gif;
						break;
					case 3:
						imgformat = System.Drawing.Imaging.ImageFormat.Png;
						break;
					case 4:
						imgformat = System.Drawing.Imaging.ImageFormat.Bmp;
						break;
					case 5:
						imgformat = System.Drawing.Imaging.ImageFormat.Tiff;
						break;
					case 6:
						imgformat = System.Drawing.Imaging.ImageFormat.Wmf;
						break;
				}

				// The polar is painted over a copy of the image at the control's current size, as it
				// paints itself, so the displayed control is left unchanged.
				Bitmap saveImage = new Bitmap(pictureBoxPolar.Image, pictureBoxPolar.Width, pictureBoxPolar.Height);
				System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(saveImage);
				this.pictureBoxPolar.PaintPolar(g);
				// The format comes from the chosen filter entry and is passed apart from the file
				// name, which AddExtension may have extended.
				FrmMain.SaveImage(saveImage, sfd.FileName, imgformat);
				g.Dispose();
				saveImage.Dispose();
			}
			// Runs whether or not the user confirmed the dialog.
			sfd.Dispose();
		}


	}

	/// <summary>
	/// Polar-Graph
	/// </summary>
	public class PolarSpeedImage:PictureBox
	{
		/// <summary>
		/// Wind direction in degrees. LoadTrack sets it to 0..359 and the trackbar to 0..360, while
		/// PaintPolar turns anything below 1 or above 360 into 360.
		/// </summary>
		public int				Degree;
		private ArrayList		arTrack						= null;
		/// <summary>
		/// Highest speed of the loaded track. PaintPolar rounds it up to a multiple of 10 in place,
		/// and repeated paints leave that result unchanged.
		/// </summary>
		private double			maxSpeed;
		/// <summary>
		/// A zero-speed point means no mark, because PaintPolar draws a mark only when Speed is
		/// above 0.
		/// </summary>
		private GpsPoint		ptGpsMark					= new GpsPoint(0, 0, 0, DateTime.MinValue);
		/// <summary>
		/// Maps each heading to the highest speed seen on it. The heading key is zero-padded to
		/// three digits, so text order matches numeric order. The speed is stored as a string and
		/// read back with double.Parse.
		/// </summary>
		private SortedList		slMaxSpeedDirection			= new System.Collections.SortedList();

		/// <summary>
		/// Konstruktor
		/// </summary>
		public PolarSpeedImage()
		{ }

		/// <summary>
		/// Berechnet die Grafik
		/// </summary>
		/// <param name="arTrack">Track mit allen gpsPunkten</param>
		public void LoadTrack(ArrayList arTrack)
		{
			// The white image is created only once, at the control's size at that moment;
			// StretchImage then scales it after later resizes.
			if (this.Image == null)
			{
				Bitmap bmp = new Bitmap(this.Width, this.Height);
				// A new Bitmap starts out transparent, and GetHbitmap composes it over White, so
				// the image comes out plain white.
				this.Image = Bitmap.FromHbitmap(bmp.GetHbitmap(System.Drawing.Color.White));
				this.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			}

			this.arTrack = arTrack;
			// With a null track the earlier statistics stay, but PaintPolar draws nothing because
			// arTrack is null.
			if (this.arTrack != null)
			{
				double fAvg = 0, fSin = 0, fCos = 0;
				int iLen = 0;
				this.maxSpeed = 0;
				// Cleared on each load so that headings from an earlier track do not carry over.
				this.slMaxSpeedDirection.Clear();
				for (int i = 0; i < arTrack.Count; i++)
				{
					GpsPoint ptGps = this.arTrack[i] as GpsPoint;
					if (ptGps.Speed > this.maxSpeed)
						this.maxSpeed = ptGps.Speed;

					string sDirection = ptGps.Direction.ToString("000");
					if (!this.slMaxSpeedDirection.ContainsKey(sDirection))
						this.slMaxSpeedDirection.Add(sDirection, ptGps.Speed.ToString());
					else
					{
						if (double.Parse(this.slMaxSpeedDirection[sDirection].ToString()) < ptGps.Speed)
							this.slMaxSpeedDirection[sDirection] = ptGps.Speed.ToString();
					}

					// Points at 0.5 or slower are left out of the heading mean, but they still
					// count toward the per-heading maxima above.
					if (ptGps.Speed > 0.5)
					{
						// fAvg is a plain sum used only for the test below; the mean itself comes
						// from the sine and cosine sums.
						fAvg += ptGps.Direction;
						fSin += Math.Sin(ptGps.Direction * Math.PI / 180);
						fCos += Math.Cos(ptGps.Direction * Math.PI / 180);
						iLen++;
					}
				}
				// If no point qualified, or the plain heading sum is not positive (for example
				// when all headings are 0), Degree keeps its previous value.
				if (fAvg > 0 && iLen > 0)
				{
					// The wind is taken as the opposite of the mean heading. Example: a mean of
					// 100 gives 280. The headings are averaged as directions, so 350 and 10 give
					// a mean of 0, and Atan2's -180..180 becomes 0..360 with the 180 added.
					this.Degree = (int)Math.Round(Math.Atan2(fSin, fCos) * 180 / Math.PI, 0);
					this.Degree += 180;
					// Examples: headings 80 and 100 give an Atan2 of 90, so Degree becomes 270. A
					// mean of 180 gives 360, which is folded here to 0.
					this.Degree %= 360;
				}
			}
		}

		/// <summary>
		/// Markierung
		/// </summary>
		public GpsPoint Mark
		{
			set
			{
				// Swapping null for a zero point lets PaintPolar read Speed without a null check;
				// Invalidate schedules a repaint.
				this.ptGpsMark = value == null? new GpsPoint(0, 0, 0, DateTime.MinValue):value;
				this.Invalidate();
			}
			get
			{
				return this.ptGpsMark;
			}
		}

		/// <summary>
		/// Malen der Diagrammgrafik
		/// </summary>
		public void PaintPolar(Graphics g)
		{
			// Nothing is drawn until LoadTrack has created Image and has received a non-null
			// track.
			if (this.Image != null && this.arTrack != null)
			{
				// Looks up the strings resource of this type's namespace in the running assembly,
				// which supplies the POLAR_DOWNWIND and POLAR_UPWIND captions.
				ResourceManager resManager = new ResourceManager(this.GetType().Namespace+".strings", System.Reflection.Assembly.GetExecutingAssembly());
				// Covers the whole control, hiding the image that base.OnPaint drew underneath.
				g.FillRectangle(Brushes.White, 0, 0, this.Width, this.Height);

				// margin is a fixed space in pixels between the outer circle and the ring that
				// stands for maxSpeed.
				int margin = 25;
				// The chart is a circle whose diameter iSide is the smaller side, centred in the
				// control. maxSpeed maps to radius iSide/2 - margin.
				int iSide = this.Height > this.Width ? this.Width: this.Height;
				PointF ptCenter = new Point(this.Width / 2, this.Height / 2);
				g.DrawEllipse(Pens.DarkBlue, ptCenter.X - iSide / 2, ptCenter.Y - iSide / 2, iSide, iSide);
				g.DrawLine(Pens.Gray, ptCenter.X - iSide / 2 + margin, ptCenter.Y, ptCenter.X + iSide / 2 - margin, ptCenter.Y);
				g.DrawLine(Pens.Gray, ptCenter.X, ptCenter.Y - iSide / 2 + margin, ptCenter.X, ptCenter.Y + iSide / 2 - margin);

				// Gradangaben
				for (int i = 0; i < 360; i+=5)
				{
					// Multiples of 90 get no tick. Multiples of 10 get a 10 px tick and the 5s
					// between them get 5 px. Each tick is drawn at the top and turned about the
					// centre, clockwise on screen for positive angles.
					if (i % 90 != 0)
					{
						int iLen = i % 10 == 0? 10:5;
						GraphicsPath gp = new GraphicsPath();
						gp.AddLine(ptCenter.X, ptCenter.Y - iSide / 2, ptCenter.X, ptCenter.Y - iSide / 2 + iLen);
						Matrix m = new Matrix();
						m.RotateAt(i, ptCenter);
						gp.Transform(m);
						g.DrawPath(Pens.DarkBlue, gp);
						m.Dispose();
						gp.Dispose();
					}
				}


				Font font = new Font("Times New Roman", 8);
				string sText = string.Empty;
				SizeF sStrSize = System.Drawing.SizeF.Empty;
				RectangleF rcDraw = RectangleF.Empty;

				// Turns 0 into 360. The labels below add 180 and take % 360, so 0 and 360 produce
				// the same text.
				if (this.Degree < 1 || this.Degree > 360)
					this.Degree = 360;
				// About 0.7071, so radius45 * iSide/2 puts a label on the circle along a 45 degree
				// diagonal.
				float radius45 = (float)Math.Sin(Math.PI/4);


				// The label at angle k clockwise from the top shows (k + Degree + 180) % 360, so
				// the top shows Degree + 180. Example: Degree 270 gives 90 at the top, 180 at the
				// right and 0 at the bottom. Each rectangle is shifted by the text size so the
				// text sits inside the circle.
				sText = ((this.Degree+180) % 360).ToString("0")+"°";
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X - (sStrSize.Width / 2),ptCenter.Y - (iSide / 2),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);
				// The trailing spaces here and the leading spaces on the left diagonals keep the
				// text off the circle's edge.
				sText = ((45 + this.Degree+180) % 360).ToString("0")+"° ";
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF((float)(ptCenter.X + radius45 * iSide / 2.0 - sStrSize.Width),(float)(ptCenter.Y - radius45 * iSide / 2.0),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);
				sText = ((90 + this.Degree+180) % 360).ToString("0")+"°";
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X + (iSide/2) - sStrSize.Width,ptCenter.Y - (sStrSize.Height / 2),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);
				sText = ((135 + this.Degree+180) % 360).ToString("0")+"° ";
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF((float)(ptCenter.X + radius45 * iSide / 2.0 - sStrSize.Width),(float)(ptCenter.Y + radius45 * iSide / 2.0 - sStrSize.Height),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);
				sText = ((180 + this.Degree+180) % 360).ToString("0")+"°";
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X - (sStrSize.Width / 2),ptCenter.Y + (iSide/2) - sStrSize.Height,sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);
				sText =" "+((225 + this.Degree+180) % 360).ToString("0")+"°";
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF((float)(ptCenter.X - radius45 * iSide / 2.0),(float)(ptCenter.Y + radius45 * iSide / 2.0 - sStrSize.Height),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);
				sText = ((270 + this.Degree+180) % 360).ToString("0")+"°";
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X - (iSide/2),ptCenter.Y - (sStrSize.Height / 2),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);
				sText =" "+((315 + this.Degree+180) % 360).ToString("0")+"°";
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF((float)(ptCenter.X - radius45 * iSide / 2.0),(float)(ptCenter.Y - radius45 * iSide / 2.0),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);

				// Text am Aussenrand
				sText = resManager.GetString("POLAR_DOWNWIND");
				// POLAR_DOWNWIND goes in the top-left corner of the square around the circle and
				// POLAR_UPWIND in the bottom-left corner.
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF((float)(ptCenter.X - (iSide/2.0)),(float)(ptCenter.Y - (iSide/2.0)),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);
				sText = resManager.GetString("POLAR_UPWIND");
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF((float)(ptCenter.X - (iSide/2.0)),(float)(ptCenter.Y + (iSide/2.0)) - sStrSize.Height,sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.DarkBlue, rcDraw);

				// Example: 23.4 becomes 30, so the ring labels show round values; a multiple of 10
				// stays the same.
				maxSpeed = Math.Ceiling(maxSpeed / 10) * 10;

				#region gestrichelte Kreise
				// Dashed pen for the odd tenths; the even tenths use the solid Pens.Gray.
				Pen pen = new Pen(Color.Gray,1.0f);
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				// Max-Strike
				g.DrawEllipse(Pens.Gray, ptCenter.X - iSide / 2 + margin, ptCenter.Y - iSide / 2 + margin, iSide - margin * 2, iSide - margin * 2);
				// Each ring label starts at the centre's x and sits at the top of its ring.
				sText = maxSpeed.ToString("0")+" "+JastaSettings.ToString(FrmMain.Settings.UnitLength)+"/"+JastaSettings.ToString(FrmMain.Settings.UnitTime);
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X,ptCenter.Y - (iSide / 2) + margin,sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.Black, rcDraw);

				// Ring k, for k from 1 to 9, shrinks the inner diameter D = iSide - 2*margin by
				// k*0.1*D and is inset by half of that on each side. Its radius is therefore (1 -
				// 0.1k) times the maxSpeed radius.
				g.DrawEllipse(pen, (float)(ptCenter.X - iSide / 2 + margin + 0.1 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.1 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.1 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.1 * (iSide - margin * 2)));
				g.DrawEllipse(Pens.Gray, (float)(ptCenter.X - iSide / 2 + margin + 0.2 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.2 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.2 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.2 * (iSide - margin * 2)));
				// Example: iSide 300 and margin 25 give D = 250. For the ring at 0.2 the inset is
				// 25 and the radius 100, which is 0.8 of 125, so the label reads 0.8 * maxSpeed.
				sText = ((0.8 * maxSpeed)).ToString("0")+" "+JastaSettings.ToString(FrmMain.Settings.UnitLength)+"/"+JastaSettings.ToString(FrmMain.Settings.UnitTime);
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X,(float)(ptCenter.Y - iSide / 2 + margin + 0.2 * (iSide - margin * 2) / 2),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.Black, rcDraw);

				g.DrawEllipse(pen, (float)(ptCenter.X - iSide / 2 + margin + 0.3 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.3 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.3 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.3 * (iSide - margin * 2)));
				g.DrawEllipse(Pens.Gray, (float)(ptCenter.X - iSide / 2 + margin + 0.4 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.4 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.4 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.4 * (iSide - margin * 2)));
				sText = ((0.6 * maxSpeed)).ToString("0")+" "+JastaSettings.ToString(FrmMain.Settings.UnitLength)+"/"+JastaSettings.ToString(FrmMain.Settings.UnitTime);
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X,(float)(ptCenter.Y - iSide / 2 + margin + 0.4 * (iSide - margin * 2) / 2),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.Black, rcDraw);

				g.DrawEllipse(pen, (float)(ptCenter.X - iSide / 2 + margin + 0.5 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.5 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.5 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.5 * (iSide - margin * 2)));
				g.DrawEllipse(Pens.Gray, (float)(ptCenter.X - iSide / 2 + margin + 0.6 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.6 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.6 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.6 * (iSide - margin * 2)));
				sText = ((0.4 * maxSpeed)).ToString("0")+" "+JastaSettings.ToString(FrmMain.Settings.UnitLength)+"/"+JastaSettings.ToString(FrmMain.Settings.UnitTime);
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X,(float)(ptCenter.Y - iSide / 2 + margin + 0.6 * (iSide - margin * 2) / 2),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.Black, rcDraw);

				g.DrawEllipse(pen, (float)(ptCenter.X - iSide / 2 + margin + 0.7 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.7 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.7 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.7 * (iSide - margin * 2)));
				g.DrawEllipse(Pens.Gray, (float)(ptCenter.X - iSide / 2 + margin + 0.8 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.8 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.8 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.8 * (iSide - margin * 2)));
				sText = ((0.2 * maxSpeed)).ToString("0")+" "+JastaSettings.ToString(FrmMain.Settings.UnitLength)+"/"+JastaSettings.ToString(FrmMain.Settings.UnitTime);
				sStrSize = g.MeasureString(sText, font);
				rcDraw = new RectangleF(ptCenter.X,(float)(ptCenter.Y - iSide / 2 + margin + 0.8 * (iSide - margin * 2) / 2),sStrSize.Width,sStrSize.Height);
				g.DrawString(sText, font, Brushes.Black, rcDraw);

				// The innermost ring, at 0.1 of maxSpeed, gets no label.
				g.DrawEllipse(pen, (float)(ptCenter.X - iSide / 2 + margin + 0.9 * (iSide - margin * 2) / 2), (float)(ptCenter.Y - iSide / 2 + margin + 0.9 * (iSide - margin * 2) / 2), (float)(iSide - margin * 2 - 0.9 * (iSide - margin * 2)), (float)(iSide - margin * 2 - 0.9 * (iSide - margin * 2)));
				#endregion

				pen.Dispose();
				font.Dispose();

				// Geschwindigkeits-Profil
				GraphicsPath gp1 = new GraphicsPath(FillMode.Winding);
				// Walks the headings from the highest key to the lowest, so the outline passes
				// through the spokes in that order.
				for (int i = this.slMaxSpeedDirection.Count - 1; i >= 0; i--)
				{
					int iDirection = int.Parse(this.slMaxSpeedDirection.GetKey(i).ToString());
					// The rotation is heading - Degree + 180, the same turn the labels use, so
					// heading Degree + 180 points straight up. Example: Degree 90 and heading 270
					// give 360, the top.
					iDirection -= Degree - 180;
					double iSpeed = double.Parse(this.slMaxSpeedDirection.GetByIndex(i).ToString());
					GraphicsPath gp = new GraphicsPath();
					// Scales speed to the inner ring. maxSpeed maps to radius iSide/2 -
					// margin, and zero maps to the centre.
					PointF pt = new PointF(ptCenter.X, (float)(ptCenter.Y - (iSpeed * (iSide/2 - margin)/maxSpeed)));
					gp.AddLine(ptCenter, pt);
					Matrix m = new Matrix();
					m.RotateAt(iDirection, ptCenter);
					gp.Transform(m);
					g.DrawPath(Pens.DarkBlue, gp);

					// The first segment starts at the centre. Each later one joins the last point
					// of gp1 to the new tip, which is read from gp.PathPoints[1] after the
					// rotation.
					if (gp1.PointCount > 0)
					{
						gp1.AddLine(gp1.PathPoints[gp1.PathPoints.Length - 1], gp.PathPoints[1]);
					}
					else
					{
						gp1.AddLine(ptCenter, gp.PathPoints[1]);
					}
					m.Dispose();
					gp.Dispose();
				}
				if (gp1.PointCount > 0)
				{
					// DrawCurve fits a spline through gp1's points starting at the centre, and the
					// outline is left open.
					g.DrawCurve(Pens.DarkBlue, gp1.PathPoints);

					// Ist ein GpsPoint markiert
					if (ptGpsMark.Speed > 0)
					{
						GraphicsPath gpMark = new GraphicsPath();
						// A mark is drawn only when the profile has points and the marked speed is
						// above 0. Its length uses the same scale as the spokes.
						PointF ptMark = new PointF(ptCenter.X, (float)(ptCenter.Y - (ptGpsMark.Speed * (iSide/2 - margin)/maxSpeed)));
						// The marked point is rotated the same way as the spokes.
						int Direction = Convert.ToInt32((ptGpsMark.Direction - this.Degree + 180) % 360);
						gpMark.AddLine(ptCenter, ptMark);
						Matrix m = new Matrix();
						m.RotateAt(Direction, ptCenter);
						gpMark.Transform(m);
						Pen pen_Mark = new Pen(Color.Red, 2.0f);
						g.DrawPath(pen_Mark, gpMark);
						pen_Mark.Dispose();
						m.Dispose();
						gpMark.Dispose();
					}
				}
				gp1.Dispose();
			}
		}

		/// <summary>
		/// Overridden method called when the control must paint itself
		/// </summary>
		/// <param name="e">event argument (holds info on changed areas, and a Graphics object to paint with)</param>
		protected override void OnPaint(PaintEventArgs e) 
		{
			// base.OnPaint draws the stretched Image first, and PaintPolar then paints over it.
			base.OnPaint(e);
			
			// Skipped in the designer, which has no track to show.
			if (!this.DesignMode)
				this.PaintPolar(e.Graphics);
		}
	}
}
