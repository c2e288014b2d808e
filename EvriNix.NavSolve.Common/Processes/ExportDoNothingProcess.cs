namespace EvriNix.NavSolve.Common.Processes;

using System.Collections.Generic;
using System.Threading;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Interface;

/// <summary>
/// Do nothing process for when we don't want to export.
/// </summary>
internal class ExportDoNothingProcess : IExportProcess, INAVSolveProcess
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExportDoNothingProcess"/> class.
    /// </summary>
    /// <param name="model"> the export settings model.</param>
    internal ExportDoNothingProcess(ExportSettingsModel model)
    {
        SettingsModel = model;
    }

    /// <summary>
    /// Gets the settings model we're processing from.
    /// </summary>
    public ExportSettingsModel SettingsModel { get; }

    /// <summary>
    /// Gets the error (if any) encountered during processing.
    /// </summary>
    public string Error { get; private set; }

    /// <summary>
    /// Gets the output filenames as configured.
    /// </summary>
    public IEnumerable<string> OutputFiles { get; private set; }

    /// <inheritdoc/>
    public ProcessRunResult Run(CancellationToken token)
    {
        // NotSpecified rather than Success makes BatchProcess report "No exporter set" with exit
        // code 5. The empty list keeps OutputFiles non-null for the summary.
        this.Error = string.Empty;
        this.OutputFiles = new List<string>();
        return ProcessRunResult.NotSpecified;
    }

    /// <inheritdoc/>
    public bool CheckOutputFiles(out string error)
    {
        // No output is expected, so this check always passes.
        error = string.Empty;
        return true;
    }
}
