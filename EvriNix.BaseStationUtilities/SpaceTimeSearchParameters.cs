using System.Collections.Generic;

namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// The positions to search around and the time span, in GPS nanoseconds, to find files for.
    /// </summary>
    public class SpaceTimeSearchParameters
    {
        public long StartNano { get; set; }
        public long EndNano { get; set; }
        public List<GlobalPosition> Positions { get; set; }

        public SpaceTimeSearchParameters()
        {
        }

        public SpaceTimeSearchParameters(long startNano, long endNano, List<GlobalPosition> positions)
        {
            StartNano = startNano;
            EndNano = endNano;
            Positions = positions;
        }
    }
}
