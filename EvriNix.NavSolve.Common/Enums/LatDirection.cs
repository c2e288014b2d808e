/*
 * Latitude hemisphere, North or South, with display names.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums;

public enum LatDirection
{
    [DisplayName("North")]
    North,

    [DisplayName("South")]
    South
}
