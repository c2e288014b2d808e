using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.Database;
using EvriNix.BaseStationUtilities.NetCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// The base stations of the base station database, searched by distance.
    /// </summary>
    public class BaseStationServerCollection
    {
        /// <summary>
        /// Mean earth radius and the length of one degree of latitude, in kilometres.
        /// </summary>
        private const double earth_radius_km = 6371.0;
        private const double km_per_degree = earth_radius_km * Math.PI / 180.0;

        private LogEventHandler log_event;

        public BaseStationServerCollection(LogEventHandler logEvent)
        {
            log_event = logEvent;
        }

        /// <summary>
        /// Finds the stations within distance_in_km of any of the positions, nearest first. The
        /// database is asked for a box around the positions, widened so that it holds the whole
        /// distance at the highest latitude, and the great-circle distance then decides.
        /// </summary>
        /// <param name="positions">The positions.</param>
        /// <param name="distance_in_km">The distance in kilometers.</param>
        /// <param name="progress">The progress, 0 to 100.</param>
        /// <param name="cancel">The cancel token.</param>
        /// <returns>The stations, each with its service.</returns>
        public List<BaseStation> FindClosestBaseStations(IEnumerable<GlobalPosition> positions, double distance_in_km, IProgress<long> progress = null, CancellationToken cancel = default)
        {
            List<GlobalPosition> position_list = positions?.ToList() ?? new List<GlobalPosition>();
            List<Tuple<double, BaseStation>> found = new List<Tuple<double, BaseStation>>();
            if (position_list.Count == 0)
            {
                return new List<BaseStation>();
            }

            double max_latitude = position_list.Max(p => Math.Abs(p.Latitude));
            double degrees = distance_in_km / (km_per_degree * Math.Max(Math.Cos(max_latitude * Math.PI / 180.0), 0.01));
            List<BaseStation> candidates = RinexDatabase.Instance.BaseStations.GetFilesWithinApprox(position_list, degrees).ToList();
            log_event?.Invoke(this, new LogEventArgs(1, $"{candidates.Count} base stations within {degrees:F2} degrees."));

            for (int i = 0; i < candidates.Count; i++)
            {
                if (cancel.IsCancellationRequested)
                {
                    return new List<BaseStation>();
                }

                double distance = position_list.Min(p => DistanceInKm(p.Latitude, p.Longitude, candidates[i].Latitude, candidates[i].Longitude));
                if (distance <= distance_in_km)
                {
                    found.Add(new Tuple<double, BaseStation>(distance, candidates[i]));
                }
                progress?.Report((i + 1) * 100L / candidates.Count);
            }

            return found.OrderBy(t => t.Item1).Select(t => t.Item2).ToList();
        }

        /// <summary>
        /// Great-circle (haversine) distance between two points given in degrees.
        /// </summary>
        private static double DistanceInKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dlat = (lat2 - lat1) * Math.PI / 180.0;
            double dlon = (lon2 - lon1) * Math.PI / 180.0;
            double a = Math.Sin(dlat / 2) * Math.Sin(dlat / 2) +
                Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) * Math.Sin(dlon / 2) * Math.Sin(dlon / 2);
            return 2 * earth_radius_km * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }
    }
}
