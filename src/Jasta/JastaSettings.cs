/*
 * Holds the program's display and calculation settings as public fields and turns unit enums into
 * short labels. The length and time units are not stored but derived from UnitSpeed, so changing
 * the speed unit changes all three together.
 */
using System; 
using System.Drawing;
using System.Windows.Forms;

namespace Jasta

{
	public class JastaSettings
	{
		public TimeFormats TimeFormat;
		/// <summary>
		/// Derived from UnitSpeed: m/sec gives meters, km/h kilometers, knots nautical miles; any
		/// other value falls back to kilometers.
		/// </summary>
		public UnitsLength UnitLength
		{
			get
			{
				switch (UnitSpeed)
				{
					case UnitsSpeed.MeterPerSecond :
						return UnitsLength.Meter;
					case UnitsSpeed.KilometerPerHour :
						return UnitsLength.Kilometer;
					case UnitsSpeed.Knots :
						return UnitsLength.NauticalMile;
					default :
						return UnitsLength.Kilometer;
				}
			}
		}
		/// <summary>
		/// Paired with UnitLength so that length over time matches the speed unit, e.g. Knots gives
		/// NauticalMile per Hour; only MeterPerSecond yields seconds.
		/// </summary>
		public UnitsTime   UnitTime
		{
			get
			{
				switch (UnitSpeed)
				{
					case UnitsSpeed.MeterPerSecond :
						return UnitsTime.Second;
					case UnitsSpeed.KilometerPerHour :
						return UnitsTime.Hour;
					case UnitsSpeed.Knots :
						return UnitsTime.Hour;
					default :
						return UnitsTime.Hour;
				}
			}
		}

		public UnitsLength UnitHeight = UnitsLength.Meter;
		public UnitsSpeed UnitSpeed = UnitsSpeed.KilometerPerHour;
		public int Intervall;
		public bool RemoveSegments;
		public int CalculatingModel=1;
		public int CalculatingTrue;
		public bool RemoveErrors;
		public string Map = "";
		public PointF MapTopLeft = new PointF(0,0);
		public PointF MapBottomRight = new PointF(0,0);
		public int DetectErrors=5;
		/// <summary>
		/// Taken from the current directory when the settings object is created.
		/// </summary>
		public string LastGpxDir = Environment.CurrentDirectory;
		public Color DrawTrackColor = Color.Gray;
		public Color DrawTrackSegmentColor = Color.Black;
		public int DrawTrackWidth = 1;
		
		// Statische
		// Bereinigung der Enums in Groß- und Kleinschreibung.
		public static string ToString(UnitsLength unitLength)
		{
			// Any value without a case gives an empty string; the same holds for the other two
			// overloads.
			string s = "";
			switch (unitLength)
			{
				case UnitsLength.Feet :
					s = "ft";
					break;
				case UnitsLength.NauticalMile :
					s = "nm";
					break;
				case UnitsLength.Kilometer :
					s = "km";
					break;
				case UnitsLength.Meter :
					s = "m";
					break;
			}
			return s;
		}
		/// <summary>
		/// UnitsTime.Minute has a label here, although UnitTime never returns it.
		/// </summary>
		public static string ToString(UnitsTime unitTime)
		{
			string s = "";
			switch (unitTime)
			{
				case UnitsTime.Second :
					s = "sec";
					break;
				case UnitsTime.Minute :
					s = "min";
					break;
				case UnitsTime.Hour :
					s = "h";
					break;
			}
			return s;
		}
		public static string ToString(UnitsSpeed unitSpeed)
		{
			string s = "";
			switch (unitSpeed)
			{
				case UnitsSpeed.MeterPerSecond :
					s = "m/sec";
					break;
				case UnitsSpeed.KilometerPerHour :
					s = "km/h";
					break;
				case UnitsSpeed.Knots :
					s = "kts";
					break;
			}
			return s;
		}

	}
}
