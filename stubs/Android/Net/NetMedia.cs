// Stand-in for Android.Net (Uri, ConnectivityManager and its callbacks) and Android.Media (ringtones, audio attributes, stream volumes).
using System;
using System.Collections.Generic;
using Android.App;
using Xamarin.Forms;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        /// <summary>The part before the first ':' (null when there is none).</summary>
        public string Scheme
        {
            get
            {
                int i = text.IndexOf(':');
                return i > 0 ? text.Substring(0, i) : null;
            }
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
                throw new ArgumentNullException(nameof(uriString));
            return new Uri(uriString);
        }

        public override string ToString() => text;
    }

    public sealed class Network : Java.Lang.Object
    {
        internal Network()
        {
        }
    }

    public sealed class NetworkCapabilities : Java.Lang.Object
    {
        internal NetworkCapabilities()
        {
        }
    }

    /// <summary>Tells the registered callbacks (on the main loop) what AndroidHost.NetworkAvailable says.</summary>
    public sealed class ConnectivityManager : Java.Lang.Object
    {
        private readonly List<NetworkCallback> callbacks = new List<NetworkCallback>();
        private Network network = new Network();

        internal ConnectivityManager()
        {
        }

        public void RegisterDefaultNetworkCallback(NetworkCallback callback)
        {
            lock (callbacks)
                callbacks.Add(callback);
            if (AndroidHost.NetworkAvailable)
            {
                Network n = network;
                FormsHost.Post(() =>
                {
                    callback.OnAvailable(n);
                    callback.OnCapabilitiesChanged(n, new NetworkCapabilities());
                });
            }
        }

        public void UnregisterNetworkCallback(NetworkCallback callback)
        {
            lock (callbacks)
                callbacks.Remove(callback);
        }

        internal void SetAvailable(bool available)
        {
            NetworkCallback[] all;
            lock (callbacks)
                all = callbacks.ToArray();
            Network n = network;
            if (available)
            {
                n = network = new Network();
                foreach (NetworkCallback c in all)
                {
                    FormsHost.Post(() =>
                    {
                        c.OnAvailable(n);
                        c.OnCapabilitiesChanged(n, new NetworkCapabilities());
                    });
                }
            }
            else
            {
                foreach (NetworkCallback c in all)
                    FormsHost.Post(() => c.OnLost(n));
            }
        }

        public class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network)
            {
            }

            public virtual void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
            {
            }

            public virtual void OnLost(Network network)
            {
            }

            public virtual void OnUnavailable()
            {
            }
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
        Alarm = 4
    }

    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5
    }

    public enum Mode
    {
        Normal = 0
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1
    }

    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Alarm:
                    return Net.Uri.Parse("content://settings/system/alarm_alert");
                default:
                    return Net.Uri.Parse("content://settings/system/notification_sound");
            }
        }
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    /// <summary>Stream volumes kept for the process (voice calls 0..5, the others 0..15, each starting at its middle).</summary>
    public sealed class AudioManager : Java.Lang.Object
    {
        private readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();

        internal AudioManager()
        {
        }

        /// <summary>
        /// Always false in this stub, whereas Android's AudioManager reports true on devices whose
        /// volume cannot be changed.
        /// </summary>
        public bool IsVolumeFixed => false;

        public Mode Mode { get; set; } = Mode.Normal;

        /// <summary>
        /// The maxima are fixed in this stub, whereas on Android each stream's maximum comes from
        /// the device.
        /// </summary>
        public int GetStreamMaxVolume(Stream stream) => stream == Stream.VoiceCall ? 5 : 15;

        public int GetStreamVolume(Stream stream)
        {
            lock (volumes)
                return volumes.TryGetValue(stream, out int v) ? v : GetStreamMaxVolume(stream) / 2;
        }

        /// <summary>
        /// The flags are ignored in this stub, so ShowUi brings up no volume panel as it would on
        /// Android.
        /// </summary>
        public void SetStreamVolume(Stream stream, int index, VolumeNotificationFlags flags)
        {
            lock (volumes)
                volumes[stream] = Math.Max(0, Math.Min(index, GetStreamMaxVolume(stream)));
        }
    }
}
