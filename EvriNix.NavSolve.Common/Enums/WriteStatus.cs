/*
 * Single-choice enum, Number, labelled by Description.
 */
using System.ComponentModel;

namespace EvriNix.NavSolve.Common.Enums;

public enum WriteStatus
{
    [Description("Number")]
    Number
}
