/*
 * Falling, Rising or Camera; Falling is 0, unlike ExportTriggerType's order.
 */
namespace EvriNix.NavSolve.Common.Enums;

public enum TriggerType
{
    Falling,
    Rising,
    Camera
}
