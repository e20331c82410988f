namespace Coherence.Log
{
    using System;

    /// <summary>
    /// Writes each line to the console with its level and the name of the type it was made for.
    /// </summary>
    public class Logger
    {
        private readonly string source;

        public Logger(string source)
        {
            this.source = source;
        }

        public void Info(string message) => Write("Info", message);

        public void Warning(string message) => Write("Warning", message);

        private void Write(string level, string message)
        {
            Console.WriteLine($"[{level}] {source}: {message}");
        }
    }

    public static class Log
    {
        public static Logger GetLogger<T>() => new Logger(typeof(T).Name);
    }
}
