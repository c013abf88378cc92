/*
 * Mutable record of one log event: time, module, priority, error flag, category, event text, extra
 * content, a numeric code and an optional exception. Constructors without an explicit priority use
 * DEFAULT_LEVEL, and those taking an exception set IsError. Logger.Log(LogEvent) reads these
 * fields and passes them on to each output.
 */
using System;

namespace VelriRen.Log {

    public class LogEvent
    {
        /// <summary>
        /// Priority given to events whose constructor takes no priority; it equals Logger.DEBUG.
        /// </summary>
        private static readonly int DEFAULT_LEVEL = 1;

        // Priorities of events shown to the user (the scale of UserMessage.PRI_*)
        public const int PRIORITY_MESSAGE = 4;
        public const int PRIORITY_ALARM_HI = 7;
        
        /// <summary>
        /// Stored as UTC ticks of 100 nanoseconds from DateTime.UtcNow, except where a caller
        /// supplies the value.
        /// </summary>
        public long Timestamp { get; set; }
        public string Module { get; set; }
        public int Priority { get; set; }

        public bool IsError { get; set; }
        public string Category { get; set; }
        public string Event { get; set; }
        public string Content { get; set; }
        public int Code { get; set; }
        public Exception Exception { get; set; }

        /// <summary>
        /// Leaves every field at its default: zero timestamp and priority, false error flag and
        /// null text.
        /// </summary>
        public LogEvent()
        {
        }
        
        public LogEvent(string message)
        {
            Timestamp = DateTime.UtcNow.Ticks;
            Module = null;
            Priority = DEFAULT_LEVEL;
            IsError = false;
            Category = null;
            Event = message;
            Content = null;
            Code = 0;
            Exception = null;
        }

        public LogEvent(string module, string evnt, string content = null, int code = 0)
        {
            Timestamp = DateTime.UtcNow.Ticks;
            Module = module;
            Priority = DEFAULT_LEVEL;
            IsError = false;
            Category = null;
            Event = evnt;
            Content = content;
            Code = code;
            Exception = null;
        }

        public LogEvent(string module, int priority, string category, string evnt, string content = null, int code = 0)
        {
            Timestamp = DateTime.UtcNow.Ticks;
            Module = module;
            Priority = priority;
            IsError = false;
            Category = category;
            Event = evnt;
            Content = content;
            Code = code;
            Exception = null;
        }

        public LogEvent(string message, Exception ex)
        {
            Timestamp = DateTime.UtcNow.Ticks;
            Module = null;
            Priority = DEFAULT_LEVEL;
            IsError = true;
            Category = null;
            Event = message;
            Content = null;
            Code = 0;
            Exception = ex;
        }
        public LogEvent(string module, string evnt, Exception ex, string content = null, int code = 0)
        {
            Timestamp = DateTime.UtcNow.Ticks;
            Module = module;
            Priority = DEFAULT_LEVEL;
            IsError = true;
            Category = null;
            Event = evnt;
            Content = content;
            Code = code;
            Exception = ex;
        }
        
        public LogEvent(string module, int priority, string category, string evnt, Exception ex, string content = null, int code = 0)
        {
            Timestamp = DateTime.UtcNow.Ticks;
            Module = module;
            Priority = priority;
            IsError = true;
            Category = category;
            Event = evnt;
            Content = content;
            Code = code;
            Exception = ex;
        }

        /// <summary>
        /// Stores the timestamp as given instead of reading the clock, so an event can be rebuilt
        /// with its original time.
        /// </summary>
        public LogEvent(long timestamp, string module, int priority, bool error, string category, string evnt, string content, int code, Exception ex)
        {
            Timestamp = timestamp;
            Module = module;
            Priority = priority;
            IsError = error;
            Category = category;
            Event = evnt;
            Content = content;
            Code = code;
            Exception = ex;
        }
        
        /// <summary>
        /// Shallow copy; the Exception object is shared with the source event.
        /// </summary>
        public LogEvent(LogEvent le)
        {
            Timestamp = le.Timestamp;
            Module = le.Module;
            Priority = le.Priority;
            IsError = le.IsError;
            Category = le.Category;
            Event = le.Event;
            Content = le.Content;
            Code = le.Code;
            Exception = le.Exception;
        }
        
        public override string ToString()
        {
            // Only the event text is shown; module, content and code are left out.
            return Event;
        }
    }
}
