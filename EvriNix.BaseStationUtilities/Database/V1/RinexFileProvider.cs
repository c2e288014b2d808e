/*
 * Data access for V1 RINEX file records, with two custom queries and an insert that writes related
 * records first. GetDistinctServices lists the distinct service column values in ascending order.
 * GetFilesWithinApprox widens a box around the given positions, selects the ids of files whose
 * location lies inside it through a subquery on the locations table, and loads each file by id.
 * Insert stores the file's location and last downloaded file through the sibling providers of the
 * owning database before storing the file itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.DataModel.V1;
using EvriNix.DatabaseFramework;


namespace EvriNix.BaseStationUtilities.Database.V1
{
    public interface IRinexFileProvider : IDatabaseObjectProvider<RinexFile>
    {
        IEnumerable<string> GetDistinctServices();
        IEnumerable<RinexFile> GetFilesWithinApprox(List<GlobalPosition> positions, double degrees);

    }
    public class RinexFileProvider : BaseDataObjectProvider<RinexFile>, IRinexFileProvider
    {
        IRinexDatabase RinexDatabase;
        public RinexFileProvider(IDatabase database, IDatabaseConnection conn) : base(database, conn)
        {
            // Null when the database passed in is not the V1 RINEX database; the location subquery
            // and Insert both use it.
            RinexDatabase = database as IRinexDatabase;
        }
        public IEnumerable<string> GetDistinctServices()
        {
            //construct the sql.
            string sSql;
            sSql = "select distinct [Service] from " + Connection.DelimitName(Table.Owner, Table.Name) + " order by 1 asc";

            IDatabaseResult result;
            result = Connection.ExecuteQuery(sSql);
            var services = new List<string>();
            // Each row's first column becomes one string; "order by 1" sorts on that column.
            while (result.Next())
            {
                services.Add(result.RowData[0].ToString());
            }
            return services;
        }
        public IEnumerable<RinexFile> GetFilesWithinApprox(List<GlobalPosition> positions, double degrees)
        {
            // The starting extremes lie far outside any coordinate, so the first position replaces
            // all four.
            double minLat = 1E9;
            double maxLat = -1E9;
            double minLong = 1E9;
            double maxLong = -1E9;

            foreach (var pos in positions)
            {
                if (pos.Latitude < minLat)
                    minLat = pos.Latitude;
                if (pos.Latitude > maxLat)
                    maxLat = pos.Latitude;

                if (pos.Longitude < minLong)
                    minLong = pos.Longitude;
                if (pos.Longitude > maxLong)
                    maxLong = pos.Longitude;
            }
            // Example: latitudes 51.0 and 52.0 with degrees 0.5 give a range of 50.5 to 52.5;
            // longitudes widen the same way.
            minLat -= degrees;
            minLong -= degrees;
            maxLat += degrees;
            maxLong += degrees;

            string sSql = "SELECT " + Connection.DelimitName(Table.GetColumnByPropertyName("Id").Name);
            sSql += " FROM " + Connection.DelimitName(Table.Name);
            string sWhere = string.Empty;
            // With an empty list no filter is added, so every file id is returned.
            if (positions != null && positions.Count() > 0)
            {
                sWhere = " WHERE " + Connection.DelimitName(Table.GetColumnByPropertyName("Location").Name) + " IN (";
                sWhere += "SELECT " + Connection.DelimitName(RinexDatabase.Locations.Table.GetColumnByPropertyName("Id").Name);
                sWhere += " FROM " + Connection.DelimitName(RinexDatabase.Locations.Table.Name);
                // The box test comes from the location provider as inclusive BETWEEN conditions on
                // the latitude and longitude columns.
                sWhere += " WHERE " + RinexDatabase.Locations.GetPositionWithinConditionSql(minLat, minLong, maxLat, maxLong);
                sWhere += ")";
            }
            sSql += sWhere;
            var result = Connection.ExecuteQuery(sSql);
            var ret = new List<RinexFile>();
            while (result.Next())
            {
                bool success;
                // Only rows whose id parse reports success are loaded, each with its own Get call.
                int fileId = DataParsers.ParseInt(result.RowData[0].ToString(), 0, out success);
                if (success)
                {
                    ret.Add(Get(fileId));
                }
            }
            return ret;
        }
        /// <summary>
        /// If either related insert fails, &amp;&amp; skips base.Insert, so the file itself is not
        /// stored and false is returned.
        /// </summary>
        public override bool Insert(List<IDatabaseObject> parentList, IDatabaseObject obj, bool upsertChildren = true)
        {
            bool toRet = true;
            RinexFile file = obj as RinexFile;
            
            if (file.Location != null)
            {
                toRet &= RinexDatabase.Locations.Insert(file.Location);
            }

            if (file.LastFileDownloaded != null)
            {
                toRet &= RinexDatabase.LocalBaseStationFiles.Insert(file.LastFileDownloaded);
            }

            return toRet && base.Insert(parentList, obj, upsertChildren);
        }
    }
}
