/*
 * Named logger that drops events below its threshold and forwards the rest to its attached
 * outputs. The threshold starts at int.MaxValue, so nothing passes until SetLogLevel runs; an
 * event passes when the threshold is at or below its priority. When present, the logger's name is
 * prefixed to the module and its own category overrides the category given on the call. Overloads
 * that take content fill "$" and "#" placeholders before sending. Outputs may filter again on
 * their own level and category.
 */
using System;
using System.Collections.Generic;

/*
 * Design choice - there is no absolute central logger, instead a facility (FLog) that wraps a root object by default.
 * 
 * Categories are not hierarchical as that adds additional configuration complexity for benefit that is questionable. Instead 
 * any hierarchy requirement can be handled in structured event strings (dot delimitted in one string, like module name). 
 * Categories for outputs are chosen for ease of configuration, and so messages are collected and sent to event handlers based
 * on category. Similarly, log levels are assigned per category, again as an ease of configuration. These are orthogonal to the
 * log level, again the thinking was for ease of configuration.
 * 
 * Outputs are set config level for each one. Multiple outputs can be attached directly to a logger, which doesn't enforce a config
 * level but rather a runtime level for demand logging, but it requires the code itself to recognize the level and attach an output.
 * Most effective to use a default module level logger to achieve this. 
 */
namespace VelriRen.Log
{
    public class Logger
    {
        /// <summary>
        /// Placeholders in message text: VAR_CODE is replaced by the code and VAR_OBJECT by the
        /// content string.
        /// </summary>
        public readonly static string VAR_CODE = "#";
        public readonly static string VAR_OBJECT = "$";
        
        /// <summary>
        /// Ordered scale with gaps; callers may pass any int, and a higher number means more
        /// severe.
        /// </summary>
        public const int LOG_TRACE = 0;
        public const int DEBUG = 1;
        public const int INFO = 3;
        public const int WARN = 5;
        public const int ERROR = 6;

        /// <summary>
        /// Also the registry key used by FLog and the module prefix added to events.
        /// </summary>
        protected internal readonly string name;
        /// <summary>
        /// When non-null, overrides the category given on every call.
        /// </summary>
        protected internal string category;
        protected internal IList<LogOutput> outputs = new List<LogOutput>(3);
        /// <summary>
        /// int.MaxValue disables the logger, since no priority can be at or above it.
        /// </summary>
        protected internal int level = int.MaxValue;
        
        public Logger(string name)
        {
            this.name = name;
        }

        public string GetLoggerName()
        {
            return name;
        }
 
        /// <summary>
        /// Same convention as LogOutput: a negative value disables the logger by storing
        /// int.MaxValue.
        /// </summary>
        public void SetLogLevel(int level)
        {
            if (level < 0)
            {
                this.level = int.MaxValue;
            }
            else
            {
                this.level = level;
            }
        }
       
        public int GetLogLevel()
        {
            if (level == int.MaxValue)
            {
                return -1;
            }
            return level;
        }
        public void SetLogCategory(string category)
        {
            this.category = category;
        }

        public string GetLogCategory()
        {
            return category;
        }

        public void AddOutput(LogOutput lo)
        {
            outputs.Add(lo);
        }

        public bool HasOutput(LogOutput lo)
        {
            return outputs.Contains(lo);
        }

        public int GetOutputCount()
        {
            return outputs.Count;
        }

        /// <summary>
        /// An out-of-range index returns null instead of throwing.
        /// </summary>
        public LogOutput GetOutput(int index)
        {
            if (index >= 0 && index < outputs.Count)
            {
                return outputs[index];
            }
            return null;
        }
        
        public void RemoveOutput(int index)
        {
            if (index >= 0 && index < outputs.Count)
            {
                outputs.RemoveAt(index);
            }
        }
        
        public void RemoveOutput(LogOutput lo)
        {
            outputs.Remove(lo);
        }

        public void ClearOutput()
        {
            outputs.Clear();
        }
        
        /// <summary>
        /// True when events at the given level would pass, e.g. with threshold 3, IsLevel(5) is
        /// true and IsLevel(1) is false.
        /// </summary>
        public bool IsLevel(int level)
        {
            return this.level <= level;
        }
        
        public bool IsDebug()
        {
            return level <= DEBUG;
        }

        public bool IsInfo()
        {
            return level <= INFO;
        }
        
        public bool IsWarn()
        {
            return level <= WARN;
        }

        public bool IsError()
        {
            return level <= ERROR;
        }

        public void Log(LogEvent le)
        {
            // Filters on the event's own priority, not on a fixed level.
            if (level <= le.Priority)
            {
                string module;
                // Module join: name "app" and module "db" give "app.db", a null name gives "db",
                // and a null module gives "app".
                if (name == null)
                {
                    module = le.Module;
                }
                else if (le.Module == null)
                {
                    module = name;
                }
                else
                {
                    module = name + "." + le.Module;
                }

                string cat = category == null ? le.Category : category;
                foreach (var output in outputs)
                {
                    output.Log(module, le.Priority, le.IsError, cat, le.Event, le.Content, le.Code, le.Exception);
                }
            }
        }

