/*
 * Reads a fixed set of EXIF tags from a System.Drawing Image once, during construction, and caches
 * each one in a private field that a read-only property returns. LoadProperties decodes each tag
 * with PropertyTag.getValue, casts it to the type it expects, and stores a display string. For
 * exposure program, flash and metering mode, the display string is looked up in the
 * "Shared.Tools.Exif.strings" resources. Because the getters only return cached fields, the image
 * is not read after construction, which lets the filename constructor dispose it at once.
 */
using Shared.Tools.Globalize;
using System;
using System.Drawing;
using System.Resources;

namespace Shared.Tools.Exif {
	/// <summary>
	/// Every public property carries a GlobalizedProperty attribute whose Table is the same
	/// resource base name that resStrings loads, with separate keys for its name, category and
	/// description.
	/// </summary>
	public class ExifInfo : GlobalizedObject {
		/// <summary>
		/// After the filename constructor this refers to a disposed Image, so no code that runs
		/// after construction may read from it.
		/// </summary>
		readonly Image image;
		/// <summary>
		/// Used only for the enumerated tags. ResourceManager.GetString returns null for a key it
		/// cannot find, so an unlisted tag value leaves that property null rather than an error
		/// message.
		/// </summary>
		private ResourceManager resStrings = new ResourceManager("Shared.Tools.Exif.strings", typeof(ExifInfo).Assembly);
		//Data
		private ushort isoSpeed;
		/// <summary>
		/// Taken from the Image itself rather than from EXIF tags, so these are filled even when
		/// every tag read fails.
		/// </summary>
		private float xResolution, yResolution;
		private int imageHeight, imageWidth;
		//Strings
		private string equipMake = string.Empty;
		private string equipModel = string.Empty;
		/// <summary>
		/// Stays DateTime.MinValue when the tag is missing or does not parse; only the formatted
		/// string beside it is exposed.
		/// </summary>
		private DateTime dtCreate = DateTime.MinValue;
		private string sdtCreate = string.Empty;
		private DateTime dtOrig = DateTime.MinValue;
		private string sdtOrig = string.Empty;
		private DateTime dtDigitized = DateTime.MinValue;
		private string sdtDigitized = string.Empty;
		private string exposureProg = string.Empty;
		/// <summary>
		/// Starts as a zero Fraction so the field is never null when the tag cannot be read.
		/// </summary>
		private Fraction exposureTime = new Fraction(0);
		private string sexposureTime = string.Empty;
		private string sisoSpeed = string.Empty;
		private Fraction focalLength = new Fraction(0);
		private string sfocalLength = string.Empty;
		private string flash = string.Empty;
		private string meteringMode = string.Empty;
		private ImgOrientation orientation = ImgOrientation.Top_left;

		/// <summary>
		/// The caller keeps ownership of the Image; it is not disposed here and must stay valid
		/// until LoadProperties returns.
		/// </summary>
		public ExifInfo(Image image) {
			this.image = image;
			LoadProperties();
		}

