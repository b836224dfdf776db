namespace ZENLANIX
{
    /// <summary>
    /// Logger name used by part of the game; every line goes through FC.Debug, so it lands in the
    /// same session log and console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            FC.Debug.Log(message);
        }

        public static void Log(object message, UnityEngine.Object context)
        {
            FC.Debug.Log(message, context);
        }

        public static void LogWarning(object message)
        {
            FC.Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            FC.Debug.LogError(message);
        }

        public static void LogError(object message, UnityEngine.Object context)
        {
            FC.Debug.LogError(message, context);
        }

        public static void LogFormat(string format, params object[] args)
        {
            FC.Debug.LogFormat(format, args);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            FC.Debug.LogErrorFormat(format, args);
        }
    }
}
