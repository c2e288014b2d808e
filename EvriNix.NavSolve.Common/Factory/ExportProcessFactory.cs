/*
 * Chooses the export process for a settings model from its output format.
 */
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Processes;

namespace EvriNix.NavSolve.Common.Factory
{
    public static class ExportProcessFactory
    {
        public static IExportProcess Create(ILog logger, ExportSettingsModel model)
        {
            // NCOM with an output folder gets an NCOM-only export, and NCOM without one gets a
            // process that does nothing. CSV gets the NCOM-to-CSV export, whatever the folder.
            if (model.OutputFormat == ExportFileFormat.NCOM)
            {
                if (string.IsNullOrEmpty(model.OutputFolder))
                {
                    // no point in extracting to temp, it will be deleted.
                    return new ExportDoNothingProcess(model);
                }

                return new ExportNCOMOnlyProcess(logger, model);
            }

            if (model.OutputFormat == ExportFileFormat.CSV)
            {
                return new ExportNCOMToCSVProcess(logger, model);
            }
            // Any other format yields null.
            return null;
        }
    }
}
