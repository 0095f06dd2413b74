/*
 * Holds the file-system facts and track statistics for one GPX or NMEA file, plus a nested
 * read-only view of them with localized labels. Assigning FullPath fills the size and timestamps
 * from disk; everything else (counts, bounding box, altitudes, trip, speeds, intervals) is only
 * stored through public setters and never computed here. ClearFileInfo and ClearTrackInfo reset
 * those two groups independently, so a caller can reload one without touching the other.
 * GpxFileInfoDisplay reads the wrapped instance on every property access, appends unit names from
 * the current settings and converts altitudes from meters for display.
 */
namespace Jasta {

    using System;
    using System.Reflection;
    using System.Resources;

    using Shared.Tools.Globalize;

    public class GpxFileInfo {
        /// <summary>
        /// The two source formats; ClearFileInfo sets the value back to GPX.
        /// </summary>
        public enum FileType {
            GPX,
            NMEA
        }

        /// <summary>
        /// ClearFileInfo resets this to Ok; the other values are only ever set by callers through
        /// Status or the public field.
        /// </summary>
        public enum FileStatus {
            Ok,
            Error,
            Skip,
            SkipAll
        }

        /// <summary>
        /// Public field backing the Type property, so writing either one has the same effect.
        /// </summary>
        public FileType type;

        public FileStatus status;

        /// <summary>
        /// Read-only wrapper whose properties carry GlobalizedProperty keys for name, category and
        /// description in the Jasta.strings table. Every getter reads the wrapped GpxFileInfo at
        /// call time, so the view always reflects the current values and needs no refresh after the
        /// underlying object changes.
        /// </summary>
        public class GpxFileInfoDisplay : GlobalizedObject {
            private ResourceManager resStrings;

            GpxFileInfo gpxFileInfo = new GpxFileInfo();

            public GpxFileInfoDisplay(GpxFileInfo gfi) {
                // GetType returns the runtime type, whose namespace is Jasta, so the base name
                // becomes "Jasta.strings", the same table named in each attribute.
                resStrings = new ResourceManager(base.GetType().Namespace + ".strings", Assembly.GetExecutingAssembly());
                gpxFileInfo = gfi;
            }

            [GlobalizedProperty("PROP_PATH_NAME", Category = "PROP_GPXFILE_CAT", Description = "PROP_PATH_DESC", Table = "Jasta.strings")]
            public string FullPath { get { return gpxFileInfo.FullPath; } }
            /// <summary>
            /// The custom format groups the digits with the current culture's separator and prints
            /// at least one digit, e.g. 1234567 becomes "1,234,567" and 0 becomes "0".
            /// </summary>
            [GlobalizedProperty("PROP_FILESIZE_NAME", Category = "PROP_GPXFILE_CAT", Description = "PROP_FILESIZE_DESC", Table = "Jasta.strings")]
            public string FileSize { get { return gpxFileInfo.FileSize.ToString("###,###,##0"); } }
            [GlobalizedProperty("PROP_FILEDTWRITE_NAME", Category = "PROP_GPXFILE_CAT", Description = "PROP_FILEDTWRITE_DESC", Table = "Jasta.strings")]
            public DateTime FileWriteTime { get { return gpxFileInfo.lastWriteTime; } }
            [GlobalizedProperty("PROP_WAYPOINTS_NAME", Category = "PROP_GPXFILE_CAT", Description = "PROP_WAYPOINTS_DESC", Table = "Jasta.strings")]
            public int WaypointCount { get { return gpxFileInfo.WaypointCount; } }
            [GlobalizedProperty("PROP_TRACKS_NAME", Category = "PROP_GPXFILE_CAT", Description = "PROP_TRACKS_DESC", Table = "Jasta.strings")]
            public int TrackCount { get { return gpxFileInfo.TrackCount; } }


