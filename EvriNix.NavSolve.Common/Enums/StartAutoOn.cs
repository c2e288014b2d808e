/*
 * Edge choice for starting, with Description labels; FallingEdgeStart is ordinal 0.
 */
using System.ComponentModel;

namespace EvriNix.NavSolve.Common.Enums;

public enum StartAutoOn
{
    [Description("Falling Edge")]
    FallingEdgeStart,

    [Description("Rising Edge")]
    RisingEdgeStart
}
