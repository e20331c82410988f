/*
 * Change-detection predicates that report whether two values differ: exact comparison for strings
 * and byte arrays, and tolerance-based comparison for floating-point scalars, vectors and
 * quaternions.
 */
using System;
using System.Numerics;

namespace Coherence.Utils
{
    public static class DiffingExtensions
    {
        public static bool DiffersFrom(this string a, string b)
        {
            return !string.Equals(a, b);
        }

        public static bool DiffersFrom(this byte[] a, byte[] b)
        {
            // Two nulls count as equal and a single null differs; otherwise the lengths are
            // compared, then the bytes, stopping at the first mismatch.
            if (a == null && b == null)
            {
                return false;
            }
            else if (a == null || b == null)
            {
                return true;
            }
            else if (a.Length != b.Length)
            {
                return true;
            }

            for (var i = 0; i < a.Length; i++)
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
            return Math.Abs(a - b) >= epsilonDouble;
        }

        public static bool DiffersFrom(this float a, float b, float epsilonFloat)
        {
            return Math.Abs(a - b) >= epsilonFloat;
        }

        public static bool DiffersFrom(this Vector2 a, Vector2 b, float epsilonFloat)
        {
            // Squared length is compared against the squared epsilon, which avoids a square root.
            // For example, with epsilon 0.1, a difference of (0.3, 0.4) gives 0.25 >= 0.01, so the
            // vectors differ.
            return (a - b).LengthSquared() >= epsilonFloat * epsilonFloat;
        }

        public static bool DiffersFrom(this Vector3 a, Vector3 b, float epsilonFloat)
        {
            return (a - b).LengthSquared() >= epsilonFloat * epsilonFloat;
        }

        public static bool DiffersFrom(this Vector4 a, Vector4 b, float epsilonFloat)
        {
            return (a - b).LengthSquared() >= epsilonFloat * epsilonFloat;
        }

        public static bool DiffersFrom(this Quaternion a, Quaternion b, float epsilonFloat)
        {
            // A dot product at or below epsilon reports a difference at once. Otherwise the
            // component-wise distance decides, with a strict comparison.
            if (Quaternion.Dot(a, b) <= epsilonFloat)
            {
                return true;
            }

            return (a - b).LengthSquared() > epsilonFloat * epsilonFloat;
        }
    }
}
