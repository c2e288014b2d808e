namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// The overall progress of a downloader's work; the downloader holds none yet.
    /// </summary>
    public class TotalProgress
    {
    }
}
