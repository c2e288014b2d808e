/*
 * Common step contract: Run takes a cancellation token and returns a ProcessRunResult, alongside
 * Error text, output paths and an output check that reports through an out string.
 */
using EvriNix.NavSolve.Common.Enums;

namespace EvriNix.NavSolve.Common.Interface;

public interface INAVSolveProcess
{
    ProcessRunResult Run( CancellationToken cancelToken );

    string Error { get; }

    IEnumerable<string> OutputFiles { get; }

    bool CheckOutputFiles( out string error );
}
