/*
 * Opens an image file, walks every property id it contains, and fills a Metadata struct for nine
 * tags that it matches by lowercase hex id. It decodes each tag inline with BitConverter, not
 * through PropertyTag, and keeps both the raw bytes and a display string. LookupExifValue turns
 * the metering and flash numbers into English text. Errors for a tag are swallowed, so any string
 * not yet set for it stays null. Resolution and pixel size come from the Image itself after the
 * loop.
 */
using System;
using System.Text;

using System.Drawing;
using System.Drawing.Imaging;

namespace Shared.Tools.Exif
{
    /// <summary>
    /// Provides easy access to an image's (i.e., a digital camera's)
    /// exif metadata.
    /// </summary>
    public class ExifMetadata
    {
        /// <summary>
        /// Every member is itself a struct, so a new Metadata has all strings null until the loop
        /// fills them. The resolution and size entries only ever get a DisplayValue.
        /// </summary>
        public struct Metadata
        {
            public MetadataDetail EquipmentMake;
            public MetadataDetail CameraModel;
            public MetadataDetail ExposureTime;
            public MetadataDetail Fstop;
            public MetadataDetail DatePictureTaken;
            public MetadataDetail ShutterSpeed;
            public MetadataDetail ExposureCompensation;
            public MetadataDetail MeteringMode;
            public MetadataDetail Flash;
            public MetadataDetail XResolution;
            public MetadataDetail YResolution;
            public MetadataDetail ImageWidth;
            public MetadataDetail ImageHeight;
        }

        public struct MetadataDetail
        {
            /// <summary>
            /// Holds the tag id in the same form the loop compares against: lowercase hex with no
            /// leading zeros.
            /// </summary>
            public string Hex;
            public string RawValueAsString;
            /// <summary>
            /// Null when the tag is absent, when its decoding threw, or when LookupExifValue has no
            /// entry for the value.
            /// </summary>
            public string DisplayValue;
        }

