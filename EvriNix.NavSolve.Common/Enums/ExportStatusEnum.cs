/*
 * Two status output choices, Test and Number, with no attributes.
 */
namespace EvriNix.NavSolve.Common.Enums;

public enum ExportStatusEnum
{
    Test,
    Number,
}
