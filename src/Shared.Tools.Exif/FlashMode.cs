namespace Shared.Tools.Exif
{

    /// <summary>
    /// Flash mode used while shooting the picture.
    /// </summary>
    public enum FlashMode : ushort
    {
        ///<summary>
        /// 0x0000
        ///</summary>
        NotFired = 0x0000,
        ///<summary>
        /// 0x0001
        ///</summary>
        Fired = 0x0001,
        ///<summary>
        /// 0x0005
        ///</summary>
        FiredNoStrobe = 0x0005,
        ///<summary>
        /// 0x0007
        ///</summary>
        FiredStrobe = 0x0007,
    }
}
