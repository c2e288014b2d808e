/*
 * Two trigger channels, Trigger1 and Trigger2, ordinals 0 and 1.
 */
namespace EvriNix.NavSolve.Common.Enums
{
    public enum ExportTrigger
    {
        Trigger1,
        Trigger2,
    }
}
