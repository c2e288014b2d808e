/*
 * Disposable access to one remote RINEX service: checking whether it can be reached, sizing and
 * checking remote files, listing file names for a request time, filtering files, and downloading.
 * Methods that can fail report why through an error message out parameter. The download also
 * reports progress as a long, accepts a cancellation token and returns the downloaded file's info.
 */
using System;
using System.Collections.Generic;
using EvriNix.BaseStationUtilities.DataModel;
using System.IO;
using System.Threading;


namespace EvriNix.BaseStationUtilities
{
    public interface IRinexFileManager : IDisposable
    {
        IFileSystem FileSystem { get; }
        string Name { get; }
        bool IsContactable();
        long GetRemoteBaseStationFileSize(RemoteBaseStationFile file, out string error_message);
        bool CheckRemoteBaseStationFileExists(RemoteBaseStationFile file_to_check, DateTime request_time, out string error_message);
        IEnumerable<string> GetAllFilenames(DateTime request_time, out string error_message, bool rinex_v3 = false);
        bool DownloadFile(RemoteBaseStationFile file_to_download, string download_location, IProgress<long> progress, out string error_message, out FileInfo downloaded_file, CancellationToken cancel = default(CancellationToken), bool inBatch = false);
        IEnumerable<RemoteBaseStationFile> FilterExists(List<RemoteBaseStationFile> this_service_files, DateTime request_time);
    }
}
