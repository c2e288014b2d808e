/*
 * Longitude hemisphere, East or West, with display names.
 */
using static EvriNix.Blended.NetCore.Utils.EnumUtils;

namespace EvriNix.NavSolve.Common.Enums;

public enum LonDirection
{
    [DisplayName("East")]
    East,

    [DisplayName("West")]
    West
}
