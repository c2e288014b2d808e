/*
 * Bit flags; FromFolder and Autodownload combine to value 3 when both apply.
 */
namespace EvriNix.NavSolve.Common.Enums;

[Flags]
public enum RinexGetMode
{
    None = 0,
    FromFolder = 1,
    Autodownload = 2
}
