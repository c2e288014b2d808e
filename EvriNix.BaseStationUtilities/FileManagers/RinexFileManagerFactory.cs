/*
 * Creates and caches one file manager per RINEX service, choosing an FTP or HTTP manager from the
 * service's ServiceType, and disposes all cached managers together. Later calls for the same
 * service object return the cached manager, so its state is shared by every caller for that
 * service.
 */
namespace EvriNix.BaseStationUtilities.FileManagers;

using EvriNix.BaseStationUtilities.DataModel;
using System;
using System.Collections.Generic;

internal class RinexFileManagerFactory : IDisposable
{
    private Dictionary<RinexService, IRinexFileManager> _FileManagers;
    private bool disposedValue;

    public RinexFileManagerFactory()
    {
        _FileManagers = new Dictionary<RinexService, IRinexFileManager>();
    }

    public IRinexFileManager GetFileManager(RinexService service)
    {
        if (!_FileManagers.ContainsKey(service))
        {
            // ServiceType falls back to FTP when the address has no protocol. Any other
            // unrecognised protocol throws below with nothing cached, so each later call for that
            // service throws again.
            switch (service.ServiceType)
            {
                case RinexServiceType.FTP:
                    _FileManagers.Add(service, new FtpRinexFileManager(service));
                    break;
                case RinexServiceType.HTTP:
                    _FileManagers.Add(service, new HttpRinexFileManager(service));
                    break;
                default:
                    throw new NotSupportedException("This type of RINEX service is not currently supported.");
            }
        }
        return _FileManagers[service];
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                foreach (RinexService key in _FileManagers.Keys)
                {
                    // Don't dispose of the RINEX service at this point as it has not been disposed by the RinexStorageManager.
                    if (_FileManagers[key] != null)
                    {
                        _FileManagers[key].Dispose();
                    }
                }
            }

            // After Dispose the dictionary is null, so GetFileManager must not be called again.
            _FileManagers = null;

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
