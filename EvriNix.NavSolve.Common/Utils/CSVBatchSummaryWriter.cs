using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Interface;
using System;
using System.IO;

namespace EvriNix.NavSolve.Common.Utils
{
    /// <summary>
    /// Writes details of a <see cref="BatchResultSummary"/> to an output file in a
    /// comma separated variable format.
    /// </summary>
    /// <seealso cref="EvriNix.NavSolve.Common.Interface.IBatchSummaryWriter" />
    class CSVBatchSummaryWriter : IBatchSummaryWriter, IDisposable
    {
        private Stream fileStream;
        private StreamWriter writer;

        public string Filename { get; }

        public CSVBatchSummaryWriter(string filename)
        {
            Filename = filename;

            fileStream = FileUtilities.OpenFileForWrite(filename, true);
            writer = new StreamWriter(fileStream);
        }

        public void WriteHeader()
        {
            // The column order must match the field order in Write.
            writer?.WriteLine("RDFile,WorkingFolder,OutputFiles,RinexProcess,BlendedProcess,ExportProcess,Overall,ErrorMessage");
        }

        private string ResultToString(ProcessRunResult result)
        {
            switch (result)
            {
                case ProcessRunResult.Fail:
                    return "Fail";

                case ProcessRunResult.NotSpecified:
                    return "Not Specified";

                case ProcessRunResult.NotRun:
                    return "Not Run";

                case ProcessRunResult.Success:
                    return "Success";

                case ProcessRunResult.Warning:
                    return "Warning";

                case ProcessRunResult.UserTerminated:
                    return "User Terminated";

                case ProcessRunResult.Skipped:
                    return "Skipped";

                // An unrecognised result gives an empty cell, so the row keeps its column count.
                default:
                    return string.Empty;
            }
        }

        public void Write(BatchResultSummary summary)
        {
            // Text fields are quoted, with any quote inside doubled, so that commas inside paths
            // do not split columns. Output files are joined with ';' to keep them in one column,
            // e.g. {"a.obs","b.nav"} becomes "a.obs;b.nav". After Dispose the writer is null, so
            // nothing is written.
            writer?.WriteLine($"\"{summary.RDFile.Replace("\"", "\"\"")}\",\"{summary.WorkingFolder.Replace("\"", "\"\"")}\",\"{string.Join(";", summary.OutputFiles).Replace("\"", "\"\"")}\"," +
                $"{ResultToString(summary.RinexResult)},{ResultToString(summary.BlendedResult)},{ResultToString(summary.ExportResult)},{ResultToString(summary.OverallResult)},\"{summary.Error.Replace("\"", "\"\"")}\"");
        }

        #region IDisposable Support

        private bool disposedValue;

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">true if managed objects are to be disposed, otherwise false.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state
                    if (writer != null)
                    {
                        // The writer is flushed and disposed before the stream, so buffered rows
                        // reach the file before it closes.
                        writer.Flush();
                        writer.Dispose();
                    }

                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                    }

                    // Nulling both fields turns any later WriteHeader or Write into a no-op
                    // instead of writing to a closed stream.
                    fileStream = null;
                    writer = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose of the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
