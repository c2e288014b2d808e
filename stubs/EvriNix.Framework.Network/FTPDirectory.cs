// Replacement for the maker's network library: the entries of one FTP directory listing.
using System.Collections.Generic;

namespace EvriNix.Framework.Network
{
    public class FTPDirectory : List<FTPFileInfo>
    {
        public FTPDirectory(IEnumerable<FTPFileInfo> entries) : base(entries)
        {
        }
    }
}
