using System;

namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// Maps a step's own 0 to 100 progress into a slice of its parent's, e.g. offset 50 and
    /// ratio 0.4 turn 0..100 into 50..90. A null parent receives nothing.
    /// </summary>
    public class ProgressCalculator : IProgress<long>
    {
        private IProgress<long> parent;
        private long offset;

        /// <summary>
        /// The share of the parent's range that this step covers.
        /// </summary>
        public double RatioOfTotal { get; set; }

        public ProgressCalculator(IProgress<long> parent, double ratio, long offset)
        {
            this.parent = parent;
            this.offset = offset;
            RatioOfTotal = ratio;
        }

        public void Report(long value)
        {
            parent?.Report(offset + (long)(value * RatioOfTotal));
        }
    }
}
