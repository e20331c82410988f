using System;
using System.Numerics;

namespace Coherence.Cram
{
    /// <summary>
    /// How a float is sent: its range, its precision step and the connection's default precision.
    /// </summary>
    public struct FloatMeta
    {
        public float min;
        public float max;
        public float precision;
        public float connectionDefaultPrecision;

        /// <summary>Bits that hold every precision step from min to max.</summary>
        internal int ScaleRangeBitCount => 64 - BitOperations.LeadingZeroCount((ulong)MathF.Round((max - min) / precision));
    }
}
