/*
 * Base station source kinds; three have short display names, and None has none.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums;

public enum BaseStationEnum
{
    [DisplayName("RINEX")]
    Rinex,

    [DisplayName("DIFF")]
    Diff,

    [DisplayName("KP")]
    Kp,

    None
}
