using System;
using System.IO;

namespace EvriNix.NavSolve.Common.Utils
{
    /// <summary>
    /// File and folder helpers shared by the processes.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// Opens a file for writing. With overwrite an existing file is replaced, otherwise an
        /// existing file makes this throw.
        /// </summary>
        public static Stream OpenFileForWrite(string path, bool overwrite)
        {
            return File.Open(path, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.Read);
        }

        /// <summary>
        /// Deletes a folder and everything in it. Returns false with the reason in status when it
        /// cannot be deleted.
        /// </summary>
        public static bool TryDeleteDirectory(string path, out string status)
        {
            try
            {
                Directory.Delete(path, true);
                status = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                status = e.Message;
                return false;
            }
        }
    }
}
