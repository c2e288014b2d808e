/*
 * Blank, Zero or Hold choices; same names as WriteInvalid, but without Description labels.
 */
namespace EvriNix.NavSolve.Common.Enums;

public enum ExportInvalidEnum
{
    Blank,
    Zero,
    Hold,
}
