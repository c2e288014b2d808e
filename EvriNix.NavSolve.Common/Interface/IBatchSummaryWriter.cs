/*
 * Internal disposable contract for writing a header and BatchResultSummary records.
 */
using EvriNix.NavSolve.Common.DataModel;

namespace EvriNix.NavSolve.Common.Interface;
internal interface IBatchSummaryWriter : IDisposable
{
    void WriteHeader();

    void Write(BatchResultSummary summary);
}
