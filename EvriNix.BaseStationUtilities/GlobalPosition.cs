/*
 * Holds one position as latitude, longitude and altitude, optionally with ECEF coordinates and a
 * coordinate system name; the distance search in the base station collection reads only Latitude
 * and Longitude, in degrees.
 */
namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// A position in degrees and metres, with its ECEF coordinates and datum where known.
    /// </summary>
    public class GlobalPosition
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double ECEF_X { get; set; }
        public double ECEF_Y { get; set; }
        public double ECEF_Z { get; set; }
        public string CoordinateSystem { get; set; }

        public GlobalPosition()
        {
        }

        /// <summary>
        /// With this constructor the ECEF values stay 0 and CoordinateSystem stays null.
        /// </summary>
        public GlobalPosition(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public GlobalPosition(double latitude, double longitude, double altitude, double ecef_x, double ecef_y, double ecef_z, string coordinateSystem)
            : this(latitude, longitude, altitude)
        {
            ECEF_X = ecef_x;
            ECEF_Y = ecef_y;
            ECEF_Z = ecef_z;
            CoordinateSystem = coordinateSystem;
        }
    }
}
