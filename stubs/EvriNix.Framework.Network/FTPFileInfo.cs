// Replacement for the maker's network library: one entry of an FTP directory listing.
using System;
using FluentFTP;

namespace EvriNix.Framework.Network
{
    public class FTPFileInfo
    {
        public enum DirectoryEntryTypes
        {
            File = 0,
            Directory = 1
        }

        /// <summary>
        /// The listed directory joined with the file name, in the form the directory was asked for.
        /// </summary>
        public string FullName { get; }

        public string Filename { get; }

        public string Path { get; }

        public DirectoryEntryTypes FileType { get; }

        public long Size { get; }

        public DateTime FileDateTime { get; }

        public string Permission { get; }

        /// <summary>
        /// Everything from the first dot on, e.g. ".21o.Z".
        /// </summary>
        public string Extension { get; }

        /// <summary>
        /// The name up to the first dot.
        /// </summary>
        public string NameOnly { get; }

        public bool Valid { get; }

        internal FTPFileInfo(string path, FtpListItem item)
        {
            Path = path ?? string.Empty;
            Filename = item.Name;
            FullName = string.IsNullOrEmpty(Path) ? item.Name : Path.TrimEnd('/') + "/" + item.Name;
            FileType = item.Type == FtpObjectType.Directory ? DirectoryEntryTypes.Directory : DirectoryEntryTypes.File;
            Size = item.Size;
            FileDateTime = item.Modified;
            Permission = item.RawPermissions;
            int dot = item.Name.IndexOf('.');
            NameOnly = dot < 0 ? item.Name : item.Name.Substring(0, dot);
            Extension = dot < 0 ? string.Empty : item.Name.Substring(dot);
            Valid = !string.IsNullOrEmpty(item.Name);
        }
    }
}
