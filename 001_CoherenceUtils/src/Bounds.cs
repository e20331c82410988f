/*
 * Clamps integers into an inclusive range and, only in DEBUG builds, logs a warning when a value
 * leaves a range: half-open for floats, closed for integers.
 */
namespace Coherence.Utils
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Coherence.Log;

    public class Bounds
    {
        private static readonly Logger logger = Log.GetLogger<Bounds>();

        /// <summary>
        /// Raising to min happens first, so if min exceeds max the result is max: Clamp(5, 10, 3)
        /// gives 10 from the first step, then 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Clamp(int value, int min, int max)
        {
            var atLeastMin = value < min ? min : value;

            return atLeastMin <= max ? atLeastMin : max;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint Clamp(uint value, uint min, uint max)
        {
            var atLeastMin = value < min ? min : value;

            return atLeastMin <= max ? atLeastMin : max;
        }

        /// <summary>
        /// With Conditional, calls from builds without DEBUG are dropped along with their argument
        /// evaluation, so these checks cost nothing there.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Check(float value, float min, float max, string variableName)
        {
            // NaN fails both comparisons and logs nothing; max itself is out of range, so
            // Check(1f, 0f, 1f, ...) warns.
            if (value < min)
            {
                logger.Warning($"The variable '{variableName}' is out of bounds! Allowed: [{min}, {max}), actual value: {value}");
            }
            else if (value >= max)
            {
                logger.Warning($"The variable '{variableName}' is out of bounds! Allowed: [{min}, {max}), actual value: {value}");
            }
        }

        [Conditional("DEBUG")]
        public static void Check(int value, int min, int max, string variableName)
        {
            // Both ends are allowed here, unlike the float overload: Check(10, 0, 10, ...) is
            // silent.
            if (value < min)
            {
                logger.Warning($"The variable '{variableName}' is out of bounds! Allowed: [{min}, {max}], actual value: {value}");
            }
            else if (value > max)
            {
                logger.Warning($"The variable '{variableName}' is out of bounds! Allowed: [{min}, {max}], actual value: {value}");
            }
        }

        [Conditional("DEBUG")]
        public static void Check(uint value, uint min, uint max, string variableName)
        {
            if (value < min)
            {
                logger.Warning($"The variable '{variableName}' is out of bounds! Allowed: [{min}, {max}], actual value: {value}");
            }
            else if (value > max)
            {
                logger.Warning($"The variable '{variableName}' is out of bounds! Allowed: [{min}, {max}], actual value: {value}");
            }
        }
    }
}
