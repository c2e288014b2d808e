/*
 * Geodetic datum choice with a display name; WGS84 is the only member.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums;

public enum DatumType
{
    [DisplayName("World Geodetic System 1984")]
    WGS84
}
