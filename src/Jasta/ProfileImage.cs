/*
 * Holds a track of GpsPoints and draws its altitude profile as a filled area chart on a fixed 1000
 * by 200 white image. LoadTrack stores the track, computes the maximum altitude and the distances
 * spent climbing and descending, and replaces the image. PaintProfile runs from OnPaint and for
 * callers that render into their own bitmap. It scales the track to the image and fills in red the
 * stretch up to the mark. DistanceToPoint applies the same horizontal scale, so callers can map a
 * track distance to a pixel column.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Jasta
{
    public class ProfileImage : System.Windows.Forms.PictureBox
    {
        /// <summary>
        /// These hold the results of the last LoadTrack. maxHeight starts at zero, so a track whose
        /// altitudes are all at or below zero leaves it at zero.
        /// </summary>
        private ArrayList arTrack=null;
        private double maxHeight = 0.0;
        private double upwardDistance = 0.0;
        private double downwardDistance = 0.0;

        public double MaxHeight
        {
            get
            {
                return maxHeight;
            }
        }
        public double UpwardDistance
        {
            get
            {
                return upwardDistance;
            }
        }
        public double DownwardDistance
        {
            get
            {
                return downwardDistance;
            }
        }

        /// <summary>
        /// Mark is never null; the setter replaces null with a point built the same way as this
        /// initial one.
        /// </summary>
        private GpsPoint ptGpsMark = new GpsPoint(0.0, 0.0, 0.0, DateTime.MinValue);

        public ProfileImage()
        {
        }

        /// <summary>
        /// Converts a distance (GpsPoint.HDistanceTrack) to the corresponding point in the profile image.
        /// </summary>
        /// <param name="distance">Distance</param>
        /// <returns>Point</returns>
        public Point DistanceToPoint(double distance)
        {
            double scaleWidth=0.0;

            // The scale is image width over the last point's track distance. For example, with
            // width 1000, the last point at 20 and the first at 0, a distance of 5 maps to X =
            // 250. Y is always 0, and a missing or empty track gives Point.Empty.
            if((arTrack!=null) && (arTrack.Count>0))
            {
                GpsPoint gpsFirst=(GpsPoint)arTrack[0];
                GpsPoint gpsLast=(GpsPoint)arTrack[arTrack.Count-1];

                scaleWidth = (double)Image.Width/gpsLast.HDistanceTrack;

                return new Point((int)((distance - gpsFirst.HDistanceTrack) * scaleWidth), 0);
            }
            else
            {
                return Point.Empty;
            }
        }

        /// <summary>
        /// Loads the profile graphics.
        /// </summary>
        /// <param name="arTrack">Contains GpsPoints with the profile values.</param>
        public void LoadTrack(ArrayList arTrack)
        {
            this.arTrack = arTrack;
            maxHeight = 0.0;
            upwardDistance = 0.0;
            downwardDistance = 0.0;

            GpsPoint gpsPrev=null;
            if(this.arTrack!=null)
            {
                for(int i=0; i<this.arTrack.Count; i++)
                {
                    GpsPoint gpsPoint = (GpsPoint)this.arTrack[i];
                    if(gpsPoint.Altitude>maxHeight)
                    {
                        maxHeight=gpsPoint.Altitude;
                    }
                    // A point's DeltaS counts as climbing when its altitude is above the previous
                    // point's and as descending when it is below. Equal altitudes add to neither,
                    // and the first point adds nothing.
                    if(gpsPrev!=null)
                    {
                        if(gpsPrev.Altitude < gpsPoint.Altitude)
                        {
                            upwardDistance += gpsPoint.DeltaS;
                        }
                        if(gpsPrev.Altitude > gpsPoint.Altitude)
                        {
                            downwardDistance += gpsPoint.DeltaS;
                        }
                    }
                    gpsPrev = gpsPoint;
                }
            }

            // A fresh white 1000 by 200 image replaces the old one, which is disposed only after
            // the new one is assigned. The control is then sized to match, so the panel can scroll
            // across it.
            Bitmap bitmap = new Bitmap(1000, 200);
            Image previous = Image;
            Image = Image.FromHbitmap(bitmap.GetHbitmap(Color.White));
            bitmap.Dispose();
            if(previous!=null)
            {
                previous.Dispose();
            }
            Size = new Size(Image.Width, Image.Height);
        }

        /// <summary>
        /// The number of track points.
        /// </summary>
        /// <returns>Count</returns>
        public int CountTrackPoints()
        {
            if(arTrack==null)
            {
                return 0;
            }
            return arTrack.Count;
        }

        /// <summary>
        /// Gets the track point at a given index.
        /// </summary>
        /// <param name="idx">Index</param>
        /// <returns>GpsPoint</returns>
        public GpsPoint GetTrackPointAt(int idx)
        {
            // An index out of range, or any index when no track is loaded, returns null rather
            // than throwing.
            if(idx<0 || idx>=CountTrackPoints())
            {
                return null;
            }
            return ((GpsPoint)arTrack[idx]);
        }

        /// <summary>
        /// Highlights (red) the part before the marker or the given point.
        /// Only for GPS.
        /// </summary>
        public GpsPoint Mark
        {
            get
            {
                return ptGpsMark;
            }
            set
            {
                // Null becomes a zeroed point, and Invalidate repaints so the red highlight
                // follows the new mark.
                ptGpsMark = (value!=null) ? value : new GpsPoint(0.0, 0.0, 0.0, DateTime.MinValue);
                Invalidate();
            }
        }

        public void PaintProfile(Graphics g)
        {
            // Starting at the bottom-left corner makes the first segment rise from the baseline,
            // so the path encloses the area under the profile.
            Point prev=new Point(0, Image.Height);
            if((arTrack!=null) && (arTrack.Count>0))
            {
                double maxH=Image.Height;
                // maxH doubles from the image height until it reaches the highest altitude in the
                // height unit. For example, a peak of 750 gives 200, 400, 800, so scaleHeight is
                // 200/800 = 0.25. Peaks up to 200 keep one pixel per unit.
                for(double testHeight=FrmCalc.ConvDistance(maxHeight, UnitsLength.Meter, FrmMain.Settings.UnitHeight); testHeight>maxH; maxH*=2);

                GpsPoint gpsFirst=(GpsPoint)arTrack[0];
                GpsPoint gpsLast=(GpsPoint)arTrack[arTrack.Count-1];
                double scaleWidth=(double)Image.Width/gpsLast.HDistanceTrack;
                double scaleHeight=(maxH>Image.Height) ? (double)Image.Height/maxH : 1.0;

                GraphicsPath graphicsPath = new GraphicsPath(FillMode.Winding);
                GraphicsPath graphicsPathSelected = new GraphicsPath(FillMode.Winding);
                for(int i=0; i<arTrack.Count; i++)
                {
                    GpsPoint gpsPoint = (GpsPoint)arTrack[i];
                    Point point = new Point((int)((gpsPoint.HDistanceTrack - gpsFirst.HDistanceTrack) * scaleWidth), (int)(Image.Height - FrmCalc.ConvDistance(gpsPoint.Altitude, UnitsLength.Meter, FrmMain.Settings.UnitHeight) * scaleHeight));
                    graphicsPath.AddLine(prev, point);

                    // Points up to and including the mark, ordered by segment number and then
                    // point number, join the red path. At the mark itself the path drops to the
                    // baseline and closes.
                    if(!ptGpsMark.IsEmpty)
                    {
                        if((gpsPoint.SegmentNr<ptGpsMark.SegmentNr) || ((ptGpsMark.SegmentNr==gpsPoint.SegmentNr) && (gpsPoint.PointNr<=ptGpsMark.PointNr)))
                        {
                            graphicsPathSelected.AddLine(prev, point);
                            if((ptGpsMark.SegmentNr==gpsPoint.SegmentNr) && (ptGpsMark.PointNr==gpsPoint.PointNr))
                            {
                                graphicsPathSelected.AddLine(point, new Point(point.X, Image.Height));
                                graphicsPathSelected.CloseFigure();
                            }
                        }
                    }

                    prev = point;
                }
                // Closing down to the bottom-right corner turns the profile line into a fillable
                // area.
                graphicsPath.AddLine(prev, new Point(Image.Width, Image.Height));
                graphicsPath.CloseFigure();

                // Drawing order matters: white background, then the blue area, then the red
                // selection over it, then the black outline on top.
                g.FillRectangle(Brushes.White, 0, 0, Image.Width, Image.Height);
                g.FillPath(Brushes.Blue, graphicsPath);
                g.FillPath(Brushes.Red, graphicsPathSelected);
                g.DrawPath(Pens.Black, graphicsPath);
                graphicsPath.Dispose();
                graphicsPathSelected.Dispose();
                // Gray lines at a quarter, half and three quarters of the height are each labelled
                // with the altitude they stand for in the height unit, from maxH at the top down
                // to maxH/4.
                g.DrawLine(Pens.Gray, new Point(0, Image.Height / 4), new Point(Image.Width, Image.Height / 4));
                g.DrawLine(Pens.Gray, new Point(0, Image.Height / 2), new Point(Image.Width, Image.Height / 2));
                g.DrawLine(Pens.Gray, new Point(0, Image.Height / 4 * 3), new Point(Image.Width, Image.Height / 4 * 3));
                Font f = new Font("Times New Roman", 6);
                g.DrawString(String.Format("{0:0.0} {1}", maxH, JastaSettings.ToString(FrmMain.Settings.UnitHeight)), f, Brushes.Black, 0, 1);
                g.DrawString(String.Format("{0:0.0} {1}", maxH/4*3, JastaSettings.ToString(FrmMain.Settings.UnitHeight)), f, Brushes.Black, 0, Image.Height / 4 + 1);
                g.DrawString(String.Format("{0:0.0} {1}", maxH/2, JastaSettings.ToString(FrmMain.Settings.UnitHeight)), f, Brushes.Black, 0, Image.Height / 2 + 1);
                g.DrawString(String.Format("{0:0.0} {1}", maxH/4, JastaSettings.ToString(FrmMain.Settings.UnitHeight)), f, Brushes.Black, 0, Image.Height / 4 * 3 + 1);
                f.Dispose();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint (e);

            // The profile is drawn over the base painting only at run time, not in the designer.
            if(!DesignMode)
            {
                PaintProfile(e.Graphics);
            }
        }
    }
}
