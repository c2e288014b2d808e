/*
 * Edge choice for stopping, with Description labels; FallingEdgeStop is ordinal 0.
 */
using System.ComponentModel;

namespace EvriNix.NavSolve.Common.Enums;

public enum StopAutoOn
{
    [Description("Falling Edge")]
    FallingEdgeStop,

    [Description("Rising Edge")]
    RisingEdgeStop
}
