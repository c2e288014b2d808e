namespace EvriNix.DatabaseFramework.Setup
{
    /// <summary>
    /// Results of the setup actions' Perform. Success and NoActionsPerformed share their values
    /// with SetupErrors, into which the callers cast the result; failures are negative.
    /// </summary>
    public enum ExitCode
    {
        Success							= SetupErrors.Success
        , Failure						= -1
        , SchemaCreateFailure			= -2
        , FileWriteFailed				= SetupErrors.OutputFileError
        , NoActionsPerformed			= SetupErrors.NoCommands
        , ExportSerializeFailure		= -7
        , ExportFindObjectFailed		= -8
        , ExportObjectProviderFetchFailed	= -9
        , ExportTypeNotFound			= -10
    }
}
