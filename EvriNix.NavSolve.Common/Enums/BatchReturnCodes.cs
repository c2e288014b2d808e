/*
 * Integer result codes. 0 is Success, 1 to 9 name specific outcomes such as warnings, missing
 * outputs or stage errors, and 100 is kept apart for UnhandledException.
 */
namespace EvriNix.NavSolve.Common.Enums;

public static class BatchReturnCodes
{
    public const int Success = 0;
    public const int ProcessKilled = 1;
    public const int CommandLineError = 2;
    public const int NoInputFilesFound = 3;
    public const int SomeOutputsMissing = 4;
    public const int WithWarnings = 5;
    public const int RinexError = 6;
    public const int BlendedError = 7;
    public const int ExportError = 8;
    public const int SummaryFileError = 9;
    public const int UnhandledException = 100;
}