            /// <summary>
            /// Trip and the two speeds are printed exactly as stored, followed by the unit name
            /// from the current settings; no conversion happens here, so the number matches the
            /// label only if it was stored in that unit.
            /// </summary>
            [GlobalizedProperty("PROP_TRIP_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_TRIP_DESC", Table = "Jasta.strings")]
            public string Trip { get { return gpxFileInfo.Trip.ToString() + " " + JastaSettings.ToString(FrmMain.Settings.UnitLength); } }
            [GlobalizedProperty("PROP_AVGSPEED_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_AVGSPEED_DESC", Table = "Jasta.strings")]
            public string AvgSpeed { get { return gpxFileInfo.AvgSpeed.ToString() + " " + JastaSettings.ToString(FrmMain.Settings.UnitSpeed); } }
            [GlobalizedProperty("PROP_MAXSPEED_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_MAXSPEED_DESC", Table = "Jasta.strings")]
            public string MaxSpeed { get { return gpxFileInfo.MaxSpeed.ToString() + " " + JastaSettings.ToString(FrmMain.Settings.UnitSpeed); } }
            [GlobalizedProperty("PROP_RECINTMIN_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_RECINTMIN_DESC", Table = "Jasta.strings")]
            public TimeSpan MinInterval { get { return gpxFileInfo.MinInterval; } }
            [GlobalizedProperty("PROP_RECINTMAX_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_RECINTMAX_DESC", Table = "Jasta.strings")]
            public TimeSpan MaxInterval { get { return gpxFileInfo.MaxInterval; } }
            /// <summary>
            /// Altitudes are converted from meters into the configured height unit before printing,
            /// so the stored altitude values are treated as meters.
            /// </summary>
            [GlobalizedProperty("PROP_MAXALT_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_MAXALT_DESC", Table = "Jasta.strings")]
            public string MaxAltitude { get {
                    return FrmCalc.ConvDistance(gpxFileInfo.AltitudeMax, UnitsLength.Meter, FrmMain.Settings.UnitHeight).ToString() + " " + JastaSettings.ToString(FrmMain.Settings.UnitHeight); } }
            [GlobalizedProperty("PROP_MINALT_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_MINALT_DESC", Table = "Jasta.strings")]
            public string MinAltitude { get { return FrmCalc.ConvDistance(gpxFileInfo.AltitudeMin, UnitsLength.Meter, FrmMain.Settings.UnitHeight).ToString() + " " + JastaSettings.ToString(FrmMain.Settings.UnitHeight); } }
            [GlobalizedProperty("PROP_UPALT_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_UPALT_DESC", Table = "Jasta.strings")]
            public string UpAltitude { get { return FrmCalc.ConvDistance(gpxFileInfo.AltitudeUp, UnitsLength.Meter, FrmMain.Settings.UnitHeight).ToString() + " " + JastaSettings.ToString(FrmMain.Settings.UnitHeight); } }
            [GlobalizedProperty("PROP_DOWNALT_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_DOWNALT_DESC", Table = "Jasta.strings")]
            public string DownAltitude { get { return FrmCalc.ConvDistance(gpxFileInfo.AltitudeDown, UnitsLength.Meter, FrmMain.Settings.UnitHeight).ToString() + " " + JastaSettings.ToString(FrmMain.Settings.UnitHeight); } }

            /// <summary>
            /// Bounding box values are returned raw, with no unit or formatting applied.
            /// </summary>
            [GlobalizedProperty("PROP_MINLAT_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_MINLAT_DESC", Table = "Jasta.strings")]
            public double LatitudeMin { get { return gpxFileInfo.MinLatitude; } }
            [GlobalizedProperty("PROP_MAXLAT_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_MAXLAT_DESC", Table = "Jasta.strings")]
            public double LatitudeMax { get { return gpxFileInfo.MaxLatitude; } }
            [GlobalizedProperty("PROP_MINLON_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_MINLON_DESC", Table = "Jasta.strings")]
            public double LongitudeMin { get { return gpxFileInfo.MinLongitude; } }
            [GlobalizedProperty("PROP_MAXLON_NAME", Category = "PROP_GPXTRACK_CAT", Description = "PROP_MAXLON_DESC", Table = "Jasta.strings")]
            public double LongitudeMax { get { return gpxFileInfo.MaxLongitude; } }
        }

