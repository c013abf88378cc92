/*
 * Base class for log sinks. It keeps a module-prefix filter, a category filter and a level
 * threshold, and subclasses implement Log. FLog calls CanOutput to decide which loggers an output
 * is attached to.
 */
using System;

namespace VelriRen.Log
{
    public abstract class LogOutput
    {
        protected string modulePre;
        protected string category;
        /// <summary>
        /// Zero by default, so a new output accepts every non-negative level until SetLogLevel is
        /// called. int.MaxValue means disabled.
        /// </summary>
        protected int level;

        public abstract void Log(string module, int level, bool error, string category, string evnt, string content, int code, Exception ex);

        public void SetModuleFilter(string modulePre)
        {
            this.modulePre = modulePre;
        }
    
        public void SetCategoryFilter(string category)
        {
            this.category = category;
        }
    
        public bool CanOutput(Logger logger)
        {
            // Category only rejects when both sides are set and differ; a null on either side
            // matches anything.
            if (category != null && logger.GetLogCategory() != null && category != logger.GetLogCategory())
            {
                return false;
            }
            if (modulePre != null && logger.GetLoggerName() == null)
            {
                return false;
            }
            // Plain prefix match: the filter "net" accepts loggers named "net.io" and also
            // "network".
            if (modulePre != null && logger.GetLoggerName() != null && !logger.GetLoggerName().StartsWith(modulePre))
            {
                return false;
            }
            return true;
        }
    
        public void SetLogLevel(int level)
        {
            // A negative level disables the output by storing int.MaxValue, and GetLogLevel
            // reports that value back as -1.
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
        
    }
}