        public Metadata GetExifMetadata(String PhotoName)
        {
            // The file stays open until the Image is disposed, at the end.
            Image bmap = Image.FromFile(PhotoName);
            // Ids of the properties present in this file, in the order the image reports them.
            int[] iProp = bmap.PropertyIdList;
            // Filled in step with the counter i, one slot per id. A slot stays null if
            // GetPropertyItem throws.
            PropertyItem[] propList = new PropertyItem[iProp.Length];

            Metadata metadata = new Metadata();
            // Id.ToString("x") formats 0x010F as "10f". Changing one of these strings means
            // changing the matching comparison in the loop as well.
            metadata.EquipmentMake.Hex = "10f";
            metadata.CameraModel.Hex = "110";
            metadata.DatePictureTaken.Hex = "9003";
            metadata.ExposureTime.Hex = "829a";
            metadata.Fstop.Hex = "829d"; // includes focal ratio, a.k.a. aperture speed
            metadata.ShutterSpeed.Hex = "9201";
            metadata.ExposureCompensation.Hex = "9204";
            metadata.MeteringMode.Hex = "9207";
            metadata.Flash.Hex = "9209";

            // Unlike PropertyTag.getValue, the whole byte array is decoded, so the terminating NUL
            // byte stays at the end of the display string.
            ASCIIEncoding ascii = new ASCIIEncoding();
            int i=0;
            // Each id is tested against all nine hex strings. Ids that match none are only stored
            // in propList.
            foreach (int iExifKey in iProp)
            {
                try
                {
                    propList[i] = bmap.GetPropertyItem(iExifKey);
                    // RawValueAsString comes from BitConverter.ToString, so bytes appear as
                    // uppercase hex pairs joined by dashes, such as "43-61-6E".
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x")=="10f")
                    {
						metadata.EquipmentMake.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        metadata.EquipmentMake.DisplayValue = ascii.GetString(propList[i].Value);
					}
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x") == "110")
                    {
                        metadata.CameraModel.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        metadata.CameraModel.DisplayValue = ascii.GetString(propList[i].Value);
					}
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x") == "9003")
                    {
                        metadata.DatePictureTaken.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        metadata.DatePictureTaken.DisplayValue = ascii.GetString(propList[i].Value);
                    }
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x") == "9207")
                    {
                        metadata.MeteringMode.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        // Reads the first two bytes as a signed 16-bit number in machine byte
                        // order. On a little-endian machine bytes 02 00 give "2", which maps to
                        // "Center Weighted Average".
                        metadata.MeteringMode.DisplayValue = LookupExifValue("MeteringMode",BitConverter.ToInt16(bmap.GetPropertyItem(iExifKey).Value,0).ToString());
                    }
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x") == "9209")
                    {
                        metadata.Flash.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        metadata.Flash.DisplayValue = LookupExifValue("Flash", BitConverter.ToInt16(bmap.GetPropertyItem(iExifKey).Value, 0).ToString());
                    }
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x") == "829a")
                    {
                        metadata.ExposureTime.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        string temp = "";
                        // Every 4-byte chunk is read as an Int32 and followed by a slash, so a
                        // rational of 1 and 250 builds "1/250/". A second rational would extend it
                        // to "1/250/1/125/".
                        for (int j=0; j<bmap.GetPropertyItem(iExifKey).Len; j+=4)
                        {

                            temp = temp + BitConverter.ToInt32(bmap.GetPropertyItem(iExifKey).Value, j).ToString() + "/";
                        }

                        // Drops the trailing slash. An empty value leaves temp empty, Substring
                        // throws, and DisplayValue stays null.
                        metadata.ExposureTime.DisplayValue = temp.Substring(0, temp.Length - 1);
                    }
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x") == "829d")
                    {
                        metadata.Fstop.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        // Numerator and denominator are the first two 4-byte values; any further
                        // rationals are ignored.
                        Int32 n1 = BitConverter.ToInt32(bmap.GetPropertyItem(iExifKey).Value,0);
                        Int32 n2 = BitConverter.ToInt32(bmap.GetPropertyItem(iExifKey).Value,4);
                        // Decimal division keeps the fraction: 28/10 shows as "F/2.8". A zero
                        // denominator throws, and the catch below leaves the display value empty.
                        metadata.Fstop.DisplayValue = "F/" + ((decimal)n1/n2).ToString();
                    }
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x") == "9201")
                    {
                        metadata.ShutterSpeed.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        // A signed rational APEX value Tv: the exposure is 1/2^Tv seconds, so 8 shows
                        // as "1/256" and -1 as "2" seconds.
                        double tv = (double)BitConverter.ToInt32(bmap.GetPropertyItem(iExifKey).Value, 0) / BitConverter.ToInt32(bmap.GetPropertyItem(iExifKey).Value, 4);
                        // A Tv of exactly 0 takes the second branch and shows "1". Fractional
                        // powers are rounded, e.g. a Tv of 6.5 gives 2^6.5 ≈ 90.5, shown as
                        // "1/91".
                        metadata.ShutterSpeed.DisplayValue = tv > 0 ? "1/" + Math.Round(Math.Pow(2, tv)).ToString() : Math.Round(Math.Pow(2, -tv), 1).ToString();
                    }
                    if (bmap.GetPropertyItem(iExifKey).Id.ToString("x") == "9204")
                    {
                        metadata.ExposureCompensation.RawValueAsString = BitConverter.ToString(bmap.GetPropertyItem(iExifKey).Value);
                        // A signed rational in EV, shown reduced, such as "-2/3".
                        metadata.ExposureCompensation.DisplayValue = new Fraction(BitConverter.ToInt32(bmap.GetPropertyItem(iExifKey).Value, 0), BitConverter.ToInt32(bmap.GetPropertyItem(iExifKey).Value, 4)).ToString();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs even when a tag throws, so i stays aligned with the position in iProp.
                    i++;
                }
            }
            // Outside the try, so an exception here propagates, and the Image is then not disposed
            // by this method.
            metadata.XResolution.DisplayValue = bmap.HorizontalResolution.ToString();
            metadata.YResolution.DisplayValue = bmap.VerticalResolution.ToString();
            metadata.ImageHeight.DisplayValue = bmap.Height.ToString();
            metadata.ImageWidth.DisplayValue = bmap.Width.ToString();
            // Releases the file. Every value kept in metadata is a string, so nothing refers to
            // the disposed Image afterwards.
            bmap.Dispose();

			return metadata;
        }

        /// <summary>
        /// Matches the category name and a decimal string exactly and case-sensitively. The values
        /// in each block are distinct, so at most one assignment wins. Any unknown pair, including
        /// a negative value from ToInt16, returns null.
        /// </summary>
        public String LookupExifValue(String Description, String Value)
        {
            String RV = null;
            
            if (Description == "MeteringMode")
            {
                if (Value == "0") RV = "Unknown";
                if (Value == "1") RV = "Average";
                if (Value == "2") RV = "Center Weighted Average";
                if (Value == "3") RV = "Spot";
                if (Value == "4") RV = "Multi-spot";
                if (Value == "5") RV = "Multi-segment";
                if (Value == "6") RV = "Partial";
                if (Value == "255") RV = "Other";
            }

            if (Description == "ResolutionUnit")
            {
                if (Value == "1") RV = "No Units";
                if (Value == "2") RV = "Inch";
                if (Value == "3") RV = "Centimeter";
            }
            // Only the listed flash codes have text; any other combination of flash bits returns
            // null.
            if (Description == "Flash")
            {
                if (Value == "0") RV = "Flash did not fire";
                if (Value == "1") RV = "Flash fired";
                if (Value == "5") RV = "Flash fired but strobe return light not detected";
                if (Value == "7") RV = "Flash fired and strobe return light detected";
                if (Value == "9") RV = "Flash fired, compulsory flash mode";
                if (Value == "13") RV = "Flash fired, compulsory flash mode, return light not detected";
                if (Value == "15") RV = "Flash fired, compulsory flash mode, return light detected";
                if (Value == "16") RV = "Flash did not fire, compulsory flash mode";
                if (Value == "24") RV = "Flash did not fire, auto mode";
                if (Value == "25") RV = "Flash fired, auto mode";
                if (Value == "29") RV = "Flash fired, auto mode, return light not detected";
                if (Value == "31") RV = "Flash fired, auto mode, return light detected";
                if (Value == "32") RV = "No flash function";
            }
            return RV;
        }
    }
}
