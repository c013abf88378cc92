/*
 * Routes the app's log calls to Android logcat, mapping the app's numeric level 0–7 onto logcat
 * priorities through aLevels. Calls below the threshold level, or outside a category filter when
 * one is set, are dropped. Lifecycle categories "lc_up" and "lc_dn" get a marker prefix,
 * exceptions get their message and stack trace appended, and anything else is written as the event
 * text.
 */
using System;
using System.Text;
using Android.Util;
using VelriRen.Log;

namespace VelriRen.Droid
{
    public class Alog : LogOutput
    {
        /// <summary>
        /// Indexed directly by level, so levels must stay within 0–7; several adjacent levels share
        /// one logcat priority.
        /// </summary>
        protected readonly LogPriority[] aLevels = 
            new LogPriority[] {
                LogPriority.Verbose,  LogPriority.Debug,    LogPriority.Debug,
                LogPriority.Info,   LogPriority.Info,       LogPriority.Warn,
                LogPriority.Error,  LogPriority.Error 
        };

        /// <summary>
        /// One builder is reused by the lifecycle and exception branches, cleared before each use.
        /// </summary>
        private StringBuilder sb = new StringBuilder();

        public Alog()
            : base()
        {}

        public override void Log(string module, int level, bool error, string category, string evnt, string content, int code, Exception ex)
        {
            if (this.level > level)
                return;
            if (this.category != null && this.category != category)
                return;

            if (category == "lc_up" || category == "lc_dn")
            {
                sb.Clear();
                // Level doubles as depth: "lc_up" at level 2 yields "++ event", and "lc_dn" at
                // level 2 yields "## event".
                if (category == "lc_up")
                    for (int i = 0; i < level; i++)
                        sb.Append('+');
                else
                    for (int i = 0; i < level; i++)
                        sb.Append('#');
                // The prefix already used the original level, so only the logcat priority is
                // capped: a non-error level 5 prints five marks but logs at Info (aLevels[3]).
                if (level > 3 && !error)
                    level = 3;

                sb.Append(' ');
                sb.Append(evnt);

                if (content != null)
                {
                    sb.Append(" - ");
                    sb.Append(content);
                }
                if (code != 0)
                {
                    sb.Append(" - ");
                    sb.Append(code);
                }

                Android.Util.Log.WriteLine(aLevels[level], module, sb.ToString());
            }
            else if (ex != null)
            {
                sb.Clear();
                sb.Append(evnt);
                if (category != null && content != null)
                    sb.Append(" - ").Append(content);
                sb.Append('\n');

                if (ex.Message != null)
                    sb.Append(ex.Message).Append('\n');
                sb.Append(ex.StackTrace);
                Android.Util.Log.WriteLine(aLevels[level], module, sb.ToString());
            }
            else
            {
                // Content is shown only for categorised entries; with a null category the event
                // text alone is logged.
                if (category != null && content != null)
                    evnt += " - " + content;
                Android.Util.Log.WriteLine(aLevels[level], module, evnt);
            }
        }
    }
}
