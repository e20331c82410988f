/*
 * Extension helpers for arrays: copying one array's contents into a reusable destination, and
 * joining elements into a delimited string.
 */
using System;

namespace Coherence.Utils
{
    public static class ArrayExtensions
    {
        public static T[] CopyOrCloneFrom<T>(this T[] dst, T[] src)
        {
            if (src == null)
            {
                return null;
            }

            // A missing or differently sized destination can't hold the source, so a shallow clone
            // is returned instead; callers must keep the return value.
            if (dst == null || dst.Length != src.Length)
            {
                return (T[])src.Clone();
            }

            Array.Copy(src, dst, dst.Length);
            return dst;
        }

        public static string ToString<T>(this T[] arr, string delimiter)
        {
            if (arr == null)
            {
                return "null";
            }

            if (arr.Length == 0)
            {
                return "[]";
            }

            var result = $"{arr[0]}";

            for (var i = 1; i < arr.Length; ++i)
            {
                result += $"{delimiter}{arr[i]}";
            }

            return result;
        }
    }
}
