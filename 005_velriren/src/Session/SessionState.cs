namespace VelriRen.Session
{
    /// <summary>
    /// Status flags of a session (SessionAuth's StatusHandle), on the scale of ServiceStatus:
    /// on, base info ok, waiting for the auth service, and cancellable (can log out).
    /// </summary>
    public static class SessionState
    {
        /// <summary>
        /// Each flag is a distinct bit, so several can be combined in one status value.
        /// </summary>
        public const byte SET_ON = 1;
        public const byte REF_BASE_INF = 2;
        public const byte WAIT_SET = 16;
        public const byte SET_CANCEL = 32;
    }
}
