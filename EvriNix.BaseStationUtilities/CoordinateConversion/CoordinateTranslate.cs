using System;

namespace EvriNix.BaseStationUtilities.CoordinateConversion
{
    public class CoordinateTranslate
    {
        /// <summary>
        /// WGS84 values. Both are public, non-readonly statics, so a change here alters every
        /// conversion.
        /// </summary>
        public static double EARTH_EQUAT_RADIUS = 6378137;
        public static double EARTH_ECCENTRICITY = 0.0818191908426;

        // convert Earth-centred XYZ to latitude, longitude and height
        //
        // x,y,z are earth centred, z is rotational axis,
        // positive point is x lat = 0 lon = 0
        //                 y lat = 0 lon = 90
        //
        // returns 0 on success.

        public static int Ecef2Wgs84(double x, double y, double z, out double Lat, out double Lon, out double De)
        {
            double precision;
            double	a;
            double	eccentricity;
            int	k;
            double	eps;
            double	q;
            double	phi_i;
            double	phi_previous;
            double	sin_lat;
            double	b;
            double	v;
            double	a_e2;

            // The earth's centre has no defined latitude, so it is rejected with -1 and zero
            // outputs.
            if ((x == 0.0) && (y == 0.0) && (z == 0.0))
            {
                Lat = (0.0);
                Lon = (0.0);
                De = (0.0);
                return (-1);
            }	// Invalid!

            a = EARTH_EQUAT_RADIUS;
            eccentricity = EARTH_ECCENTRICITY;
            // Lon and Lat are in radians; use Rad2Deg for degrees.
            Lon = (Math.Atan2(y, x));

            precision = (1.0E-15);
            // Distance from the rotation axis. Points on the axis give q = 0, and z / q becomes
            // infinite.
            q = Math.Sqrt((x * x) + (y * y));

            // Starts from the spherical guess tan(lat) = z/q and refines it for the ellipsoid
            // until it changes by no more than 1e-15.
            phi_i = (z / q);
            a_e2 = (a * eccentricity * eccentricity);
            b = (1.0 - eccentricity * eccentricity);
            k = (0);

            do
            {
                k++;
                phi_previous = (phi_i);
                phi_i = (z / (q - a_e2 / Math.Sqrt((1.0 + b * phi_i * phi_i))));
                eps = Math.Abs( phi_i - phi_previous );
            } while ((k <= (300)) && (eps > precision));

            // An iteration that has not converged within its passes returns 5 with zero outputs.
            if (eps > precision)
            {
                Lat = (0.0);
                Lon = (0.0);
                De = (0.0);
                return (5);
            }

            Lat = (Math.Atan(phi_i));
            sin_lat = (Math.Sin(Lat));
            v = (a / Math.Sqrt((1.0 - eccentricity * eccentricity * sin_lat * sin_lat)));
            // Height above the ellipsoid along the normal, q cos(lat) + z sin(lat) - a^2 / v with v
            // the prime vertical radius; unlike q / cos(lat) - v it holds on the axis too.
            De = ((q * Math.Cos(Lat)) + (z * sin_lat) - (a * a / v));
            return (0);
        }

        /// <summary>
        /// For example, pi radians gives 180 degrees.
        /// </summary>
        public static double Rad2Deg(double rad)
        {
            
            return rad * (180.0 / Math.PI);
        }

        public static double Deg2Rad(double deg)
        {
            return deg * (Math.PI / 180.0);
        }

    }
}
