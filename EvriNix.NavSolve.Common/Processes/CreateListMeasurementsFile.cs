/*
 * Writes each measurement's name on its own line to the given file and returns true, or returns
 * false with the exception message instead of throwing.
 */
namespace EvriNix.NavSolve.Common.Processes;

using System;
using System.Collections.Generic;
using System.IO;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Utils;

/// <summary>
/// list_measurements.txt file creator.
/// </summary>
internal class CreateListMeasurementsFile : ICreateMeasurementsFile
{
    /// <inheritdoc/>
    public bool Create(string filename, IEnumerable<BPMeasurementItem> measurements, out string errorString)
    {
        try
        {
            using (var fs = FileUtilities.OpenFileForWrite(filename, overwrite: true))
            {
                using (var writer = new StreamWriter(fs))
                {
                    // An empty sequence still creates the file, leaving it empty, and the method
                    // returns true.
                    foreach (var item in measurements)
                    {
                        writer.WriteLine(item.Name);
                    }
                }
            }

            errorString = string.Empty;

            return true;
        }
        catch (Exception exc)
        {
            // Exceptions from opening, writing or enumerating the measurements are all reported
            // here.
            errorString = exc.Message;
            return false;
        }
    }
}
