namespace ZENLANIX
{
    /// <summary>
    /// The name under which part of the game reaches the one ConsoleLog (global namespace).
    /// </summary>
    public static class ConsoleLog
    {
        public static global::ConsoleLog instance
        {
            get { return global::ConsoleLog.instance; }
        }
    }
}
