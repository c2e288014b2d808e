/*
 * Defines the contract for a disposable, cancellable run that reports progress through a log
 * event, exposes its error text and output files, and can check its expected output files
 * afterwards.
 */
using EvriNix.Blended.NetCore.Enums;
using EvriNix.Blended.NetCore.Utils;

using System;
using System.Collections.Generic;
using System.Threading;

namespace EvriNix.Blended.NetCore.Interface
{
    public interface IBlendedProcess : IDisposable
    {
        bool Run(CancellationToken cancelToken);
        string Error { get; }
        event LogEvent LogReceived;

        IEnumerable<string> OutputFiles { get; }
        string InputRDFileNameUnique { get; set; }
        string CurrentWorkingFolder { get; set; }

        IEnumerable<string> GetExpectedOutputFiles(string folder, string extension, string appendChar = "");
        bool CheckOutputFiles(out string error);
    }
}
