namespace Coherence.Log
{
    /// <summary>
    /// Loggers for the dialogs. It lives in 002 alone, so it never hides System.Diagnostics.Debug
    /// from the other parts that import Coherence.Log.
    /// </summary>
    public static class Debug
    {
        public static Logger CreateLogger<T>() => Log.GetLogger<T>();
    }
}
