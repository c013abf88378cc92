namespace VelriRen.Log
{
    /// <summary>
    /// The levels of the log scale below Logger.INFO (the name tables read 0 Verbose, 1-2 Debug).
    /// </summary>
    public static class LogLevel
    {
        public const int VERBOSE = 0;
        /// <summary>
        /// Tied to Logger.DEBUG so both scales share the value 1.
        /// </summary>
        public const int DEBUG = Logger.DEBUG;
        public const int CONFIG = 2;
    }
}
