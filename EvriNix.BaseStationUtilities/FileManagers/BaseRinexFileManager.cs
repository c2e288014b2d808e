using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.FileListings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriNix.BaseStationUtilities.FileManagers
{
	/// <summary>
	/// Base for FTP and HTTP managers; it owns the directory listing cache, which is keyed by the
	/// exact directory string passed in and is never evicted for the life of the instance.
	/// </summary>
	public abstract class BaseRinexFileManager : IDisposable
	{
		#region public members

		/// <summary>
		/// When false, a found listing entry is given size 1 so that the file still counts as
		/// existing and a download is attempted.
		/// </summary>
		public abstract bool HasFileSizeSupport { get; }
		/// <summary>
		/// When false, existence checks always go through a directory listing instead of a per-file
		/// request.
		/// </summary>
		public abstract bool HasSingleFileExistsSupport { get; }

		public RinexService Service { get; }
		public IFileSystem FileSystem { get; }

		#endregion public members

		#region Internal members

		/// <summary>
		/// Reset to empty before each public operation; subclasses fill it from their clients, and
		/// callers read it back through the out error_message.
		/// </summary>
		protected string LastError { get; set; }

		#endregion Internal members

		#region protected methods

		/// <summary>
		/// Cleanup!
		/// </summary>
		protected abstract void DisposeManaged();
		protected abstract long RetrieveFileSize(string path_to_file);
		protected abstract bool RetrieveFileExists(string remote_path);
		protected abstract RemoteDirectory RetrieveDirectoryListing(string remote_directory, DateTime request_time);
		protected abstract bool Download(string filename_to_download, FileInfo download_to, IProgress<long> progress, CancellationToken cancel, int timeoutMilliseconds);

		#endregion protected methods

		#region Constructor //

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="service"></param>
		/// <param name="fileSystem"></param>
		public BaseRinexFileManager(RinexService service, IFileSystem fileSystem)
		{
			Service = service;
			FileSystem = fileSystem;
			// Only non-empty listings are cached here, so an empty or failed listing is fetched
			// again on the next request.
			directoryInfoCache = new ();
		}

		#endregion Constructor //

		#region Methods //

		public bool IsContactable()
		{
			return true;
		}

		#region directory retrieval specfic caching

		/// <summary>
		/// Retrieve the directory listing contents, if the contents are not cached the listing will be fetched and cached
		/// </summary>
		/// <param name="remote_directory"></param>
		/// <param name="request_time"></param>
		/// <returns></returns>
		public RemoteDirectory GetDirectory(string remote_directory, DateTime request_time)
		{
			if (directoryInfoCache.ContainsKey(remote_directory))
			{
				return directoryInfoCache[remote_directory];
			}

			RemoteDirectory return_directory = RetrieveDirectoryListing(remote_directory, request_time);
			if (return_directory != null)
			{
				// An empty listing is returned but not cached, so a later call fetches it again.
				if (return_directory.Count() > 0)
				{
					directoryInfoCache.Add(remote_directory, return_directory);
				}

				return return_directory;
			}

			return null;
		}

		#endregion directory retrieval specfic caching

		/// <summary>
		/// Attempt to get the file size for a remote base station file
		/// </summary>
		/// <param name="file"></param>
		/// <param name="error_message"></param>
		/// <returns></returns>
		public long GetRemoteBaseStationFileSize(RemoteBaseStationFile file, out string error_message)
		{
			// Cleared first so error_message reports only errors raised by this call.
			LastError = string.Empty;
			long size = RetrieveFileSize(file.PathToFile(FileSystem));
			error_message = LastError;
			return size;
		}

		/// <param name="file_to_check"></param>
		/// <param name="request_time">The time of the request - needed in case the URL replacements go on</param>
		/// <param name="error_message"></param>
		/// <returns></returns>
		public bool CheckRemoteBaseStationFileExists(RemoteBaseStationFile file_to_check, DateTime request_time, out string error_message)
		{
			bool does_file_exist = false;
			LastError = string.Empty;

			//Attempt the single file existance check
			string directory_to_fetch = file_to_check.PathOnly();
			string file_to_check_path = file_to_check.PathToFile(FileSystem);
			// A per-file check is used only when no listing is cached yet; once a listing is
			// cached it is used for every later lookup in that directory.
			if (!directoryInfoCache.ContainsKey(directory_to_fetch) && HasSingleFileExistsSupport)
			{
				does_file_exist = RetrieveFileExists(file_to_check_path);
			}
			else
			{
                //Add remote directory listing that contains the file to string (inc. the file name, full file path)
                RemoteDirectory remote_listing = null;
				//We want to check if the remote directory has been cached already
				if (directoryInfoCache.ContainsKey(directory_to_fetch))
				{
					remote_listing = directoryInfoCache[directory_to_fetch];
				}
				else //If it hasn't been cached, we will retrieve the directory contents from remote server and cache it
				{
					remote_listing = GetDirectory(directory_to_fetch, request_time);
				}

				//Check if remote files are returned from the above
				if (remote_listing != null)
				{
                    // checks if the expected filename (inc. full file path) exists in the listing
                    for (int i = 0; !does_file_exist && i < remote_listing.Count(); i++)
					{
                        // This is an exact, case-sensitive comparison of full paths; the name
                        // fallbacks used by FilterExists do not apply here.
                        does_file_exist = remote_listing.ElementAt(i).FullName == file_to_check_path;
                    }
				}
			}

			error_message = LastError;
			return does_file_exist;
		}

		/// <summary>
		/// Returns the files that match remote files that we do expect to exist
		/// All files passed here should be from the same service, and is enforced by the IDownloader class
		/// </summary>
		/// <param name="this_service_files">Files that we want to see if we can download</param>
		/// <param name="request_time">Time of request to filter</param>
		/// <returns>files that exist remote server</returns>
		public IEnumerable<RemoteBaseStationFile> FilterExists(List<RemoteBaseStationFile> this_service_files, DateTime request_time)
		{
			//Create a list to return from the function
			List<RemoteBaseStationFile> list_existing = new List<RemoteBaseStationFile>();
			//Split dictionary into DataModel and associated files as we can use a directory
			Dictionary<string, List<RemoteBaseStationFile>> split_service_files = new Dictionary<string, List<RemoteBaseStationFile>>();
			// Files are grouped by their parent directory so that each directory is listed only
			// once, however many files it holds; null entries are skipped.
			foreach (RemoteBaseStationFile remote_file in this_service_files)
			{
				if (remote_file != null)
				{
					string file_path = FileSystem.GetDirectoryName(remote_file.PathToFile(FileSystem));
					if (split_service_files.ContainsKey(file_path))
					{
						split_service_files[file_path].Add(remote_file);
					}
					else
					{
						List<RemoteBaseStationFile> new_list = new List<RemoteBaseStationFile>() { remote_file };
						split_service_files.Add(file_path, new_list);
					}
				}
			}

			//Loop through the different DataModel files and see if we can perform an ftp listing loop
			LastError = string.Empty;
			foreach (string directory in split_service_files.Keys)
			{
				//Get all the station files on this directory
				List<RemoteBaseStationFile> current_service_station_files = split_service_files[directory];
				RemoteDirectory remote_directory = this.GetDirectory(directory, request_time);

                //Do the test - first with the ftp instance, if that fails, then do it a bit differently - if we have a single file exists support
                if (remote_directory != null)
				{
					current_service_station_files.ForEach(rbs =>
					{
                        //Try an exact match on the file first
						string expected_filename = FileSystem.GetFileName(rbs.PathToFile(FileSystem));
						// Matching runs in three stages, and each later stage runs only if the
						// earlier ones found nothing: exact name, then name without extension,
						// then that name with _R_ swapped for _S_ in the expected name.
						RemoteFileInfo listing_entry = remote_directory
                            .Where(fi => fi.Filename == expected_filename)
                            .FirstOrDefault();

                        //Then try removing the extension from the file
                        if (listing_entry == null)
						{
                            listing_entry = remote_directory
                                .Where(fi => FileSystem.GetFilenameNoExtension(fi.NameOnly) == FileSystem.GetFilenameNoExtension(expected_filename))
                                .FirstOrDefault();
                        }

                        //There's another thing we can check; if the expected filename is _R_, it could be _S_ instead
                        if (listing_entry == null)
                        {
                            listing_entry = remote_directory
                                .Where(fi => fi.NameOnly == FileSystem.GetFilenameNoExtension(expected_filename).Replace("_R_", "_S_"))
                                .FirstOrDefault();
                        }

                        if (listing_entry != null)
						{
							//If we don't have file size support, we need to set a flag to say we should attempt to download instead
							if (!HasFileSizeSupport)
							{
								//We will speculatively download, but want to cause the loops to continue
								listing_entry.Size = 1;
							}
							else
							{
								// Size 0 means the listing did not supply a size, so it is fetched
								// separately; entries with size -1 from name-only listings are
								// left as they are and drop out below.
								if (listing_entry.Size == 0)
									listing_entry.Size = RetrieveFileSize(listing_entry.FullName);
							}
						}

						//We've found something that meets the request, or we don't have file size support
						if (listing_entry != null && listing_entry.Size > 0)
						{
                            // The request is rewritten to the name actually found in the listing,
                            // so a later download uses the variant that was matched.
                            rbs.OverrideFilename(directory, listing_entry.Filename);
							rbs.FileSize = listing_entry.Size;
							list_existing.Add(rbs);
						}
					});
				}
				else
				{
					//If we failed to get the remote directory (i.e. this is not parsable for some reason), then
					//we will try matching using the file size endpoint if supported
					object locker = new object();
					// Without a listing, each file is probed on its own in parallel; list_existing
					// is a plain List, so every add must happen under the lock.
					Parallel.ForEach(current_service_station_files, (rbs, loopState) =>
					{
						long this_file_size = 0;
						string remote_file_to_test = rbs.PathToFile(FileSystem);
						//This is called here because GetRemoteBaseStationSize is different for ENU/NED
						if (RetrieveFileExists(remote_file_to_test))
						{
							// Size 1 means "exists, size unknown"; it only lets the file pass the
							// > 0 test.
							this_file_size = HasFileSizeSupport ? RetrieveFileSize(remote_file_to_test) : 1;
							if (this_file_size > 0)
							{
								rbs.FileSize = this_file_size;
								lock (locker)
								{
									list_existing.Add(rbs);
								}
							}
						}
						else if(!string.IsNullOrEmpty(LastError))
						{
							//If the last error is not null, return out of loop
							loopState.Stop();
						}
					});
				}

			}
			return list_existing;
		}

		/// <summary>
		/// Download the actual base station file (compressed!)
		/// </summary>
		/// <param name="file_to_download"></param>
		/// <param name="download_location"></param>
		/// <param name="cancel"></param>
		/// <returns></returns>
		public bool DownloadFile(RemoteBaseStationFile file_to_download, string download_location, IProgress<long> progress, out string error_message, out FileInfo downloaded_file, CancellationToken cancel = default, bool inBatch = false)
		{
			//Path.GetFileName works on gz files while Path.ChangeExtension doesn't
			downloaded_file = null;
			LastError = string.Empty;

			// The local file name comes from GetFilename; Path.GetFileName keeps compound
			// extensions such as .gz intact.
			FileInfo fi_download_to = new FileInfo(Path.Combine(download_location, Path.GetFileName(file_to_download.GetFilename())));
			string file_to_download_url = file_to_download.PathToFile(FileSystem);

			long filesize = 0;
			if (!inBatch)
			{
				// In batch mode the size request is skipped, so filesize stays 0 and the fallback
				// below sets it to 1 unless the _S_ variant reports a size.
				filesize = RetrieveFileSize(file_to_download_url);
			}

			// exact filename matching may fail due to capital/non-capital nuances - first try loosely matching the rover or base station 
			if (filesize <= 0) //Try again matching rover base station file types
			{
				// IndexOf > 0 requires _R_ after the first character; if the _S_ variant has a
				// size, the URL, the local name and the request's file name all switch to it.
				if (file_to_download_url.IndexOf("_R_") > 0)
				{
					filesize = RetrieveFileSize(file_to_download_url.Replace("_R_", "_S_"));
					if (filesize > 0)
					{
						fi_download_to = new FileInfo(Path.Combine(download_location, Path.GetFileName(file_to_download.GetFilename()).Replace("_R_", "_S_")));
						file_to_download_url = file_to_download_url.Replace("_R_", "_S_");
						file_to_download.OverrideFilename(file_to_download.GetFilename().Replace("_R_", "_S_"));
					}
					else //Still zero, just download anyway
					{
						// Set to 1 so the progress division below never divides by zero, and so
						// the download goes ahead anyway.
						filesize = 1;
					}
				}
				else
				{
					filesize = 1;
				}
			}

            // Progress is reported as 50 * bytes / filesize, so a known size maps the download
            // onto 0..50. With a filesize of 1 the value becomes 50 * bytes; for example, 2000
            // bytes report 100000.
            bool downloaded = this.Download(file_to_download_url, fi_download_to, new Progress<long>(o => { progress?.Report((long)((o * 100 * 0.5) / filesize)); }), cancel, 30000);

			error_message = LastError;
			if (downloaded)
			{
				downloaded_file = fi_download_to;
			}
			return downloaded;
		}

		#region IDisposable Support

		private bool disposedValue = false; // To detect redundant calls
		private Dictionary<string, RemoteDirectory> directoryInfoCache;


		/// <summary>
		/// Standard dispose pattern; DisposeManaged runs at most once, and only when Dispose is
		/// called directly.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					DisposeManaged();
				}
				disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable Support

		#endregion Methods //
	}
}
