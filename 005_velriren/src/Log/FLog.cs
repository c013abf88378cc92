/*
 * Static facility holding a registry of named loggers, a list of shared outputs and a default
 * logger that the static convenience methods forward to. When GetLogger creates a logger, the
 * logger copies the default logger's level and is attached to every registered output whose
 * CanOutput accepts it. AddLogOutput does the reverse for loggers that already exist. Because the
 * level is copied only at creation, loggers made before the default logger exists keep the
 * disabled level until something sets it. Reset clears all of this shared state.
 */
using System;
using System.Collections.Generic;

namespace VelriRen.Log
{
    public class FLog
    {
        /// <summary>
        /// One logger per name; later requests for the same name return the stored instance.
        /// </summary>
        private static IDictionary<string, Logger> loggers = new Dictionary<string, Logger>();
        private static IList<LogOutput> outputs = new List<LogOutput>();
        private static Type defaultLoggerClass = typeof(Logger);
        private static Logger defaultLogger = null;
        
        public const string CAT_LIFECYCLE_UP = "lc_up";
        public const string CAT_LIFECYCLE_DOWN = "lc_dn";
        public const string CAT_UI = "ui";

  
        public static void SetDefaultImplClass(Type loggerImpl)
        {
            // Accepts Logger itself or a subclass. The type needs a constructor taking the name
            // string, because CreateInstance passes only that argument.
            if (loggerImpl.Equals(typeof(Logger)) || loggerImpl.IsSubclassOf(typeof(Logger)))
            {
                defaultLoggerClass = loggerImpl;
            }
            else
            {
                throw new InvalidCastException(loggerImpl.Name + " is not a Logger");
            }
        }

        public static void Reset()
        {
            loggers.Clear();
            outputs.Clear();
            defaultLoggerClass = typeof(Logger);
            defaultLogger = null;
        }

        public static Logger GetLogger(string loggerName)
        {
            if (loggerName == null)
            {
                throw new NullReferenceException("Logger name can't be null");
            }
            
            Logger retLogger;
            loggers.TryGetValue(loggerName, out retLogger);
            if (retLogger == null)
            {
                if (defaultLoggerClass == null)
                {
                    return null;
                }
                retLogger = (Logger)Activator.CreateInstance(defaultLoggerClass, loggerName);
                AddLogger(retLogger);
            }
            return retLogger;
        }

        /// <summary>
        /// The implementation type is used only when the name is new; an existing logger is
        /// returned whatever its type.
        /// </summary>
        public static Logger GetLogger(Type loggerImpl, string loggerName)
        {
            if (loggerName == null)
            {
                throw new NullReferenceException("Logger name can't be null");
            }
            
            Logger retLogger;
            loggers.TryGetValue(loggerName, out retLogger);
            if (retLogger == null)
            {
                retLogger = (Logger)Activator.CreateInstance(loggerImpl, loggerName);
                AddLogger(retLogger);
            }
            return retLogger;
        }

        /// <summary>
        /// The first name wins; once a default logger exists, later names are ignored and the same
        /// logger is returned.
        /// </summary>
        public static Logger InitDefaultLogger(string name)
        {
            if (name == null)
            {
                throw new NullReferenceException("Logger name can't be null");
            }
            if (defaultLogger != null)
            {
                return defaultLogger;
            }

            defaultLogger = GetLogger(name);
            return defaultLogger;
        }

        /// <summary>
        /// Lazily creates a default logger named "logger", so any static log call made first sets
        /// it up.
        /// </summary>
        public static Logger GetDefaultLogger()
        {
            if (defaultLogger == null)
            {
                return InitDefaultLogger("logger");
            }
            return defaultLogger;
        }

        /// <summary>
        /// Attaching is not deduplicated, so adding the same output twice makes matching loggers
        /// write to it twice.
        /// </summary>
        public static void AddLogOutput(LogOutput lo)
        {
            outputs.Add(lo);
            foreach (var logger in loggers.Values)
            {
                if (lo.CanOutput(logger))
                {
                    logger.AddOutput(lo);
                }
            }
        }

        private static void AddLogger(Logger l)
        {
            // Copies the raw level field, so a disabled default (int.MaxValue) also disables the
            // new logger.
            if (defaultLogger != null)
            {
                l.SetLogLevel(defaultLogger.level);
            }
            // The indexer replaces any logger already stored under this name.
            loggers[l.name] = l;
            foreach (var op in outputs)
            {
                if (op.CanOutput(l))
                {
                    l.AddOutput(op);
                }
            }
        }

        /// <summary>
        /// Gives each logger the lowest non-negative level among its outputs, e.g. outputs at 3 and
        /// 5 give 3. A logger with no outputs, or with only disabled outputs, keeps int.MaxValue,
        /// which SetLogLevel stores as disabled.
        /// </summary>
        public static void SetLevelsFromOutputs()
        {
            int minLevel;
            foreach (var logger in loggers.Values)
            {
                minLevel = int.MaxValue;
                foreach (var lo in logger.outputs)
                {
                    if (lo.GetLogLevel() >= 0 && lo.GetLogLevel() < minLevel)
                    {
                        minLevel = lo.GetLogLevel();
                    }
                }
                logger.SetLogLevel(minLevel);
            }
        }

        public static bool IsDebug()
        {
            return GetDefaultLogger().IsDebug();
        }

        public static bool IsInfo()
        {
            return GetDefaultLogger().IsInfo();
        }

        public static bool IsWarn()
        {
            return GetDefaultLogger().IsWarn();
        }

        public static bool IsError()
        {
            return GetDefaultLogger().IsError();
        }

        public static void Log(string module, int level, string category, string evnt, string content = null, int code = 0)
        {
            GetDefaultLogger().Log(module, level, category, evnt, content, code);
        }

        public static void Error(string module, int level, string category, string evnt, Exception e, string content = null, int code = 0)
        {
            GetDefaultLogger().Error(module, level, category, evnt, e, content, code);
        }

        public static void Debug(string mes)
        {
            GetDefaultLogger().Debug(mes);
        }

        public static void Info(string mes)
        {
            GetDefaultLogger().Info(mes);
        }

        public static void Warn(string mes, Exception e = null)
        {
            GetDefaultLogger().Warn(mes, e);
        }

        public static void Error(string mes, Exception e = null)
        {
            GetDefaultLogger().Error(mes, e);
        }
    }
}
