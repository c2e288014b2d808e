/*
 * Where base station data comes from; RinexSettingsModel reads Both as local files plus
 * auto-download.
 */
namespace EvriNix.NavSolve.Common.Enums
{
    public enum BaseStationOption
    {
        None,
        LocalFiles,
        AutoDownload,
        Both
    }
}
