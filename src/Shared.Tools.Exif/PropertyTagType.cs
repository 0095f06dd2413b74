namespace Shared.Tools.Exif
{
    /// <summary>
    /// Data type of a PropertyItem's value, as GDI+ numbers it.
    /// </summary>
    public enum PropertyTagType : short
    {
        Byte = 1,
        ASCII = 2,
        Short = 3,
        Long = 4,
        Rational = 5,
        Undefined = 7,
        SLONG = 9,
        SRational = 10,
    }
}
