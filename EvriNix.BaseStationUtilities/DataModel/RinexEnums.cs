/*
 * Two enums: the period a RINEX file covers, and the transfer protocol of a service, each with a
 * none or unknown value where present.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace EvriNix.BaseStationUtilities.DataModel
{
    public enum RinexFilePeriod
    {
        Daily,
        Hourly
    }

    public enum RinexServiceType
    {
        None,
        FTP,
        HTTP,
        Unknown
    };
}
