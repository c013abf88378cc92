/*
 * Session lifecycle callbacks: login and updates receive the auth and session data, and logout
 * receives a clear-persisted flag.
 */
using VelriRen.App;

namespace VelriRen.Session
{
    public interface ISessionModule
    {
        void OnLogin(SessionAuth sa, ISessionData sd);

        void OnSessionUpdate(SessionAuth sa, ISessionData sd);

        void OnDataLayer(IDataLayer dataLayer);

        void OnLogout(bool clearPersisted);
    }
}
