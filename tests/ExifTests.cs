/*
 * Checks the EXIF readers against two sample JPEGs in the data folder beside the test assembly,
 * one carrying tags and one without them. ExifInfo is read through its properties and also through
 * TypeDescriptor, as a property grid would read it. ExifMetadata is read through its display
 * values. The PropertyTag decoder is reached by reflection on hand-built PropertyItem objects, so
 * each tag type can be fed raw bytes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Shared.Tools.Exif;
using Xunit;

namespace Jasta.Tests
{
	public class ExifTests
	{
		static string Data(string name)
		{
			// Resolves against the assembly's own folder rather than the current directory, so the
			// files are found however the runner was started.
			return Path.Combine(Path.GetDirectoryName(typeof(ExifTests).Assembly.Location), "data", name);
		}

		[Fact]
		public void ExifInfoReadsTheTagsOfATaggedJpeg()
		{
			ExifInfo info = new ExifInfo(Data("tagged.jpg"));
			Assert.Equal("TestMake", info.EquipMake);
			Assert.Equal("Test Model 1", info.EquipModel);
			DateTime changed = new DateTime(2024, 5, 6, 7, 8, 9);
			// Built with the current culture's long date and long time patterns, so the
			// expectation follows the machine's culture. The two later stamps are one and two
			// seconds on, and only their time part is checked.
			Assert.Equal(changed.ToLongDateString() + ", " + changed.ToLongTimeString(), info.DTCreate);
			Assert.Contains(changed.AddSeconds(1).ToLongTimeString(), info.DTOrig);
			Assert.Contains(changed.AddSeconds(2).ToLongTimeString(), info.DTDigitized);
			Assert.Equal("1/250", info.ExposureTime);
			Assert.Equal("Normal program", info.ExposureProg);
			Assert.Equal("200", info.ISOSpeed);
			Assert.Equal("50", info.FocalLength);
			Assert.Equal("Flash did not fire, compulsory flash mode", info.Flash);
			Assert.Equal("Pattern", info.MeteringMode);
			Assert.Equal(ImgOrientation.Right_top, info.Orientation);
			Assert.Equal(64, info.ImageWidth);
			Assert.Equal(48, info.ImageHeight);
		}

		[Fact]
		public void ExifInfoWithoutExifHoldsTheErrorsAndStillTheSize()
		{
			ExifInfo info = new ExifInfo(Data("plain.jpg"));
			// Without EXIF every text property must still hold non-empty text, and none may equal
			// the make read from the tagged file.
			foreach (string text in new[] { info.EquipMake, info.EquipModel, info.DTCreate, info.DTOrig, info.DTDigitized,
				info.ExposureProg, info.ExposureTime, info.ISOSpeed, info.FocalLength, info.Flash, info.MeteringMode })
			{
				Assert.False(string.IsNullOrEmpty(text));
				Assert.NotEqual("TestMake", text);
			}
			// Orientation falls back to Top_left, while the size is still taken from the image
			// itself.
			Assert.Equal(ImgOrientation.Top_left, info.Orientation);
			Assert.Equal(64, info.ImageWidth);
			Assert.Equal(48, info.ImageHeight);
		}

		[Fact]
		public void ExifMetadataReportsTaggedAndPlainJpegs()
		{
			ExifMetadata exif = new ExifMetadata();
			ExifMetadata.Metadata meta = exif.GetExifMetadata(Data("tagged.jpg"));
			// ExifMetadata keeps the trailing NUL of ASCII tags in DisplayValue, unlike ExifInfo.
			Assert.Equal("TestMake\0", meta.EquipmentMake.DisplayValue);
			Assert.Equal("Test Model 1\0", meta.CameraModel.DisplayValue);
			Assert.Equal("2024:05:06 07:08:10\0", meta.DatePictureTaken.DisplayValue);
			Assert.Equal("1/250", meta.ExposureTime.DisplayValue);
			// The same file's metering mode reads differently here than ExifInfo's "Pattern", so
			// the two readers' lookup texts are asserted separately.
			Assert.Equal("Multi-segment", meta.MeteringMode.DisplayValue);
			Assert.Equal("Flash did not fire, compulsory flash mode", meta.Flash.DisplayValue);
			// Rationals: the F-number 14/5, the APEX shutter speed log2(250) and the compensation -2/3 EV.
			Assert.Equal("F/2.8", meta.Fstop.DisplayValue);
			Assert.Equal("1/250", meta.ShutterSpeed.DisplayValue);
			Assert.Equal("-2/3", meta.ExposureCompensation.DisplayValue);
			Assert.Equal("64", meta.ImageWidth.DisplayValue);

			meta = exif.GetExifMetadata(Data("plain.jpg"));
			// For a plain JPEG the EXIF fields stay null while the image height is still reported.
			// LookupExifValue gives null for a Flash code it has no text for.
			Assert.Null(meta.EquipmentMake.DisplayValue);
			Assert.Null(meta.ExposureTime.DisplayValue);
			Assert.Equal("48", meta.ImageHeight.DisplayValue);
			Assert.Null(exif.LookupExifValue("Flash", "2"));
		}

		[Fact]
		public void PropertyGridGetsGlobalizedNamesCategoriesAndDescriptions()
		{
			ExifInfo info = new ExifInfo(Data("tagged.jpg"));
			// TypeDescriptor hands out the same descriptors a PropertyGrid uses, so the display
			// name, category and description come from ExifInfo's attributes. The count pins the
			// set of visible properties at 16.
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(info);
			PropertyDescriptor make = props["EquipMake"];
			Assert.Equal("Make", make.DisplayName);
			Assert.Equal("Equipment", make.Category);
			Assert.Equal("Manufacturer of the camera.", make.Description);
			Assert.Equal("Camera settings", props["ExposureTime"].Category);
			Assert.Equal("1/250", props["ExposureTime"].GetValue(info));
			Assert.Equal(16, props.Count);
		}

		static object Read(PropertyTagType type, params byte[] value)
		{
			// PropertyItem has no public constructor, so an uninitialised instance is made and its
			// fields are filled by hand, with Len set to the byte count.
			PropertyItem item = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
			item.Type = (short)type;
			item.Len = value.Length;
			item.Value = value;
			// The static getValue is looked up by type and method name and invoked with a null
			// target.
			MethodInfo getValue = typeof(ExifInfo).Assembly.GetType("Shared.Tools.Exif.PropertyTag").GetMethod("getValue");
			return getValue.Invoke(null, new object[] { item });
		}

		[Fact]
		public void PropertyTagReadsEachItemType()
		{
			// One element comes back as a scalar and several come back as an array, for each
			// numeric type.
			Assert.Equal((byte)7, Read(PropertyTagType.Byte, 7));
			Assert.Equal(new byte[] { 1, 2 }, Read(PropertyTagType.Byte, 1, 2));
			Assert.Equal("Ab", Read(PropertyTagType.ASCII, 0x41, 0x62, 0));
			// Multi-byte values are little-endian. For example, 2, 1 gives 2 + 1×256 = 258, and 0,
			// 0, 1, 0 gives 1×65536.
			Assert.Equal((ushort)258, Read(PropertyTagType.Short, 2, 1));
			Assert.Equal(new ushort[] { 1, 2 }, Read(PropertyTagType.Short, 1, 0, 2, 0));
			Assert.Equal(65536u, Read(PropertyTagType.Long, 0, 0, 1, 0));
			Assert.Equal(new uint[] { 1, 2 }, Read(PropertyTagType.Long, 1, 0, 0, 0, 2, 0, 0, 0));
			// A Rational is a numerator and then a denominator of four bytes each. 2/500 prints
			// reduced as 1/250, and 10/2 prints as the whole number 5.
			Assert.Equal("1/250", Read(PropertyTagType.Rational, 2, 0, 0, 0, 244, 1, 0, 0).ToString());
			Assert.Equal("5", Read(PropertyTagType.Rational, 10, 0, 0, 0, 2, 0, 0, 0).ToString());
			Fraction[] pair = (Fraction[])Read(PropertyTagType.Rational, 1, 0, 0, 0, 3, 0, 0, 0, 4, 0, 0, 0, 2, 0, 0, 0);
			Assert.Equal("1/3", pair[0].ToString());
			Assert.Equal("2", pair[1].ToString());
			Assert.Equal((byte)9, Read(PropertyTagType.Undefined, 9));
			// Signed types read as two's complement, so FE FF FF FF is -2. A minus sign on either
			// part of an SRational gives -1/3, from -2/6 and from 2/-6 alike.
			Assert.Equal(-2, Read(PropertyTagType.SLONG, 254, 255, 255, 255));
			Assert.Equal("-1/3", Read(PropertyTagType.SRational, 254, 255, 255, 255, 6, 0, 0, 0).ToString());
			Assert.Equal("-1/3", Read(PropertyTagType.SRational, 2, 0, 0, 0, 250, 255, 255, 255).ToString());
			// Type 8, which this enum does not name, gives the raw bytes back.
			Assert.Equal(new byte[] { 1, 2 }, Read((PropertyTagType)8, 1, 2));
		}
	}
}
