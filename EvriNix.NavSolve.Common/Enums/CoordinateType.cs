/*
 * Coordinate output forms, each tagged with a display name through EnumUtils.DisplayName.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums;

public enum CoordinateType
{
    [DisplayName("Decimal Deg")]
    Decimal,

    [DisplayName("Deg Min Sec")]
    DegMinSec,

    [DisplayName("Earth-Centered, Earth-Fixed")]
    ECEF
}
