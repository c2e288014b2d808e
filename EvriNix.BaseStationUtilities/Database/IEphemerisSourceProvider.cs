/*
 * Typed provider for ephemeris sources; it adds no members to the generic database object
 * provider.
 */
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.DatabaseFramework;

namespace EvriNix.BaseStationUtilities.Database
{
    public interface IEphemerisSourceProvider : IDatabaseObjectProvider<EphemerisSource>
    {
    }
}