        /// <summary>
        /// These initial values match what ClearFileInfo writes, and the FullPath setter writes
        /// them again before it reads the file.
        /// </summary>
        protected string path = string.Empty;
        protected long size = 0;
        protected DateTime lastWriteTime = DateTime.MinValue;
        protected DateTime creationTime = DateTime.MinValue;
        protected DateTime lastAccessTime = DateTime.MinValue;
        /// <summary>
        /// Set only by callers through TrackCount and WaypointCount; reset to 0 by ClearFileInfo.
        /// </summary>
        protected int trackCount;
        protected int waypointCount;
        private double minLatitude;
        /// <summary>
        /// The minimum latitude and longitude start at 0 here but at 999999 after ClearTrackInfo,
        /// and the maximum at -999999, so bounds before the first clear differ from bounds after a clear.
        /// </summary>
        private double maxLatitude = 999999;
        private double minLongitude;
        private double maxLongitude = 999999;

        /// <summary>
        /// NaN marks that no altitude has been stored yet; ClearTrackInfo restores NaN.
        /// </summary>
        private double altMin = double.NaN;
        private double altMax = double.NaN;
        /// <summary>
        /// Stored values only; TripUp and TripDown are kept apart from AltitudeUp and AltitudeDown,
        /// which hold the climb and descent themselves.
        /// </summary>
        protected double maxSpeed;
        protected double avgSpeed;
        protected double trip;
        protected double tripDown;
        protected double tripUp;
        protected double altDown;
        protected double altUp;

        /// <summary>
        /// Zero until a caller stores the shortest and longest recording intervals; ClearTrackInfo
        /// sets both back to Zero.
        /// </summary>
        protected TimeSpan minInterval = TimeSpan.Zero;
        protected TimeSpan maxInterval = TimeSpan.Zero;


        public GpxFileInfo() {
        }

        /// <summary>
        /// Resets path, type, status, size, the three timestamps and both counts; the track
        /// statistics are left unchanged.
        /// </summary>
        public void ClearFileInfo() {
            path = string.Empty;
            type = FileType.GPX;
            status = FileStatus.Ok;
            size = 0;
            lastWriteTime = System.DateTime.MinValue;
            creationTime = System.DateTime.MinValue;
            lastAccessTime = System.DateTime.MinValue;
            trackCount = 0;
            waypointCount = 0;
        }
        /// <summary>
        /// Sets the minima to 999999 and the maxima to -999999, so any real latitude (-90..90) or
        /// longitude (-180..180) lies below the stored minimum and above the stored maximum. Path,
        /// size and counts are left unchanged.
        /// </summary>
        public void ClearTrackInfo() {
            minLatitude = 999999;
            maxLatitude = -999999;
            minLongitude = 999999;
            maxLongitude = -999999;
            altMin = double.NaN;
            altMax = double.NaN;
            maxSpeed = 0;
            avgSpeed = 0;
            trip = 0;
            tripDown = 0;
            tripUp = 0;
            altDown = 0;
            altUp = 0;
            minInterval = TimeSpan.Zero;
            maxInterval = TimeSpan.Zero;
        }

        /// <summary>
        /// Wrapper over the public type field.
        /// </summary>
        public FileType Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }

        /// <summary>
        /// Wrapper over the public status field.
        /// </summary>
        public FileStatus Status {
            get {
                return status;
            }
            set {
                status = value;
            }
        }

        /// <summary>
        /// Assigning a path is the only way the size and timestamps change.
        /// </summary>
        public string FullPath {
            get {
                return path;
            }
            set {
                // Old metadata is cleared first so that a path to a missing file leaves size 0 and
                // MinValue times instead of values from the previous file.
                size = 0;
                lastWriteTime = DateTime.MinValue;
                creationTime = DateTime.MinValue;
                lastAccessTime = DateTime.MinValue;
                path = value;
                // The file is read once at assignment; later changes on disk are not seen until
                // FullPath is set again.
                if (System.IO.File.Exists(path)) {
                    System.IO.FileInfo fi = new System.IO.FileInfo(path);
                    size = fi.Length;
                    lastWriteTime = fi.LastWriteTime;
                    creationTime = fi.CreationTime;
                    lastAccessTime = fi.LastAccessTime;
                }
            }
        }

