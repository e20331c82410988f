/*
 * Decides whether two values differ: strings by ordinal equality, byte arrays by reference, then
 * length, then content, and floats, doubles and System.Numerics vectors and quaternions component
 * by component against an epsilon. The multi-component overloads reuse the float comparison and
 * stop at the first component that differs.
 */
namespace Coherence.Utils
{
    using System;
    using System.Numerics;

    public static class DiffingExtensions
    {
        public static bool DiffersFrom(this string a, string b)
        {
            return a != b;
        }

        public static bool DiffersFrom(this byte[] a, byte[] b)
        {
            // Same reference, including both null, means equal; exactly one null means different.
            if (a == b)
            {
                return false;
            }
            else if (a == null || b == null)
            {
                return true;
            }

            if (a.Length != b.Length)
            {
                return true;
            }

            // Lengths already match, so the scan stops at the first mismatched byte; two arrays of
            // length zero compare equal.
            for (var i = 0; i < a.Length; ++i)
            {
                if (a[i] != b[i])
                {
                    return true;
                }
            }

            return false;
        }

        public static bool DiffersFrom(this double a, double b, double epsilonDouble)
        {
            // A gap equal to epsilon counts as the same, as does NaN, since NaN > epsilon is
            // false; with epsilon 0.1, 1.0 and 1.05 give a gap of 0.05 and return false.
            return Math.Abs(a - b) > epsilonDouble;
        }

        public static bool DiffersFrom(this float a, float b, float epsilonFloat)
        {
            return Math.Abs(a - b) > epsilonFloat;
        }

        /// <summary>
        /// Each axis is tested alone, not by distance: (0,0) and (0.09,0.09) with epsilon 0.1 do
        /// not differ though their distance is about 0.127.
        /// </summary>
        public static bool DiffersFrom(this Vector2 a, Vector2 b, float epsilonFloat)
        {
            if (DiffersFrom(a.X, b.X, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.Y, b.Y, epsilonFloat))
            {
                return true;
            }

            return false;
        }

        public static bool DiffersFrom(this Vector3 a, Vector3 b, float epsilonFloat)
        {
            if (DiffersFrom(a.X, b.X, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.Y, b.Y, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.Z, b.Z, epsilonFloat))
            {
                return true;
            }

            return false;
        }

        public static bool DiffersFrom(this Vector4 a, Vector4 b, float epsilonFloat)
        {
            if (DiffersFrom(a.X, b.X, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.Y, b.Y, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.Z, b.Z, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.W, b.W, epsilonFloat))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raw components are compared, so q and -q, which describe the same rotation, count as
        /// different.
        /// </summary>
        public static bool DiffersFrom(this Quaternion a, Quaternion b, float epsilonFloat)
        {
            if (DiffersFrom(a.X, b.X, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.Y, b.Y, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.Z, b.Z, epsilonFloat))
            {
                return true;
            }

            if (DiffersFrom(a.W, b.W, epsilonFloat))
            {
                return true;
            }

            return false;
        }
    }
}
