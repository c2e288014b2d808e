/*
 * Path and URI helpers: file and directory names, extension removal, path joining, and splitting
 * off a URI's protocol.
 */
namespace EvriNix.BaseStationUtilities
{
    public interface IFileSystem
    {
        string GetFileName(string path);
        string GetDirectoryName(string path);
        string GetFilenameNoExtension(string filename);
        string CombinePaths(string path1, string path2);
        string GetProtocol(string uri);
        string RemoveProtocol(string uri);
    }

}
