namespace Shared.Tools.Exif
{
    /// <summary>
    /// GDI+ ids of the EXIF tags that ExifInfo reads.
    /// </summary>
    public enum PropertyTagId : int
    {
        EquipMake = 0x010F,
        EquipModel = 0x0110,
        Orientation = 0x0112,
        DateTime = 0x0132,
        ExifExposureTime = 0x829A,
        ExifExposureProg = 0x8822,
        ExifISOSpeed = 0x8827,
        DateTimeOrig = 0x9003,
        DateTimeDigitized = 0x9004,
        ExifMeteringMode = 0x9207,
        ExifFlash = 0x9209,
        ExifFocalLength = 0x920A,
    }
}
