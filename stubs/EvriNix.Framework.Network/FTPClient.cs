// Replacement for the maker's network library: FTP client with only the members EvriNix.BaseStationUtilities calls, handing the work to FluentFTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;

namespace EvriNix.Framework.Network
{
    /// <summary>
    /// FTP client for one host ("host" or "host:port"); a null user logs in anonymously. One
    /// connection is shared, so parallel callers take turns. Failures are raised through
    /// ErrorChanged and give null, -1 or false.
    /// </summary>
    public class FTPClient
    {
        private readonly AsyncFtpClient _Client;
        private readonly SemaphoreSlim _Gate = new SemaphoreSlim(1, 1);

        public event EventHandler<FtpErrorEventArgs> ErrorChanged;

        public FTPClient(string host, string user, string pass)
        {
            int port = 0;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && int.TryParse(host.Substring(colon + 1), out port))
            {
                host = host.Substring(0, colon);
            }
            _Client = new AsyncFtpClient(host, user ?? "anonymous", user == null ? "anonymous" : pass, port);
        }

        /// <summary>
        /// Lists the entries of a directory with their details.
        /// </summary>
        public FTPDirectory ListDirectoryDetails(string path)
        {
            return Run(async token =>
            {
                FtpListItem[] items = await _Client.GetListing(path, token);
                return new FTPDirectory(items.Select(item => new FTPFileInfo(path, item)));
            }, null);
        }

        /// <summary>
        /// Lists the names in a directory; a null path lists the current directory.
        /// </summary>
        public List<string> ListDirectory(string path)
        {
            return Run(async token => (await (path == null ? _Client.GetNameListing(token) : _Client.GetNameListing(path, token))).ToList(), null);
        }

        public long GetFileSize(string path)
        {
            return Run(token => _Client.GetFileSize(path, -1, token), -1);
        }

        public bool FileExists(string path)
        {
            return Run(token => _Client.FileExists(path, token), false);
        }

        /// <summary>
        /// Downloads a file, reporting the bytes transferred; timeoutMs bounds each read.
        /// </summary>
        public Task<bool> DownloadFileAsync(string remotePath, FileInfo localFile, IProgress<long> progress, CancellationToken cancel, int timeoutMs, bool overwrite)
        {
            return RunAsync(async token =>
            {
                _Client.Config.ReadTimeout = timeoutMs;
                _Client.Config.DataConnectionReadTimeout = timeoutMs;
                IProgress<FtpProgress> ftpProgress = progress == null ? null : new Progress<FtpProgress>(p => progress.Report(p.TransferredBytes));
                FtpStatus status = await _Client.DownloadFile(localFile.FullName, remotePath, overwrite ? FtpLocalExists.Overwrite : FtpLocalExists.Skip, FtpVerify.None, ftpProgress, token);
                return status != FtpStatus.Failed;
            }, false, cancel);
        }

        private T Run<T>(Func<CancellationToken, Task<T>> work, T failed)
        {
            return RunAsync(work, failed, CancellationToken.None).GetAwaiter().GetResult();
        }

        private async Task<T> RunAsync<T>(Func<CancellationToken, Task<T>> work, T failed, CancellationToken cancel)
        {
            await _Gate.WaitAsync(cancel);
            try
            {
                if (!_Client.IsConnected)
                {
                    await _Client.Connect(cancel);
                }
                return await work(cancel);
            }
            catch (Exception ex)
            {
                ErrorChanged?.Invoke(this, new FtpErrorEventArgs(ex.InnerException?.Message ?? ex.Message));
                return failed;
            }
            finally
            {
                _Gate.Release();
            }
        }
    }
}
