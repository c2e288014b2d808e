namespace EvriNix.BaseStationUtilities.FileListings
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// A wrapper around a disposable file stream
    /// </summary>
    public abstract class BaseStreamFileListProcessor : IDisposable
    {
        private bool disposedValue;

        public Stream Stream { get; private set; }

        public BaseStreamFileListProcessor(Stream stream)
        {
            Stream = stream;
        }

        public BaseStreamFileListProcessor(string filename)
        {
            Stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Repeats until no double space remains, because one Replace pass turns four spaces into
        /// two; the end result holds single spaces only.
        /// </summary>
        protected static string SquashSpaces(string input)
        {
            while (input.IndexOf("  ") >= 0)
            {
                input = input.Replace("  ", " ");
            }
            return input;
        }

        /// <summary>
        /// Appends to root only the part of stem beyond the longest stem prefix that runs to the
        /// end of root. Example: root "/a/b" and stem "b/c" share "b", giving "/a/b/c". With no
        /// overlap the strings are joined with no separator added.
        /// </summary>
        public static string MergePaths(string root, string stem)
        {
            if (string.IsNullOrEmpty(root))
            {
                return stem;
            }
            else if (string.IsNullOrEmpty(stem))
            {
                return root;
            }

            int stemLength = 1;
            int rootPosition = 0;

            // This function takes two paths which may be relative to each other but do not necessarily share
            // the same top level directory and merges them together into a single path.

            // e.g. MergePaths('/some/path/to/more','path/to/other/file') =  '/some/path/to/more/path/to/other/file'.
            // The 'some/path/to/more' can be truncated with the common path sequence 'path/to' intact.
            while ((rootPosition + stemLength - 1) < root.Length)
            {
                // Once the whole stem has matched but root goes on, the shorter testStem no
                // longer equals testRoot and the search moves on.
                string testStem = stem.Substring(0, Math.Min(stemLength, stem.Length));
                string testRoot = root.Substring(rootPosition, stemLength);

                if (testStem == testRoot)
                {
                    ++stemLength;
                }
                else
                {
                    ++rootPosition;
                    stemLength = 1;
                }
            }

            // Sometimes the two paths are identical and we need add nothing further.
            if (rootPosition >= root.Length && stemLength == 1)
            {
                return root + stem;
            }

            // stemLength - 1 is the length of the prefix that matched at the end of root, and that
            // prefix is dropped from stem.
            return root + stem.Substring(stemLength - 1);
        }

        /// <summary>
        /// Decodes the 1024-byte chunks as UTF-8 through one decoder, so a multi-byte character
        /// split across a read boundary is kept whole. Reads until the stream returns 0.
        /// </summary>
        protected string ReadStream()
        {
            byte[] buffer = new byte[1024];
            string html = string.Empty;
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];

            int readLength = Stream.Read(buffer, 0, buffer.Length);
            while (readLength > 0)
            {
                html += new string(chars, 0, decoder.GetChars(buffer, 0, readLength, chars, 0));
                readLength = Stream.Read(buffer, 0, buffer.Length);
            }

            return html;
        }

        /// <summary>
        /// The stream passed to the constructor is owned by this object and is disposed with it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Stream != null)
                    {
                        Stream.Dispose();
                        Stream = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
