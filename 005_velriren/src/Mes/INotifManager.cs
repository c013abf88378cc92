/*
 * Init takes a logger and a state model handle; the other calls check status and send or revoke
 * notifications.
 */
using VelriRen.Data;
using VelriRen.Log;

namespace VelriRen.Mes
{
    public interface INotifManager
    {
        void Init(Logger l, IModelHandle stateHandle);

        void CheckStatus();

        bool OpenSettings(string channel = null);

        void SendNotification(NotifHandler notif);

        void RevokeNotification(NotifHandler notif);
    }
}