		/// <summary>
		/// The Image opened here is disposed once its properties are read, so the file is not
		/// kept open.
		/// </summary>
		public ExifInfo(string filename) {
			// Image.FromFile throws for a missing or unreadable file, and nothing here catches it,
			// so the constructor fails.
			image = Image.FromFile(filename);
			LoadProperties();
			image.Dispose();
		}
		/// <summary>
		/// Each tag is read in its own try block, so one missing or malformed tag never stops the
		/// rest. On failure the display string holds the exception message instead of a value.
		/// Orientation failures are swallowed and it stays Top_left.
		/// </summary>
		private void LoadProperties() {
			// Holds the raw number of each enumerated tag in turn, reused by exposure program,
			// flash and metering.
			ushort index = 0;
			try {
				// GetPropertyItem throws when the image lacks the tag, and the cast throws if
				// getValue returns another type. Either message becomes the displayed value.
				equipMake = (string)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.EquipMake));
			}
			catch (Exception ex) {
				equipMake = ex.Message;
			}
			try {
				equipModel = (string)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.EquipModel));
			}
			catch (Exception ex) {
				equipModel = ex.Message;
			}
			try {
				// Depends on getValue stripping the ASCII terminator; a trailing NUL would make
				// the last int.Parse fail.
				dtCreate = ExifDTToDateTime((string)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.DateTime)));
				// Formatted with the current culture's long date and long time patterns, joined by
				// a comma.
				sdtCreate = dtCreate.ToLongDateString() + ", " + dtCreate.ToLongTimeString();
			}
			catch (Exception ex) {
				sdtCreate = ex.Message;
			}
			try {
				dtOrig = ExifDTToDateTime((string)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.DateTimeOrig)));
				sdtOrig = dtOrig.ToLongDateString() + ", " + dtOrig.ToLongTimeString();
			}
			catch (Exception ex) {
				sdtOrig = ex.Message;
			}
			try {
				dtDigitized = ExifDTToDateTime((string)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.DateTimeDigitized)));
				sdtDigitized = dtDigitized.ToLongDateString() + ", " + dtDigitized.ToLongTimeString();
			}
			catch (Exception ex) {
				sdtDigitized = ex.Message;
			}
			try {
				// The unboxing cast works only for a single Short value. Several values come back
				// as a ushort[] and throw InvalidCastException, which the catch reports.
				index = (ushort)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.ExifExposureProg));
				// The key is the prefix plus the decimal value, e.g. a stored 2 looks up
				// "OPT_EXPPROG_VAL2".
				exposureProg = resStrings.GetString("OPT_EXPPROG_VAL" + index.ToString());
			}
			catch (Exception ex) {
				exposureProg = ex.Message;
			}
			try {
				// Needs exactly one Rational; several rationals come back as a Fraction[] and the
				// cast fails.
				exposureTime = (Fraction)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.ExifExposureTime));
				sexposureTime = exposureTime.ToString();
			}
			catch (Exception ex) {
				sexposureTime = ex.Message;
			}
			try {
				isoSpeed = (ushort)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.ExifISOSpeed));
				sisoSpeed = isoSpeed.ToString();
			}
			catch (Exception ex) {
				sisoSpeed = ex.Message;
			}
			try {
				focalLength = (Fraction)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.ExifFocalLength));
				sfocalLength = focalLength.ToString();
			}
			catch (Exception ex) {
				sfocalLength = ex.Message;
			}
			try {
				// Flash values are bit combinations, so the table needs a key per combined value,
				// e.g. 25 looks up "OPT_FLASH_VAL25".
				index = (ushort)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.ExifFlash));
				flash = resStrings.GetString("OPT_FLASH_VAL" + index.ToString());
			}
			catch (Exception ex) {
				flash = ex.Message;
			}
			try {
				index = (ushort)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.ExifMeteringMode));
				meteringMode = resStrings.GetString("OPT_METERING_VAL" + index.ToString());
			}
			catch (Exception ex) {
				meteringMode = ex.Message;
			}
			try {
				// Orientation keeps no error text; the enum property cannot carry a message.
				orientation = (ImgOrientation)PropertyTag.getValue(image.GetPropertyItem((int)PropertyTagId.Orientation));
			}
			catch {
			}
			// Outside any try block and run last, after all tags have been read.
			xResolution = image.HorizontalResolution;
			yResolution = image.VerticalResolution;
			imageHeight = image.Height;
			imageWidth = image.Width;
		}

		//EQUIPMENT
        [GlobalizedProperty("OPT_EQUIPMAKE_NAME", Category = "OPT_EQUIP_CAT", Description = "OPT_EQUIPMAKE_DESC", Table = "Shared.Tools.Exif.strings")]
        public string EquipMake { get { return equipMake; } }

        [GlobalizedProperty("OPT_EQUIPMODEL_NAME", Category = "OPT_EQUIP_CAT", Description = "OPT_EQUIPMODEL_DESC", Table = "Shared.Tools.Exif.strings")]
        public string EquipModel { get { return equipModel; } }
		//DATE/TIME
		private static DateTime ExifDTToDateTime(string exifDT) {
			exifDT = exifDT.Replace(' ', ':');
			string[] dtparams = exifDT.Split(new[] { ':' });
			int year = int.Parse(dtparams[0]);
			int mon = int.Parse(dtparams[1]);
			int day = int.Parse(dtparams[2]);
			int hour = int.Parse(dtparams[3]);
			int min = int.Parse(dtparams[4]);
			int sec = int.Parse(dtparams[5]);
			return new DateTime(year, mon, day, hour, min, sec);
		}

        /// <summary>
        /// Returns the formatted text or an exception message, never a DateTime.
        /// </summary>
        [GlobalizedProperty("OPT_DTCREATE_NAME", Category = "OPT_DATETIME_CAT", Description = "OPT_DTCREATE_DESC", Table = "Shared.Tools.Exif.strings")]
        public string DTCreate { get { return sdtCreate; } }

        [GlobalizedProperty("OPT_DTORIG_NAME", Category = "OPT_DATETIME_CAT", Description = "OPT_DTORIG_DESC", Table = "Shared.Tools.Exif.strings")]
        public string DTOrig { get { return sdtOrig; } }

        [GlobalizedProperty("OPT_DTDIGI_NAME", Category = "OPT_DATETIME_CAT", Description = "OPT_DTDIGI_DESC", Table = "Shared.Tools.Exif.strings")]
        public string DTDigitized { get { return sdtDigitized; } }

		//CAMERA SETTINGS
        [GlobalizedProperty("OPT_EXPPROG_NAME", Category = "OPT_CAMSET_CAT", Description = "OPT_EXPPROG_DESC", Table = "Shared.Tools.Exif.strings")]
        public string ExposureProg { get { return exposureProg; } }

        /// <summary>
        /// Text comes from Fraction.ToString, or from the exception message if the read failed.
        /// </summary>
        [GlobalizedProperty("OPT_EXPTIME_NAME", Category = "OPT_CAMSET_CAT", Description = "OPT_EXPTIME_DESC", Table = "Shared.Tools.Exif.strings")]
        public string ExposureTime { get { return sexposureTime; } }

        [GlobalizedProperty("OPT_ISO_NAME", Category = "OPT_CAMSET_CAT", Description = "OPT_ISO_DESC", Table = "Shared.Tools.Exif.strings")]
        public string ISOSpeed { get { return sisoSpeed; } }

        [GlobalizedProperty("OPT_FOCLEN_NAME", Category = "OPT_CAMSET_CAT", Description = "OPT_FOCLEN_DESC", Table = "Shared.Tools.Exif.strings")]
        public string FocalLength { get { return sfocalLength; } }

        [GlobalizedProperty("OPT_FLASH_NAME", Category = "OPT_CAMSET_CAT", Description = "OPT_FLASH_DESC", Table = "Shared.Tools.Exif.strings")]
        public string Flash { get { return flash; } }

        [GlobalizedProperty("OPT_METERING_NAME", Category = "OPT_CAMSET_CAT", Description = "OPT_METERING_DESC", Table = "Shared.Tools.Exif.strings")]
        public string MeteringMode { get { return meteringMode; } }

        /// <summary>
        /// The only tag-based property that is not a string; it holds the default when the tag is
        /// absent.
        /// </summary>
        [GlobalizedProperty("OPT_ORIENTATION_NAME", Category = "OPT_CAMSET_CAT", Description = "OPT_ORIENTATION_DESC", Table = "Shared.Tools.Exif.strings")]
        public ImgOrientation Orientation { get { return orientation; } }

		//Image
        [GlobalizedProperty("OPT_XRES_NAME", Category = "OPT_IMG_CAT", Description = "OPT_XRES_DESC", Table = "Shared.Tools.Exif.strings")]
        public float XResolution { get { return xResolution; } }

        [GlobalizedProperty("OPT_YRES_NAME", Category = "OPT_IMG_CAT", Description = "OPT_YRES_DESC", Table = "Shared.Tools.Exif.strings")]
        public float YResolution { get { return yResolution; } }

        /// <summary>
        /// Pixel size of the decoded image, read after all tags.
        /// </summary>
        [GlobalizedProperty("OPT_HEIGHT_NAME", Category = "OPT_IMG_CAT", Description = "OPT_HEIGHT_DESC", Table = "Shared.Tools.Exif.strings")]
        public int ImageHeight { get { return imageHeight; } }

        [GlobalizedProperty("OPT_WIDTH_NAME", Category = "OPT_IMG_CAT", Description = "OPT_WIDTH_DESC", Table = "Shared.Tools.Exif.strings")]
        public int ImageWidth { get { return imageWidth; } }
	}
}
