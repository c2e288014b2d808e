/*
 * Turns a flat list of version-1 RINEX file records, each carrying both station and server
 * details, into RinexService objects that each own a list of BaseStation objects. A first pass
 * creates one service per distinct service name. A second pass builds a station for every record
 * with that name and links it back to its service.
 */
namespace EvriNix.BaseStationUtilities.DataModel
{
    using EvriNix.BaseStationUtilities.DataModel.V1;
    using System.Collections.Generic;
    using System.Linq;

    public static class RinexDataConverter
    {
        /// <summary>
        /// Takes a rinex database containing RinexFiles (v1) and converts it to a set of RinexService objects
        /// </summary>
        /// <param name="v1Database"></param>
        /// <returns></returns>
        public static IEnumerable<RinexService> ConvertDatabase(IEnumerable<RinexFile> v1Database)
        {
            List<RinexService> rinexServices = new List<RinexService>();
            // The first record seen for a name sets that service's server settings; later records
            // with the same name but different settings are not merged in.
            foreach(var file in v1Database)
            {
                // Create the list of services
                if (rinexServices.Where(serv => serv.Name == file.Service).Count() == 0)
                {
                    RinexService service = new RinexService();
                    service.LoginRequired = file.LoginRequired;
                    service.MaintainingCountry = file.MaintainingCountry;
                    service.Name = file.Service;
                    service.ReplacementPath = file.ReplacementPath;
                    service.RinexFilePeriod = file.RinexFilePeriod;
                    service.ServerAddress = file.ServerAddress;
                    // The record's Filename becomes the service's short filename template.
                    service.FilenameTemplateShort = file.Filename;
                    rinexServices.Add(service);
                }
            }

            // v1Database is enumerated again for every service, so a source that yields different
            // items on each pass would give inconsistent station lists.
            foreach (var service in rinexServices)
            {
                // Convert all rinex files for each service 
                var rinexFiles = v1Database.Where(file => file.Service == service.Name);
                List<BaseStation> knownStations = new List<BaseStation>();
                foreach (var file in rinexFiles)
                {
                    BaseStation station = new BaseStation();
                    station.Agency = file.Agency;
                    station.Antenna = file.Antenna;
                    station.City = file.City;
                    station.Country = file.Country;
                    station.Filename = file.Filename;
                    station.Link = file.Link;
                    station.MarkerName = file.MarkerName;
                    station.Name = file.Name;
                    station.Receiver = file.Receiver;
                    station.Status = file.Status;
                    station.Type = file.Type;
                    // Each station points back to its service, matching the SchemaContainingParent
                    // link on BaseStation.Service.
                    station.Service = service;
                    // Records without a location keep 0 for every coordinate.
                    if (file.Location != null)
                    {
                        station.Latitude = file.Location.Latitude;
                        station.Longitude = file.Location.Longitude;
                        station.Altitude = file.Location.Altitude;
                        station.ECEF_X = file.Location.ECEF_X;
                        station.ECEF_Y = file.Location.ECEF_Y;
                        station.ECEF_Z = file.Location.ECEF_Z;
                    }

                    knownStations.Add(station);
                }
                service.BaseStations = knownStations;
            }
            return rinexServices;
        }
    }
}
