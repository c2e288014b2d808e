/*
 * Time base choice, GPS, UTC or Local, with matching Description labels.
 */
using System.ComponentModel;

namespace EvriNix.NavSolve.Common.Enums;

public enum TimeUnit
{
    [Description("GPS")]
    GPS,
    [Description("UTC")]
    UTC,
    [Description("Local")]
    Local
}
