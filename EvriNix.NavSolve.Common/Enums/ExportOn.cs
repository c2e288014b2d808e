/*
 * Trigger choices with readable Description labels; TriggerOneAndTwo is labelled "Trigger 1&2".
 */
using System.ComponentModel;

namespace EvriNix.NavSolve.Common.Enums
{
    public enum ExportOn
    {
        [Description("Trigger 1")]
        TriggerOne,
        [Description("Trigger 2")]
        TriggerTwo,
        [Description("Trigger 1&2")]
        TriggerOneAndTwo
    }
}
