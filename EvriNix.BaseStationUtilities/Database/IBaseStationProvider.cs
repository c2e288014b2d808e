/*
 * Base station data access that adds three queries to the generic provider: stations near given
 * positions, duplicate groups keyed by an int and string pair for one service, and a count per
 * RINEX version.
 */
using System;
using System.Collections.Generic;
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.DatabaseFramework;

namespace EvriNix.BaseStationUtilities.Database
{
    public interface IBaseStationProvider : IDatabaseObjectProvider<BaseStation>
    {
        IEnumerable<BaseStation> GetFilesWithinApprox(IEnumerable<BaseStationUtilities.GlobalPosition> positions, double degrees);
        Dictionary<Tuple<int, string>, List<BaseStation>> GetAllDuplicates(RinexService service);
        Dictionary<string, int> GetRinexVersionDistribution();
    }
}
