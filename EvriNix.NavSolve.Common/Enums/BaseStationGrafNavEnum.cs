/*
 * Base station file kinds with descriptive display names; None carries no display attribute.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums;

public enum BaseStationGrafNavEnum
{
    [DisplayName("RINEX base station file")]
    Rinex,

    [DisplayName("Novatel base station file")]
    Novatel,

    [DisplayName("Waypoint base station file")]
    WayPoint,

    None
}
