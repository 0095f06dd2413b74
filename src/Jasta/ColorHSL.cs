using System;
using System.Drawing;

namespace Jasta
{
	/// <summary>
	/// Colour changes in the HSL (hue, saturation, lightness) model.
	/// </summary>
	public class ColorHSL
	{
		/// <summary>
		/// Same hue and saturation, lightness times factor (at most full lightness).
		/// </summary>
		public static Color ModifyBrightness(Color color, double factor)
		{
			double h = color.GetHue() / 360.0;
			double s = color.GetSaturation();
			double l = Math.Min(1.0, color.GetBrightness() * factor);

			if (s == 0)
			{
				int v = (int)Math.Round(l * 255);
				return Color.FromArgb(color.A, v, v, v);
			}
			double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
			double p = 2 * l - q;
			return Color.FromArgb(color.A, HueToRgb(p, q, h + 1.0 / 3), HueToRgb(p, q, h), HueToRgb(p, q, h - 1.0 / 3));
		}

		/// <summary>
		/// One RGB component (0..255) for the hue position t.
		/// </summary>
		private static int HueToRgb(double p, double q, double t)
		{
			if (t < 0) t += 1;
			if (t > 1) t -= 1;
			double c;
			if (t < 1.0 / 6) c = p + (q - p) * 6 * t;
			else if (t < 0.5) c = q;
			else if (t < 2.0 / 3) c = p + (q - p) * (2.0 / 3 - t) * 6;
			else c = p;
			return (int)Math.Round(c * 255);
		}
	}
}
