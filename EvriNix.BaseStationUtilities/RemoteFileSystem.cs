using System;

namespace EvriNix.BaseStationUtilities
{
    public class RemoteFileSystem : IFileSystem
    {
        public const string ProtocolDelimiter = "://";
        public const string PathDelimiter = "/";

        // IFileSystem
        public string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Everything after the last slash: "a/b/c.gz" gives "c.gz"; a path without a slash is
            // returned whole.
            int index = path.LastIndexOf(PathDelimiter);
            if (index < 0)
            {
                return path;
            }
            else
            {
                return path.Substring(index + 1);
            }
        }

        public string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Everything before the last slash, without it: "a/b/c.gz" gives "a/b"; a path without
            // a slash gives an empty string.
            int index = path.LastIndexOf(PathDelimiter);
            if (index < 0)
            {
                return string.Empty;
            }
            else
            {
                return path.Substring(0, index);
            }
        }

        public string GetFilenameNoExtension(string filename)
        {
            // Cuts at the first dot, so "abc.x.gz" gives "abc", not "abc.x".
            int index = filename.IndexOf('.');
            if (index == -1)
            {
                return filename;
            }
            else
            {
                return filename.Substring(0, index);
            }
        }

        public string CombinePaths(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1) && string.IsNullOrEmpty(path2))
            {
                return string.Empty;
            }
            
            if (string.IsNullOrEmpty(path1))
            {
                return path2;
            }
            
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }


            // Adds a slash only when path1 lacks one: "a" with "b" and "a/" with "b" both give
            // "a/b".
            if (path1.EndsWith(PathDelimiter))
            {
                return path1 + path2;
            }
            else
            {
                return path1 + PathDelimiter + path2;
            }
        }

        public string GetProtocol(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }

            int index = uri.IndexOf(ProtocolDelimiter);
            if (index < 0)
            {
                return string.Empty;
            }
            else
            {
                return uri.Substring(0, index);
            }
        }

        public string RemoveProtocol(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }

            int index = uri.IndexOf(ProtocolDelimiter);
            if (index < 0)
            {
                return uri;
            }
            else
            {
                return uri.Substring(index + 3);
            }
        }
    }
}
