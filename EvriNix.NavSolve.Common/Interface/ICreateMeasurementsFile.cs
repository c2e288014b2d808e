/*
 * Writes BPMeasurementItem values to a named file; it returns a success flag and an error string
 * through an out parameter.
 */
using EvriNix.NavSolve.Common.DataModel;

namespace EvriNix.NavSolve.Common.Interface;

public interface ICreateMeasurementsFile
{
    bool Create(string filename, IEnumerable<BPMeasurementItem> measurements, out string errorString);
}
