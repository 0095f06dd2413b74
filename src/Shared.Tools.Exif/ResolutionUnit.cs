namespace Shared.Tools.Exif
{
    /// <summary>
    /// Measurment unit of XResolution and YResolution.
    /// </summary>
    public enum ResolutionUnit : ushort
    {
        /// <summary>
        /// PropertyTagResolutionUnit value 0x0002
        /// </summary>
        dpi = 0x0002,
        /// <summary>
        /// PropertyTagResolutionUnit value 0x0003
        /// </summary>
        dpcm = 0x0003,
    }
}
