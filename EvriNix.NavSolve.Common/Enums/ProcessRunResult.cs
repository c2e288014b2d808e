/*
 * Outcome of a process run; Success is ordinal 0, and Skipped is last.
 */
namespace EvriNix.NavSolve.Common.Enums;

public enum ProcessRunResult
{
    Success,
    Warning,
    Fail,
    NotRun,
    UserTerminated,

    NotSpecified,

    Skipped
}
