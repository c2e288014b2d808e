/*
 * Export file kinds whose Description attribute holds the file extension; for example, ThreeDP
 * gives ".3dp".
 */
using System.ComponentModel;

namespace EvriNix.NavSolve.Common.Enums
{
    public enum ExportFileType
    {
        [Description(".csv")]
        CSV,
        [Description(".pos")]
        POS,
        [Description(".ota")]
        OTA,
        [Description(".3dp")]
        ThreeDP
    }
}
