/*
 * Describes one entry of a remote directory, built either from an FTP listing entry or from a name
 * and size found some other way, so callers see one shape for both. Path holds the directory,
 * Filename the entry name, and FullName the two together.
 */
namespace EvriNix.BaseStationUtilities.FileManagers
{
    using EvriNix.Framework.Network;
    using System;

    public class RemoteFileInfo
    {
        public enum DirectoryEntryTypes
        {
            File = 0,
            Directory = 1
        }

        public string FullName { get; }

        public string Filename { get; }

        // File path without the filename at the end.
        public string Path { get; }

        public DirectoryEntryTypes FileType { get; }

        public long Size { get; set; }

        public DateTime FileDateTime { get; }

        public string Permission { get; }

        public string Extension { get; }

        public string NameOnly { get; }

        public bool Valid { get; }

        public RemoteFileInfo(FTPFileInfo ftpFileInfo)
        {
            FullName = ftpFileInfo.FullName;
            Filename = ftpFileInfo.Filename;
            Path = ftpFileInfo.Path;
            // Only a Directory maps to Directory; every other FTP entry type becomes File.
            FileType = ftpFileInfo.FileType== FTPFileInfo.DirectoryEntryTypes.Directory ? DirectoryEntryTypes.Directory : DirectoryEntryTypes.File;
            Size = ftpFileInfo.Size;
            FileDateTime = ftpFileInfo.FileDateTime;
            Permission = ftpFileInfo.Permission;
            Extension = ftpFileInfo.Extension;
            NameOnly = ftpFileInfo.NameOnly;
            Valid = ftpFileInfo.Valid;
        }

        public RemoteFileInfo(IFileSystem fileSystem, DirectoryEntryTypes type, string directory_path, string name, long size)
        {
            // A name that already starts with the directory is taken as a full path: for
            // "/pub/data" and "/pub/data/abcd1230.15o", Filename is "abcd1230.15o", skipping one
            // separator character.
            if (!string.IsNullOrEmpty(directory_path) && name.StartsWith(directory_path))
            {
                FullName = name;
                Filename = name.Substring(directory_path.Length + 1);
            }
            else
            {
                FullName = fileSystem.CombinePaths(directory_path, name);
                Filename = name;
            }
            Path = directory_path;
            FileType = type;
            Size = size;
            // No date or permission is known on this path, so MinValue and an empty string are
            // stored.
            FileDateTime = DateTime.MinValue;
            Permission = string.Empty;
            NameOnly = fileSystem.GetFilenameNoExtension(Filename);
            // Extension is what remains after removing the name part, e.g. ".15o" from
            // "abcd1230.15o" when NameOnly is "abcd1230".
            Extension = Filename.Replace(NameOnly, string.Empty);
            Valid = true;
        }
    }
}