        public void Log(int level, string evnt, string content = null, int code = 0)
        {
            if (this.level <= level)
            {
                foreach (var output in outputs)
                {
                    // Uses the logger name as the module and its own category, which may be null.
                    output.Log(name, level, false, category, evnt, content, code, null);
                }
            }
        }
        public void Log(int level, string category, string evnt, string content = null, int code = 0)
        {
            string cat = this.category == null ? category : this.category;
            if (this.level <= level)
            {
                foreach (var output in outputs)
                {
                    output.Log(name, level, false, cat, evnt, content, code, null);
                }
            }
        }

        public void Log(string module, int level, string category, string evnt, string content = null, int code = 0)
        {
            if (this.level <= level)
            {
                // Unlike Log(LogEvent), this joins name and module whenever the name is set,
                // without checking the module for null.
                string mod = name == null ? module : name + "." + module;
                string cat = this.category == null ? category : this.category;
                foreach (var output in outputs)
                {
                    output.Log(mod, level, false, cat, evnt, content, code, null);
                }
            }
        }

        /// <summary>
        /// Same filtering as Log(int, ...), but it marks the event as an error and carries the
        /// exception.
        /// </summary>
        public void Error(int level, string evnt, Exception e, string content = null, int code = 0)
        {
            if (this.level <= level)
            {
                foreach (var output in outputs)
                {
                    output.Log(name, level, true, category, evnt, content, code, e);
                }
            }
        }

        public void Error(string module, int level, string category, string evnt, Exception e, string content = null, int code = 0)
        {
            if (this.level <= level)
            {
                string mod = name == null ? module : name + "." + module;
                string cat = this.category == null ? category : this.category;
                foreach (var output in outputs)
                {
                    output.Log(mod, level, true, cat, evnt, content, code, e);
                }
            }
        }

        public void Debug(string mes)
        {
            if (level <= DEBUG)
            {
                foreach (var output in outputs)
                {
                    output.Log(name, DEBUG, false, category, mes, null, 0, null);
                }
            }
        }

        /// <summary>
        /// Example: mes "read $ in #", content "cfg" and code 4 give "read cfg in 4". With null
        /// content only "#" is replaced, so a "$" stays in the text.
        /// </summary>
        public void Debug(string mes, string content, int code = 0)
        {
            if (level <= DEBUG)
            {
                string evnt;
                if (content == null)
                {
                    // The code is substituted even when zero, so "#" becomes "0".
                    evnt = mes.Replace(VAR_CODE, code.ToString());
                }
                else
                {
                    evnt = mes.Replace(VAR_OBJECT, content).Replace(VAR_CODE, code.ToString());
                }
                foreach (var output in outputs)
                {
                    output.Log(name, DEBUG, false, category, evnt, content, code, null);
                }
            }
        }
                
        public void Info(string mes)
        {
            if (level <= INFO)
            {
                foreach (var output in outputs)
                {
                    output.Log(name, INFO, false, category, mes, null, 0, null);
                }
            }
        }
        public void Info(string mes, string content, int code = 0)
        {
            if (level <= INFO)
            {
                string evnt;
                if (content == null)
                {
                    evnt = mes.Replace(VAR_CODE, code.ToString());
                }
                else
                {
                    evnt = mes.Replace(VAR_OBJECT, content).Replace(VAR_CODE, code.ToString());

                }
                foreach (var output in outputs)
                {
                    output.Log(name, INFO, false, category, evnt, content, code, null);
                }
            }
        }
        
        /// <summary>
        /// Warnings always set the error flag, with or without an exception.
        /// </summary>
        public void Warn(string mes, Exception e = null)
        {
            if (level <= WARN)
            {
                foreach (var output in outputs)
                {
                    output.Log(name, WARN, true, category, mes, null, 0, e);
                }
            }
        }
        public void Warn(string mes, string content, int code = 0)
        {
            if (level <= WARN)
            {
                string evnt;
                if (content == null)
                {
                    evnt = mes.Replace(VAR_CODE, code.ToString());
                }
                else
                {
                    evnt = mes.Replace(VAR_OBJECT, content).Replace(VAR_CODE, code.ToString());

                }
                foreach (var output in outputs)
                {
                    output.Log(name, WARN, true, category, evnt, content, code, null);
                }
            }
        }
       
        /// <summary>
        /// Sends at the fixed ERROR priority, so it passes whenever the threshold is 6 or lower.
        /// </summary>
        public void Error(string mes, Exception e = null)
        {
            if (level <= ERROR)
            {
                foreach (var output in outputs)
                {
                    output.Log(name, ERROR, true, category, mes, null, 0, e);
                }
            }
        }

        public void Error(string mes, string content, int code = 0)
        {
            if (level <= ERROR)
            {
                string evnt;
                if (content == null)
                {
                    evnt = mes.Replace(VAR_CODE, code.ToString());
                }
                else
                {
                    evnt = mes.Replace(VAR_OBJECT, content).Replace(VAR_CODE, code.ToString());

                }
                foreach (var output in outputs)
                {
                    output.Log(name, ERROR, true, category, evnt, content, code, null);
                }
            }
        }
    }
}
