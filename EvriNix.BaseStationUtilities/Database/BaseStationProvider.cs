/*
 * Reads base stations from the database through the shared provider base: a bounding-box search
 * around a set of positions, a search for rows sharing a service and name, and a count of stations
 * per RINEX version. The box search builds a framework WhereClause and hands it to GetAll, while
 * the two grouping methods write SQL text with column and table names resolved from the provider's
 * Table and delimited by the connection, run it directly and parse the raw rows. GetAllDuplicates
 * then goes back through GetAll once per duplicated pair to load the full records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.DatabaseFramework;
using EvriNix.BaseStationUtilities.DataModel.V1;

namespace EvriNix.BaseStationUtilities.Database
{
    public class BaseStationProvider : BaseDataObjectProvider<DataModel.BaseStation>, IBaseStationProvider
    {
        public BaseStationProvider(IDatabase database, IDatabaseConnection conn) : base(database, conn)
        {
        }

        public IEnumerable<DataModel.BaseStation> GetFilesWithinApprox(IEnumerable<GlobalPosition> positions, double degrees)
        {
            // The min and max start at plus or minus 1e9 so the first position replaces all four;
            // with no positions they stay there and only the printed bounds use them.
            double miny = 1e+09;
            double maxy = -1e+09;
            double minx = 1e+09;
            double maxx = -1e+09;

            foreach (GlobalPosition position in positions ?? Enumerable.Empty<GlobalPosition>())
            {
                if (position.Latitude < miny)
                {
                    miny = position.Latitude;
                }
                if (position.Latitude > maxy)
                {
                    maxy = position.Latitude;
                }
                if (position.Longitude < minx)
                {
                    minx = position.Longitude;
                }
                if (position.Longitude > maxx)
                {
                    maxx = position.Longitude;
                }
            }

            // The box grows by degrees on every side. For positions at (10, 20) and (12, 25) with
            // degrees 0.5, latitude must lie strictly between 9.5 and 12.5 and longitude strictly
            // between 19.5 and 25.5; a station exactly on an edge is left out.
            miny -= degrees;
            minx -= degrees;
            maxy += degrees;
            maxx += degrees;

            Console.WriteLine($"Latitude bounds: {miny}, {maxy}");
            Console.WriteLine($"Longitude bounds: {minx}, {maxx}");

            WhereClause wc = null;
            // With null or empty positions no clause is built and GetAll receives null.
            if (positions != null && positions.Count() > 0)
            {
                SQLIdentifierExpression lat_expression = new SQLIdentifierExpression(Table.GetColumnByPropertyName("Latitude").Name);
                SQLIdentifierExpression long_expression = new SQLIdentifierExpression(Table.GetColumnByPropertyName("Longitude").Name);
                IWhereCondition latitude_lower = new SimpleWhereCondition(lat_expression, WhereComparisonOperator.GreaterThan, miny, WhereValueType.Literal);
                IWhereCondition latitude_upper = new SimpleWhereCondition(lat_expression, WhereComparisonOperator.LessThan, maxy, WhereValueType.Literal);
                IWhereCondition longitude_lower = new SimpleWhereCondition(long_expression, WhereComparisonOperator.GreaterThan, minx, WhereValueType.Literal);
                IWhereCondition longitude_upper = new SimpleWhereCondition(long_expression, WhereComparisonOperator.LessThan, maxx, WhereValueType.Literal);
                wc = new WhereClause(new List<IWhereCondition>() {
                    latitude_lower,
                    latitude_upper,
                    longitude_lower,
                    longitude_upper
                }, WhereLogicalOperator.And);
            }

            return GetAll(wc);
        }

        public Dictionary<Tuple<int, string>, List<DataModel.BaseStation>> GetAllDuplicates(RinexService service)
        {
            // Column names are looked up on this provider's table by property name, so the SQL
            // follows whatever names the table maps those properties to.
            string name = Table.GetColumnByPropertyName(nameof(BaseStation.Name)).Name;
            string servc = Table.GetColumnByPropertyName(nameof(RinexFile.Service)).Name;

            string query = "SELECT ";
            query += Connection.DelimitName(servc) + ", ";
            query += Connection.DelimitName(name) + ", ";
            query += "count(*)\n";
            query += "FROM " + Connection.DelimitName(Table.Name) + "\n";
            if (service != null)
            {
                // The service is matched by its Id; with a null service, duplicates are counted
                // across all services.
                query += $"WHERE {Connection.DelimitName(servc)} = {service.Id}\n";
            }
            query += "GROUP BY " + Connection.DelimitName(servc) + ", " + Connection.DelimitName(name) + "\n";
            // Keeps only (service, name) groups with two or more rows.
            query += "HAVING count(*) > 1";

            IDatabaseResult query_result = Connection.ExecuteQuery(query);

            List<Tuple<int, string>> names_duplicated = new List<Tuple<int, string>>();

            if (query_result != null)
            {
                while (query_result.Next())
                {
                    int serv_id = 0;
                    // A service value that does not parse as an int leaves serv_id at 0, and that
                    // 0 is then used to fetch the rows.
                    int.TryParse(query_result.RowData[0].ToString(), out serv_id);
                    names_duplicated.Add(new Tuple<int, string>(serv_id, query_result.RowData[1].ToString()));
                }
            }

            Dictionary<Tuple<int, string>, List<DataModel.BaseStation>> duplicates = new Dictionary<Tuple<int, string>, List<DataModel.BaseStation>>();

            foreach (Tuple<int,string> name_in_duplicate in names_duplicated)
            {
                SimpleWhereCondition where_service = new SimpleWhereCondition(new SQLIdentifierExpression(servc), WhereComparisonOperator.Equals, name_in_duplicate.Item1);
                SimpleWhereCondition where_name = new SimpleWhereCondition(new SQLIdentifierExpression(name), WhereComparisonOperator.Equals, name_in_duplicate.Item2);
                List<IWhereCondition> conds = new List<IWhereCondition>() { where_service, where_name };
                // Loads the full records for one pair, which is kept only if at least one row
                // comes back. For example, two rows with service 3 and name "ABCD" give the key
                // (3, "ABCD") mapped to both records.
                List<DataModel.BaseStation> dupl = GetAll(new WhereClause(conds, WhereLogicalOperator.And), false).ToList();
                if (dupl != null && dupl.Count() > 0)
                {
                    duplicates.Add(name_in_duplicate, dupl);
                }
            }

            return duplicates;
        }

        public Dictionary<string, int> GetRinexVersionDistribution()
        {
            // The query returns one row per distinct RinexVersion value, ordered by it, so each
            // version key is added once.
            string rinex = Table.GetColumnByPropertyName(nameof(BaseStation.RinexVersion)).Name;

            string query = "SELECT ";
            query += Connection.DelimitName(rinex) + ", ";
            query += "count(*)\n";
            query += "FROM " + Connection.DelimitName(Table.Name) + "\n";
            query += "GROUP BY " + Connection.DelimitName(rinex) + "\n";
            query += "ORDER BY " + Connection.DelimitName(rinex);

            IDatabaseResult query_result = Connection.ExecuteQuery(query);

            Dictionary<string, int> rinex_dic = new Dictionary<string, int>();
            if (query_result != null)
            {
                while (query_result.Next())
                {
                    string rinexver = query_result.RowData[0].ToString();

                    int count = 0;
                    // A count that does not parse leaves 0 for that version.
                    int.TryParse(query_result.RowData[1].ToString(), out count);
                    rinex_dic.Add(rinexver, count);
                }
            }

            return rinex_dic;
        }
    }
}
