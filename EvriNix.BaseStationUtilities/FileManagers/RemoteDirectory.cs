using EvriNix.Framework.Network;
using System.Collections.Generic;

namespace EvriNix.BaseStationUtilities.FileManagers
{
	/// <summary>
	/// Abstraction of a directory listing from several different source types
	/// This class contains an list of all Remote Directory File Infos
	///
	/// Currently we have implemented this for: 
	/// 
	/// 1) FTP and FTPServer both use FTPClient meaning we can listing FTPDirectories
	/// 2) HTTP where we parse the contents of the remote server directory view (rinex base stations only)
	/// </summary>
	public class RemoteDirectory : List<RemoteFileInfo>
	{
		public string DirectoryPath { get; }

		/// <summary>
		/// Add directory remote files
		/// </summary>
		/// <param name="directoryPath"></param>
		/// <param name="ftpDirectory"></param>
		public RemoteDirectory(string directoryPath, FTPDirectory ftpDirectory)
		{
			DirectoryPath = directoryPath;
			foreach (FTPFileInfo info in ftpDirectory)
			{
				Add(new RemoteFileInfo(info));
			}
		}

		public RemoteDirectory(IFileSystem fileSystem, string directoryPath, IEnumerable<string> filenames)
		{
			DirectoryPath = directoryPath;
			foreach (string filename in filenames)
			{
				// Every entry is recorded as a file with size -1, meaning the size is unknown.
				Add(new RemoteFileInfo(fileSystem, RemoteFileInfo.DirectoryEntryTypes.File, directoryPath, filename, -1));
			}
		}
	}
}
