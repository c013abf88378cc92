/*
 * Exposes per-channel volume as a 0–100 percentage over Android audio streams, mapping the app's
 * SoundChannel values to streams through a fixed table. As an app service, its start only stores
 * the logger and runs the inherited permission check. No permissions are added here, so that check
 * only opens and commits an empty transaction.
 */
using Android.Content;
using Android.Media;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Log;

namespace VelriRen.Droid
{
    /// <summary>
    /// Pairs a name used in log lines with the Android stream it controls.
    /// </summary>
    internal struct DroidChannel
    {
        internal readonly string Name;
        internal readonly Android.Media.Stream Channel;

        internal DroidChannel(string n, Android.Media.Stream s)
        {
            Name = n;
            Channel = s;
        }
    }

    public class SoundManager : PermissionChecker, ISoundManager
    {
        private Logger log;
        private AudioManager audio;
        private DroidChannel[] channels;

        public string Name { get => "Sound"; }
        public MetaGroupNode ConfigDef => null;

        public SoundManager(Context c) 
            : base(c)
        {
            audio = (AudioManager) c.GetSystemService("audio");
            
            // Indexed by (int)SoundChannel, so position i must hold the stream for SoundChannel
            // value i.
            channels = new DroidChannel[]
            {
                new DroidChannel("Phonecall", Android.Media.Stream.VoiceCall),
                new DroidChannel("System", Android.Media.Stream.System),
                new DroidChannel("Ring", Android.Media.Stream.Ring),
                new DroidChannel("Media", Android.Media.Stream.Music),
                new DroidChannel("Alarm", Android.Media.Stream.Alarm),
                new DroidChannel("Notification", Android.Media.Stream.Notification)
            };
        }

        #region IAppService interface

        public void OnStart(Logger l, IModelHandle stateHandle, IModelHandle config)
        {
            Init(stateHandle);
            log = l;
            CheckPermissions();
        }

        public void OnExit()
        { }
        public void OnGuiShown()
        { }
        public void OnGuiHidden()
        { }

        #endregion


        #region ISoundManager interface

        public int GetVolume(SoundChannel ch)
        {
            float cur = audio.GetStreamVolume(channels[(int)ch].Channel);
            float max = audio.GetStreamMaxVolume(channels[(int)ch].Channel);

            // Truncates to a whole percent, e.g. 5 of 15 gives 33.
            return (int)(cur / max * 100);
        }

        public void SetVolume(SoundChannel ch, int volume)
        {
            var c = channels[(int) ch];
            log.Debug("Sound channel $ set volume #", c.Name, volume);
            float max = audio.GetStreamMaxVolume(c.Channel);
            // Scales the percent back to stream steps and truncates, e.g. 50% of max 15 is 7.5,
            // set as step 7; reading it back then gives 46.
            float v = volume * max / 100f;
            try
            {
                // Flags 0 sets the volume without showing the system volume UI.
                audio.SetStreamVolume(c.Channel, (int)v, 0);
            }
            catch (Java.Lang.SecurityException e)
            {
                // The exception is logged and not rethrown, so a refused change leaves the volume
                // as it was without the caller knowing.
                log.Error("Failed to set sound volume", e);
            }
        }

        public void LogDebug()
        {
            // Queries the audio service only when debug logging is on.
            if (!log.IsDebug())
                return;

            if (audio.IsVolumeFixed)
                log.Debug("Sound volumes FIXED (can't be adjusted programmatically)");
            else
                log.Debug("Sound volumes not fixed (can be adjusted)");
            foreach (var c in channels)
            {
                int cur = audio.GetStreamVolume(c.Channel);
                int max = audio.GetStreamMaxVolume(c.Channel);
                log.Debug("Sound channel $ volume: " + cur + " of " + max, c.Name);
            }
            log.Debug("Audio mode is #", null, (int) audio.Mode);
        }


        #endregion

    }
}
