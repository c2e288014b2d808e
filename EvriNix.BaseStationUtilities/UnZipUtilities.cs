using EvriNix.BaseStationUtilities.NetCore;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Lzw;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// Unpacks downloaded archives.
    /// </summary>
    public static class UnZipUtilities
    {
        /// <summary>
        /// Unpacks a .gz, .Z (Unix compress), .zip or .bz2 file into the folder that holds it.
        /// </summary>
        /// <param name="file">The archive.</param>
        /// <param name="outPaths">The paths of the unpacked files are added to this list.</param>
        /// <param name="error">The error message if unpacking failed.</param>
        /// <param name="keep">Only the files it accepts are unpacked (all if null).</param>
        /// <param name="log">Told of each unpacked file.</param>
        /// <returns>Whether the archive was read without error (even if no file was kept).</returns>
        public static bool UnZipFile(string file, IList<string> outPaths, out string error, Predicate<FileInfo> keep, LogEventHandler log)
        {
            error = string.Empty;
            FileInfo input = new FileInfo(file);

            try
            {
                if (input.Extension.ToLower() == ".zip")
                {
                    using (ZipFile zip = new ZipFile(input.FullName))
                    {
                        foreach (ZipEntry entry in zip)
                        {
                            // Entries are unpacked beside the archive without their folders.
                            FileInfo output = new FileInfo(Path.Combine(input.DirectoryName, Path.GetFileName(entry.Name)));

                            if (entry.IsFile && (keep == null || keep(output)))
                            {
                                using (Stream stream = zip.GetInputStream(entry))
                                {
                                    Write(stream, output, outPaths, log);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The one packed file is named as the archive without its extension.
                    FileInfo output = new FileInfo(Path.Combine(input.DirectoryName, Path.GetFileNameWithoutExtension(input.Name)));

                    using (FileStream raw = input.OpenRead())
                    using (Stream stream = input.Extension.ToLower() switch
                    {
                        ".gz" => new GZipInputStream(raw),
                        ".z" => new LzwInputStream(raw),
                        ".bz2" => new BZip2InputStream(raw),
                        _ => throw new NotSupportedException("Unknown archive type " + input.Extension)
                    })
                    {
                        if (keep == null || keep(output))
                        {
                            Write(stream, output, outPaths, log);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes an unpacked stream to its file and adds the file to the list.
        /// </summary>
        private static void Write(Stream stream, FileInfo output, IList<string> outPaths, LogEventHandler log)
        {
            using (FileStream out_stream = File.Create(output.FullName))
            {
                stream.CopyTo(out_stream);
            }

            outPaths.Add(output.FullName);
            log?.Invoke(null, new LogEventArgs(1, "Unpacked " + output.FullName));
        }
    }
}
