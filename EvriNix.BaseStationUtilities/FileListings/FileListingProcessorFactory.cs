/*
 * Picks the listing parser for a file list format: HTML directory pages or column-based list
 * files, both reading the given stream against the service's filename templates.
 */
namespace EvriNix.BaseStationUtilities.FileListings
{
    using EvriNix.BaseStationUtilities.DataModel;
    using System.IO;

    public static class FileListingProcessorFactory
    {
        public static IFileListingProcessor Create(FileListingProcessorType type,
            Stream stream, RinexService service)
        {
            switch (type)
            {
                case FileListingProcessorType.HTML:
                    {
                        return new HtmlFileListProcessor(stream, service);
                    }
                case FileListingProcessorType.ListFile:
                    {
                        return new ListFileProcessor(stream, service);
                    }
            }
            // Any other type gets null, so callers must check the result.
            return null;
        }
    }
}
