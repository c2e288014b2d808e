/*
 * The same four export kinds as ExportFileType, but with no extension descriptions.
 */
namespace EvriNix.NavSolve.Common.Enums;

public enum ExportFormatEnum
{
    Csv,
    Pos,
    Ota,
    ThreeDp
}
