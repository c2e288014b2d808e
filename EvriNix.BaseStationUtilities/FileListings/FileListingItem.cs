/*
 * Holds one listed remote file: its full path and its size in bytes, 0 when unknown.
 */
namespace EvriNix.BaseStationUtilities.FileListings
{
    public class FileListingItem
    {
        public string FullFilename { get; }
        public int FileSize { get; }

        public FileListingItem(string fullFilename, int fileSize)
        {
            FullFilename = fullFilename;
            FileSize = fileSize;
        }
    }
}
