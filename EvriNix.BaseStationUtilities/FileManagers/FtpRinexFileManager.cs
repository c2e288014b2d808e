/*
 * Implements the base manager's retrieval hooks over an FTP client whose host comes from the
 * service's server address with the protocol removed. The client's error event writes into
 * LastError, which each operation clears first and the base class reads back as its error message.
 * Directory listings try a detailed listing and fall back to a name-only one, giving null if both
 * fail. Downloads block on the client's asynchronous download, and DisposeManaged unhooks the
 * error handler and drops the client reference.
 */
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.Framework.Network;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace EvriNix.BaseStationUtilities.FileManagers
{
	/// <summary>
	/// A file manager implemented using FTP
	/// </summary>
	public class FtpRinexFileManager : BaseRinexFileManager, IRinexFileManager
	{
		#region Private memebers
		private FTPClient _Client;
		private EventHandler<FtpErrorEventArgs> _ErrorEvent;
		#endregion

		#region public members
		public override bool HasFileSizeSupport => true;
		public override bool HasSingleFileExistsSupport => true;
		public string Name { get { return "FtpRinexFileManager"; } }
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="service"></param>
		internal FtpRinexFileManager(RinexService service) : base(service, new RemoteFileSystem())
		{
			this._Client = new FTPClient(this.FileSystem.RemoveProtocol(service.ServerAddress), null, null);

			// The handler is kept in a field so DisposeManaged can remove this same delegate
			// instance; unsubscribing a new lambda would not match it.
			this._ErrorEvent = new EventHandler<FtpErrorEventArgs>((o, a) => LastError = a.Message);
			this._Client.ErrorChanged += this._ErrorEvent;
		}
		#endregion

		#region FTP specific methods

		/// <summary>
		/// A missing directory can make the listing calls throw, so each is caught and leaves its
		/// result null, which moves on to the fallback or to a null return.
		/// </summary>
		protected override RemoteDirectory RetrieveDirectoryListing(string remote_directory, DateTime request_time)
		{
			RemoteDirectory remote_dir = null;
			FTPDirectory ftp_directory = null;
			//Turns out it can throw where the directory doesn't exist!
			try
			{
				ftp_directory = this._Client.ListDirectoryDetails(remote_directory);
			}
			catch (Exception) //Can't test missing directory any differently!
			{
				//ftp_directory will be null
			}

			if (ftp_directory != null)
			{
				remote_dir = new RemoteDirectory(remote_directory, ftp_directory);
			}
			else
			{
				List<string> remote_direct_listing = null;
				try
				{
					// The fallback name-only listing of the same directory.
					remote_direct_listing = this._Client.ListDirectory(remote_directory);
				}
				catch (Exception) { }

				if (remote_direct_listing != null)
				{
					// Entries built from bare names get a size of -1 from RemoteDirectory, as no
					// size is known here.
					remote_dir = new RemoteDirectory(FileSystem, remote_directory, remote_direct_listing);
				}
			}

			return remote_dir;
		}

		/// <summary>
		/// Retrieve file size
		/// </summary>
		/// <param name="remote_file"></param>
		/// <returns></returns>
		protected override long RetrieveFileSize(string remote_file)
		{
			LastError = string.Empty;
			return this._Client.GetFileSize(remote_file);
		}

		/// <summary>
		/// Determine if file exists
		/// </summary>
		/// <param name="remote_path"></param>
		/// <returns></returns>
		protected override bool RetrieveFileExists(string remote_path)
		{
			LastError = string.Empty;
			return this._Client.FileExists(remote_path);
		}

		protected override bool Download(string filename_to_download, FileInfo download_to, IProgress<long> progress, CancellationToken cancel, int timeoutMilliseconds)
		{
			// Result blocks the calling thread until the asynchronous download completes.
			return this._Client.DownloadFileAsync(filename_to_download, download_to, progress, cancel, timeoutMilliseconds, true).Result;
		}

		#endregion

		public IEnumerable<string> GetAllFilenames(DateTime request_time, out string error_message, bool rinex_v3 = false)
		{
			LastError = string.Empty;
			// The RINEX 3 template is used when rinex_v3 is set, with request_time filled into the
			// path.
			string directory = PathFormatter.ReplaceStrings(rinex_v3 ? Service.ReplacementPathRinex3 : Service.ReplacementPath, string.Empty, request_time, string.Empty);
			List<string> listing = _Client.ListDirectory(directory);
			error_message = LastError;
			//Extract the filenames without path
			if (listing != null && listing.Count() > 0)
			{
				// The names are copied, then the client's own list is cleared and refilled with
				// bare file names, so "/pub/x/abc.gz" becomes "abc.gz"; a null or empty listing is
				// returned unchanged.
				List<string> short_filenames = new List<string>(listing);
				listing.Clear();
				foreach (string filename_with_path in short_filenames)
				{
					listing.Add(Path.GetFileName(filename_with_path));
				}
			}
			return listing;
		}
		protected override void DisposeManaged()
		{
			//Cleanup
			this._Client.ErrorChanged -= this._ErrorEvent;
			this._Client = null;
		}
	}
}
