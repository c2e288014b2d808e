using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.DatabaseFramework;

namespace EvriNix.BaseStationUtilities.Database
{
    /// <summary>
    /// Provider for RINEX services; adds nothing to the base provider.
    /// </summary>
    public interface IRinexServiceProvider : IDatabaseObjectProvider<RinexService>
    {
    }
}
