// Replacement for the maker's network library: the error raised by FTPClient.ErrorChanged.
using System;

namespace EvriNix.Framework.Network
{
    public class FtpErrorEventArgs : EventArgs
    {
        public string Message { get; }

        public FtpErrorEventArgs(string message)
        {
            Message = message;
        }
    }
}
