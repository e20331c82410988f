#pragma warning disable 7022
#pragma warning disable RCS1202

namespace Coherence.Utils
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    /// <summary>A static utility class for performing debug checks over data</summary>
    public class Bounds
    {
        /// <summary>Performs a clamp, should be inline-optimized</summary>
        /// <returns>the value constrained between min and max.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Clamp(int value, int min, int max)
        {
            // When min exceeds max, max wins because it is tested first. For example, Clamp(5, 10,
            // 3) returns 3.
            return value > max ? max :
                value < min ? min :
                value;
        }

        /// <summary>Performs a clamp, should be inline-optimized</summary>
        /// <returns>the value constrained between min and max.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint Clamp(uint value, uint min, uint max)
        {
            // Same order as the int overload: max is tested before min.
            return value > max ? max :
                value < min ? min :
                value;
        }

        /// <summary>Checks if a float value is between to floats (inclusive)</summary>
        /// <param name="variableName">Useful to log which value was out of bounds</param>
        [Conditional("DEBUG")]
        public static void Check(float value, float min, float max, string variableName)
        {
            // A NaN value fails both comparisons, so it is never logged. Because the method is
            // Conditional("DEBUG"), calls to it and the evaluation of their arguments are removed
            // from builds without DEBUG.
            if (value < min || value > max)
            {
                Coherence.Log.Error("Variable {0} has value {1} which is outside the min-max range {2} - {3}.",
                    variableName, value, min, max);
            }
        }

        /// <summary>Checks if an int is between two ints (inclusive)</summary>
        /// <param name="variableName">Useful to log which value was out of bounds</param>
        [Conditional("DEBUG")]
        public static void Check(int value, int min, int max, string variableName)
        {
            // Both bounds are inclusive, so value == min or value == max is never logged.
            if (value < min || value > max)
            {
                Coherence.Log.Error("Variable {0} has value {1} which is outside the min-max range {2} - {3}.",
                    variableName, value, min, max);
            }
        }

        /// <summary>Checks if a uint is between two uints (inclusive)</summary>
        /// <param name="variableName">Useful to log which value was out of bounds</param>
        [Conditional("DEBUG")]
        public static void Check(uint value, uint min, uint max, string variableName)
        {
            // Inclusive as well. With uint, a min of 0 can never be undershot.
            if (value < min || value > max)
            {
                Coherence.Log.Error("Variable {0} has value {1} which is outside the min-max range {2} - {3}.",
                    variableName, value, min, max);
            }
        }
    }
}
