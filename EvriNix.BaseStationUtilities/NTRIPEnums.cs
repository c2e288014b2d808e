/*
 * Stream attributes for NTRIP sources: single base or network solution, authentication scheme, and
 * carrier phase content.
 */
using EvriNix.BaseStationUtilities.DataModel;
using EvriNix.BaseStationUtilities.Database;

namespace EvriNix.BaseStationUtilities
{
    public enum StreamSolution
    {
        SingleBase,
        Network,
        Unknown
    }

    public enum Authentication
    {
        None,
        Basic,
        Digest
    }

    public enum CarrierPhaseInfo
    {
        None,
        L1,
        L1L2,
        Unknown
    }
}
