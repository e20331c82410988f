/*
 * Formats an error message and writes it to standard error, prefixed.
 */
using System;

namespace Coherence
{
    public static class Log
    {
        public static void Error(string format, params object[] args)
        {
            Console.Error.WriteLine("[Error] " + string.Format(format, args));
        }
    }
}