        /// <summary>
        /// Name without directory or extension, e.g. "C:\tracks\run.gpx" gives "run".
        /// </summary>
        public string FileName {
            get {
                return System.IO.Path.GetFileNameWithoutExtension(path);
            }
        }

        /// <summary>
        /// Directory part of the path, e.g. "C:\tracks\run.gpx" gives "C:\tracks".
        /// </summary>
        public string DirectoryName {
            get {
                return System.IO.Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Read-only; the value comes from the FullPath setter.
        /// </summary>
        public long FileSize {
            get {
                return size;
            }
        }

        public DateTime LastWriteTime {
            get {
                return lastWriteTime;
            }
        }
        public DateTime LastAccessTime {
            get {
                return lastAccessTime;
            }
        }
        public DateTime CreationTime {
            get {
                return creationTime;
            }
        }

        /// <summary>
        /// Set by callers; ClearFileInfo resets the count to 0.
        /// </summary>
        public int TrackCount {
            get {
                return trackCount;
            }
            set {
                trackCount = value;
            }
        }
        public int WaypointCount {
            get {
                return waypointCount;
            }
            set {
                waypointCount = value;
            }
        }

        /// <summary>
        /// Plain stored bounds; ClearTrackInfo sets them to the 999999 / -999999 sentinels.
        /// </summary>
        public double MinLatitude {
            get {
                return minLatitude;
            }
            set {
                minLatitude = value;
            }
        }
        public double MaxLatitude {
            get {
                return maxLatitude;
            }
            set {
                maxLatitude = value;
            }
        }
        public double MinLongitude {
            get {
                return minLongitude;
            }
            set {
                minLongitude = value;
            }
        }
        public double MaxLongitude {
            get {
                return maxLongitude;
            }
            set {
                maxLongitude = value;
            }
        }

        /// <summary>
        /// Stored in meters, as the display wrapper converts from meters; NaN after a reset.
        /// </summary>
        public double AltitudeMin {
            get {
                return altMin;
            }
            set {
                altMin = value;
            }
        }

        public double AltitudeMax {
            get {
                return altMax;
            }
            set {
                altMax = value;
            }
        }
        /// <summary>
        /// Total climb, reset to 0 by ClearTrackInfo.
        /// </summary>
        public double AltitudeUp {
            get {
                return altUp;
            }
            set {
                altUp = value;
            }
        }
        public double AltitudeDown {
            get {
                return altDown;
            }
            set {
                altDown = value;
            }
        }
        /// <summary>
        /// Total track length; the display wrapper labels it with the configured length unit
        /// without converting it.
        /// </summary>
        public double Trip {
            get {
                return trip;
            }
            set {
                trip = value;
            }
        }
        public double TripDown {
            get {
                return tripDown;
            }
            set {
                tripDown = value;
            }
        }
        public double TripUp {
            get {
                return tripUp;
            }
            set {
                tripUp = value;
            }
        }
        /// <summary>
        /// Average and maximum speed, shown with the configured speed unit and without conversion.
        /// </summary>
        public double AvgSpeed {
            get {
                return avgSpeed;
            }
            set {
                avgSpeed = value;
            }
        }
        public double MaxSpeed {
            get {
                return maxSpeed;
            }
            set {
                maxSpeed = value;
            }
        }
        /// <summary>
        /// Shortest and longest interval between recorded points; both Zero after a reset.
        /// </summary>
        public TimeSpan MinInterval {
            get {
                return minInterval;
            }
            set {
                minInterval = value;
            }
        }
        public TimeSpan MaxInterval {
            get {
                return maxInterval;
            }
            set {
                maxInterval = value;
            }
        }
    }
}
