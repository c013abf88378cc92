/*
 * Log output that turns each accepted event into one text line and stores the lines in a
 * CircularBuffer whose capacity comes from the constructor. WriteLog writes the stored lines in
 * the buffer's enumeration order. An exception adds its message and stack trace as separate
 * entries, so one event can take up to three lines.
 */
using System;
using System.IO;
using System.Text;
using VelriRen.Util;

namespace VelriRen.Log
{
    public class MemoryLog : LogOutput
    {
        private CircularBuffer<string> buffer;
        /// <summary>
        /// Indexed directly by level in the non-lifecycle branch, so that branch expects levels 0
        /// through 7.
        /// </summary>
        private readonly string[] LevelStr = { "Verbose", "Debug", "Debug", "Info", "Info", "Warn", "Error", "Error" };

        public MemoryLog(int lines)
        {
            buffer = new CircularBuffer<string>(lines);
        }

        public override void Log(string module, int level, bool error, string category, string evnt, string content, int code, Exception ex)
        {
            // Filters again at write time: the level must be at or above this output's threshold,
            // and a set category must match exactly. This happens even though CanOutput already
            // ran when the output was attached.
            if (this.level > level)
                return;
            if (this.category != null && this.category != category)
                return;

            StringBuilder sb = new StringBuilder();
            // Uses local time with millisecond precision, unlike the UTC ticks stored in LogEvent.
            var time = DateTime.Now;
            sb.Append(time.ToString("HH:mm:ss.fff")).Append('\t');
            
            if (category == FLog.CAT_LIFECYCLE_UP || category == FLog.CAT_LIFECYCLE_DOWN)
            {
                if (category == FLog.CAT_LIFECYCLE_UP)
                {
                    // Lifecycle lines show depth with one marker per level, e.g. level 3 going up
                    // prints "+++ " before the event.
                    for (int i = level; i > 0; --i)
                    {
                        sb.Append('+');
                    }
                }
                else
                {
                    for (int i = level; i > 0; --i)
                    {
                        sb.Append('#');
                    }
                }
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
            }
            else
            {
                sb.Append(LevelStr[level]).Append('\t');
                sb.Append(module).Append('\t');
                sb.Append(evnt);
                // Content is appended only when the category is set, so uncategorised events lose
                // their content here.
                if (category != null && content != null)
                { 
                    sb.Append(" - ").Append(content);
                }
            }
            buffer.PushBack(sb.ToString());
            if (ex != null)
            {
                if (ex.Message != null)
                {
                    // The exception text goes in as separate entries after the main line, keeping
                    // the formatted line to a single entry.
                    buffer.PushBack(ex.Message);
                }
                if (ex.StackTrace != null)
                {
                    buffer.PushBack(ex.StackTrace.ToString());
                }
            }
        }

        public void WriteLog(TextWriter tw)
        {
            foreach (var s in buffer)
            {
                tw.WriteLine(s);
            }
        }
    }
}
