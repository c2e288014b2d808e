/*
 * Provider for location records whose one addition builds SQL condition text for a latitude and
 * longitude box, used by the file provider's proximity query.
 */
using System.Globalization;
using EvriNix.DatabaseFramework;
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.DataModel.V1;

namespace EvriNix.BaseStationUtilities.Database.V1
{
    public interface IRinexLocationProvider : IDatabaseObjectProvider<RinexLocation>
    {
        string GetPositionWithinConditionSql(double minLat, double minLong, double maxLat, double maxLong);
    }

    public class RinexLocationProvider : BaseDataObjectProvider<RinexLocation>, IRinexLocationProvider
    {
        public RinexLocationProvider(IDatabase database, IDatabaseConnection conn) : base(database, conn)
        { }

        public string GetPositionWithinConditionSql(double minLat, double minLong, double maxLat, double maxLong)
        {
            var latName = Table.GetColumnByPropertyName("Latitude").Name;
            var longName = Table.GetColumnByPropertyName("Longitude").Name;
            // Bounds use the invariant culture, so the decimal separator is a dot whatever the
            // machine's locale; e.g. minLat 50.5 and maxLat 52.5 give ("lat" BETWEEN 50.5 AND
            // 52.5), inclusive at both ends.
            return "(" + Connection.DelimitName(latName) + " BETWEEN " + minLat.ToString(CultureInfo.InvariantCulture) + " AND " + maxLat.ToString(CultureInfo.InvariantCulture) + ") AND (" + Connection.DelimitName(longName) + " BETWEEN " + minLong.ToString(CultureInfo.InvariantCulture) + " AND " + maxLong.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
