/*
 * Copies arrays in place or by replacement, and joins elements into delimited text.
 */
namespace Coherence.Utils
{
    using System;
    using System.Linq;

    public static class ArrayExtensions
    {
        public static T[] CopyOrCloneFrom<T>(this T[] dst, T[] src)
        {
            // Equal lengths copy into dst in place; otherwise dst becomes a fresh copy of src, or
            // null, so callers must use the return value.
            if (src != null && dst != null && src.Length == dst.Length)
            {
                Array.Copy(src, 0, dst, 0, src.Length);
            }
            else
            {
                dst = src != null ? src.ToArray() : null;
            }

            return dst;
        }

        public static string ToString<T>(this T[] arr, string delimiter)
        {
            if (arr != null)
            {
                return string.Join(delimiter, arr);
            }

            return "null";
        }
    }
}
