/*
 * Two export format choices, NCOM and CSV, with ordinals 0 and 1.
 */
namespace EvriNix.NavSolve.Common.Enums
{
    public enum ExportFileFormat
    {
        NCOM,

        CSV

    }
}
