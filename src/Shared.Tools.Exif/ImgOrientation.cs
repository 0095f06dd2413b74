namespace Shared.Tools.Exif
{
    /// <summary>
    /// EXIF orientation: where the first row and the first column of the stored image lie.
    /// </summary>
    public enum ImgOrientation : ushort
    {
        Top_left = 1,
        Top_right = 2,
        Bottom_right = 3,
        Bottom_left = 4,
        Left_top = 5,
        Right_top = 6,
        Right_bottom = 7,
        Left_bottom = 8,
    }
}
