/*
 * Describes the wanted settings of one Android notification channel, turns them into a
 * NotificationChannel, and checks an existing channel against them. CreateChannel copies every
 * property onto a new channel. CheckChannel writes the channel's actual settings into the given
 * data handle under fixed keys and derives a status from importance alone.
 */
using Android.App;
using Android.Media;
using Android.Net;
using VelriRen.Data;
using VelriRen.Mes;

namespace VelriRen.Droid
{
    /// <summary>
    /// Helper for notification channel config. Attach to long time notification service.
    /// </summary>
    public class ChannelConfig
    {
        /// <summary>
        /// Fixed at construction because it becomes the channel id. The other settings can still
        /// change before CreateChannel is called.
        /// </summary>
        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; } = NotificationImportance.Default;
        public bool BypassDnd { get; set; } = false;
        public NotificationVisibility Visibility { get; set; } = NotificationVisibility.Public;
        public Android.Net.Uri SoundUri { get; set; }
        public bool EnableLights { get; set; } = true;
        public bool EnableVibration { get; set; } = true;
        
        public ChannelConfig(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Create configured notification channel. It must still be registered to the notification manager to make it usable.
        /// </summary>
        public NotificationChannel CreateChannel()
        {
            NotificationChannel nc = new NotificationChannel(Id, Name, Importance);
            nc.LockscreenVisibility = Visibility;
            nc.SetBypassDnd(BypassDnd);
            if(SoundUri != null)
            {
                // A sound is set only when a URI is given, with default audio attributes.
                // Otherwise the channel keeps its own default.
                nc.SetSound(SoundUri, new AudioAttributes.Builder().Build());
            }
                
            nc.EnableLights(EnableLights);
            nc.EnableVibration(EnableVibration);
            return nc;
        }

        /// <summary>
        /// Check notification channel for wanted config. Save checking result details to datahandle. Result is status
        /// 3 (ok), 2 (problems) or 1 (disabled).
        /// </summary>
        public int CheckChannel(NotificationChannel nc, IDataHandle handle)
        {
            int status = NotifStatus.GOOD;

            handle.SetValue("name", nc.Name);
            handle.SetValue("importance", (int)nc.Importance);
            bool enabled = nc.Importance != NotificationImportance.None;
            handle.SetValue("enabled", enabled);

            handle.SetValue("wanted", (int)Importance);
            // Positive when the channel is less important than wanted: wanted Default (3) against
            // actual Low (2) gives 1.
            int shortfall = (int)Importance - (int)nc.Importance;

            
            handle.SetValue("visibility", nc.LockscreenVisibility);
            handle.SetValue("bypassDnd", nc.CanBypassDnd());
            if(nc.Sound != null)
            {
                handle.SetValue("soundUri", nc.Sound.ToString());
            }
            else
            {
                handle.SetValue("soundUri", "");
            }
            handle.SetValue("lights", nc.ShouldShowLights());
            handle.SetValue("vibrate", nc.ShouldVibrate());


            // Only a shortfall lowers the status: 2 when the channel still shows notifications, 1
            // when its importance is None. A channel set louder than wanted stays at
            // NotifStatus.GOOD.
            if (shortfall > 0)
            {
                status = 2;
                if(!enabled)
                {

                    status = 1;
                }
            }

            handle.SetValue("status", status);

            return status;
        }
    }
}
