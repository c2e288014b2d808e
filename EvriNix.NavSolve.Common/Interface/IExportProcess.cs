/*
 * Process step that also exposes its ExportSettingsModel.
 */
using EvriNix.NavSolve.Common.DataModel;

namespace EvriNix.NavSolve.Common.Interface;

public interface IExportProcess : INAVSolveProcess
{
    ExportSettingsModel SettingsModel { get; }
}
