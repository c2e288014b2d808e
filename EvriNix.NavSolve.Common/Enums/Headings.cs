/*
 * Naming style choices with Description labels; None is an explicit choice.
 */
using System.ComponentModel;

namespace EvriNix.NavSolve.Common.Enums;

public enum Headings
{
    [Description("Long Name")]
    Long,
    [Description("Short Name")]
    Short,
    [Description("Legacy Name")]
    Legacy,
    [Description("None")]
    None

}
