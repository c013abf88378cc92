using VelriRen.Data;

namespace VelriRen.Session
{
    /// <summary>
    /// Session data that allows restore of a session at restart
    /// </summary>
    public interface ISessionData
    {
        string ServiceName { get; }
        string AuthUrl { get; }
        string ApiUrl { get; }
        string WebUrl { get; }

        string UserId { get; }
        string Username { get; }
        string UserFullname { get; }

        bool IsOffline();

        IDataHandle GetSessionProperties();

        /// <summary>
        /// ToDataHandle and FromDataHandle pair up to save and restore a session across restarts.
        /// </summary>
        void ToDataHandle(IDataHandle data);

        void FromDataHandle(IDataHandle data);
    }
}
