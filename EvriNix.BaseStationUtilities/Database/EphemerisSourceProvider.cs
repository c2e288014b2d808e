/*
 * Gives EphemerisSource records the base provider's data access unchanged; RinexDatabase registers
 * it as EphemerisSources.
 */
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.DatabaseFramework;

namespace EvriNix.BaseStationUtilities.Database
{
    public class EphemerisSourceProvider : BaseDataObjectProvider<EphemerisSource>, IEphemerisSourceProvider
    {
        public EphemerisSourceProvider(IDatabase database, IDatabaseConnection conn) : base(database, conn)
        {
        }
    }
}
