/*
 * Rise is 0 here while TriggerType puts Falling at 0, so casting between them by value swaps
 * edges.
 */
namespace EvriNix.NavSolve.Common.Enums;

public enum ExportTriggerType
{
    Rise,
    Fall,
    Camera
}
