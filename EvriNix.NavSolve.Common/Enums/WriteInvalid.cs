/*
 * Blank, Zero or Hold choices with matching Description labels.
 */
using System.ComponentModel;

namespace EvriNix.NavSolve.Common.Enums
{
    public enum WriteInvalid
    {
        [Description("Blank")]
        Blank,
        [Description("Zero")]
        Zero,
        [Description("Hold")]
        Hold
    }
}
