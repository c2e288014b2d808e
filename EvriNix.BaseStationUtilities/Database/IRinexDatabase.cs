/*
 * A database that manages its own schema and exposes one provider each for base stations, RINEX
 * services and ephemeris sources.
 */
using EvriNix.DatabaseFramework;
using EvriNix.BaseStationUtilities.DataModel;

namespace EvriNix.BaseStationUtilities.Database
{
    public interface IRinexDatabase : IDatabase, ISchemaManager
    {
        IBaseStationProvider BaseStations { get; }
        IRinexServiceProvider Services { get; }
        IEphemerisSourceProvider EphemerisSources { get; }
    }
}
