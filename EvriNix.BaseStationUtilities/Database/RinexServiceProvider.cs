/*
 * Gives RinexService records the base provider's data access unchanged; RinexDatabase registers it
 * as Services.
 */
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.DatabaseFramework;

namespace EvriNix.BaseStationUtilities.Database
{
    public class RinexServiceProvider : BaseDataObjectProvider<RinexService>, IRinexServiceProvider
    {
        public RinexServiceProvider(IDatabase database, IDatabaseConnection conn) : base(database, conn)
        {
        }
    }
}
