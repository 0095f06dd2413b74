/*
 * Prints the EXIF values of one JPEG twice. First come the fixed values that
 * ExifMetadata.GetExifMetadata returns, each through its DisplayValue. Then come all properties
 * that TypeDescriptor finds on an ExifInfo built from the same path, each with the category and
 * display name that its descriptor reports.
 */
using System;
using System.ComponentModel;
using Shared.Tools.Exif;

namespace ExifExample
{
	/// <summary>
	/// Prints what the EXIF library reports for the JPEG named on the command line.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// Any argument count other than one prints the usage and exits with 1; a finished run
			// returns 0.
			if (args.Length != 1)
			{
				Console.WriteLine("usage: ExifExample <file.jpg>");
				return 1;
			}
			ExifMetadata.Metadata meta = new ExifMetadata().GetExifMetadata(args[0]);
			Console.WriteLine("ExifMetadata");
			Console.WriteLine("  Make:       " + meta.EquipmentMake.DisplayValue);
			Console.WriteLine("  Model:      " + meta.CameraModel.DisplayValue);
			Console.WriteLine("  Date taken: " + meta.DatePictureTaken.DisplayValue);
			Console.WriteLine("  Exposure:   " + meta.ExposureTime.DisplayValue);
			Console.WriteLine("  Metering:   " + meta.MeteringMode.DisplayValue);
			Console.WriteLine("  Flash:      " + meta.Flash.DisplayValue);
			Console.WriteLine("  Size:       " + meta.ImageWidth.DisplayValue + " x " + meta.ImageHeight.DisplayValue);
			Console.WriteLine("ExifInfo");
			ExifInfo info = new ExifInfo(args[0]);
			foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(info))
			{
				Console.WriteLine("  " + prop.Category + " / " + prop.DisplayName + ": " + prop.GetValue(info));
			}
			return 0;
		}
	}
}
