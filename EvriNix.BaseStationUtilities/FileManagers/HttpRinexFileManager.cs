using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.FileListings;

namespace EvriNix.BaseStationUtilities.FileManagers
{
	/// <summary>
	/// A file manager implemented using HTTP
	/// </summary>
	internal class HttpRinexFileManager : BaseRinexFileManager, IRinexFileManager
	{
        #region public members
        /// <summary>
        /// HTTP gives no size or per-file existence information, so files found in a listing are
        /// assumed to exist and are downloaded to find out.
        /// </summary>
        public override bool HasFileSizeSupport => false;
		public override bool HasSingleFileExistsSupport => false;
        public string Name { get { return "HttpRinexFileManager"; } }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="service"></param>
        internal HttpRinexFileManager(RinexService service) : base(service, new RemoteFileSystem())
        {
        }
        #endregion

        #region HTTP Specific file retrieval

        /// <summary>
        /// This has been naive implemented for now
        /// We will just return back a non zero value in order to ensure the file is downloaded
        /// </summary>
        /// <param name="remote_file"></param>
        /// <returns></returns>
        protected override long RetrieveFileSize(string remote_file)
        {
			//ENU is lazy loaded, so pretend it exists at this point
			return 1;
        }

		/// <summary>
		/// This always returns false, so in the FilterExists fallback path no file is ever reported
		/// as existing over HTTP.
		/// </summary>
		protected override bool RetrieveFileExists(string remote_path)
		{
			//No support for this, allow file download to resolve
			return false;
		}

		protected override RemoteDirectory RetrieveDirectoryListing(string remote_directory, DateTime request_time)
		{
			//Format the URL for the directory
			List<string> directory_listing_filenames = new List<string>();


			// The trailing slash makes the server return the directory index page, unless a list
			// file name is appended below.
			string remote_directory_listing = FileSystem.CombinePaths(Service.ServerAddress, remote_directory) + "/";

			//If we have a list file, we need to append it to the path
			FileListingProcessorType fileListingProcessorType = FileListingProcessorType.None;
			if (!string.IsNullOrEmpty(Service.ListFileTemplate))
			{
				// When a list file template is set, the listing is read from that generated file
				// instead of an HTML index page.
				remote_directory_listing = FileSystem.CombinePaths(remote_directory_listing, PathFormatter.ReplaceStrings(Service.ListFileTemplate, "", request_time, ""));
				fileListingProcessorType = FileListingProcessorType.ListFile;
			}
			else
			{
				fileListingProcessorType= FileListingProcessorType.HTML;
			}

			//We can't use the existing proxy as we need to rewrite headers for NED, so use a stock HTTP wrapper
			var responseStream = GetWebResponseStream(remote_directory_listing);
			using (var fileListingProcessor = FileListingProcessorFactory.Create(fileListingProcessorType, responseStream, Service))
			{
				// The trailing slash passed to Decode is part of the prefix for the full file
				// names it returns.
				var entries = fileListingProcessor.Decode(string.Concat(remote_directory, "/"));
				foreach (FileListingItem listingItem in entries)
				{
					directory_listing_filenames.Add(listingItem.FullFilename);
				}
			}

			return new RemoteDirectory(FileSystem, remote_directory, directory_listing_filenames);
		}

		/// <summary>
		/// Used by existing code when we consider we need to refer to an NGS style file listing
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private string GetWebResponse(string url)
		{
			var responseStream = GetWebResponseStream(url);
			string outcome = string.Empty;
			if (responseStream != null)
			{
				using (StreamReader reader = new StreamReader(responseStream))
				{
					outcome = reader.ReadToEnd();
				}
			}
			return outcome;
		}

		private Stream GetWebResponseStream(string url)
		{
			// GetResponse throws on HTTP error statuses, and the exception reaches the caller
			// rather than being stored in LastError.
			var response = (HttpWebResponse)HttpWebRequest.Create(url).GetResponse();
			return response.GetResponseStream();
		}

        public IEnumerable<string> GetAllFilenames(DateTime request_time, out string error_message, bool rinex_v3 = false)
        {
            List<string> contents = new List<string>();
            LastError = string.Empty;

			string directory;
			//Check RINEX version - we need to match
			if (rinex_v3 && !string.IsNullOrEmpty(Service.ReplacementPathRinex3))
            {
				directory = PathFormatter.ReplaceStrings(Service.ReplacementPathRinex3, string.Empty, request_time, string.Empty);
            }
            else
            {
				directory = PathFormatter.ReplaceStrings(Service.ReplacementPath, string.Empty, request_time, string.Empty);
			}

            if (!string.IsNullOrEmpty(directory))
            {
                // This goes through the base-class cache, so a directory that was listed once is
                // not fetched again.
                RemoteDirectory listing = this.GetDirectory(directory, request_time);
                if (listing != null)
                {
                    contents = listing.Select(rfi => rfi.Filename).ToList();
                }
            }

			error_message = LastError;
            return contents;
        }

		protected override bool Download(string filename_to_download, FileInfo download_to, IProgress<long> progress, CancellationToken cancel, int timeoutMilliseconds)
		{
			//We can't use the existing proxy as we need to rewrite headers for NED, so use a stock HTTP wrapper
			if (File.Exists(download_to.FullName))
				File.Delete(download_to.FullName);

			// The request is not cancellable, and progress and timeoutMilliseconds are ignored;
			// the filesize total is counted but never used.
			var response = (HttpWebResponse)HttpWebRequest.Create(FileSystem.CombinePaths(Service.ServerAddress, filename_to_download)).GetResponse();

			long filesize = 0;

			using (Stream stream = response.GetResponseStream())
			{
				byte[] buffer = new byte[65536];
				using (FileStream fileStream = new FileStream(download_to.FullName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
				{
					int nRead = stream.Read(buffer, 0, buffer.Length); //Start me up!
					while (nRead > 0)
					{
						fileStream.Write(buffer, 0, nRead);
						filesize += nRead;
						nRead = stream.Read(buffer, 0, buffer.Length);
					}
				}
			}

			// This returns true whenever the file exists, even if zero bytes were written.
			return File.Exists(download_to.FullName);
		}
		#endregion

		protected override void DisposeManaged()
		{
		}
    }
}
