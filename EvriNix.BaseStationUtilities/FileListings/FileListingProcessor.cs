/*
 * Kinds of file listing source, and a disposable interface that decodes the listing under a root
 * path into items.
 */
using System;
using System.Collections.Generic;

namespace EvriNix.BaseStationUtilities.FileListings
{
    public enum FileListingProcessorType
    {
        None,
        HTML,
        ListFile
    }

    public interface IFileListingProcessor : IDisposable
    {
        IEnumerable<FileListingItem> Decode(string rootPath);
    }
}
