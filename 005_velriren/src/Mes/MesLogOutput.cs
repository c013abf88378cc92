/*
 * Forwards log entries that pass the base level and category filters to a MessageService as user
 * messages with a fixed status.
 */
using System;

using VelriRen.Log;

namespace VelriRen.Mes
{
    /// <summary>
    /// A log output that adds a message to a MessageService.
    /// </summary>
    public class MesLogOutput : LogOutput
    {
        private readonly MessageService mesService;

        private UserMessage.MesStatus mesStatus;

        /// <summary>
        /// A value of -1 keeps the log entry's own level; any value of 0 or more replaces it.
        /// </summary>
        private int mesLevel;


        public MesLogOutput(MessageService ms, UserMessage.MesStatus status, int mesLevel = -1)
        {
            this.mesService = ms;
            this.mesStatus = status;
            this.mesLevel = mesLevel;
        }

        public override void Log(string module, int level, bool error, string category, string evnt, string content, int code, Exception ex)
        {
            // level and category are the inherited filter settings. Entries below the threshold,
            // or from another category when one is set, are dropped.
            if (this.level > level)
                return;

            if (this.category != null && this.category != category)
                return;

            // For example, with mesLevel 2 an entry logged at level 4 gives the message level 2.
            int i = mesLevel > -1 ? mesLevel : level;

            UserMessage mes = new UserMessage(module, i, error, category, evnt, content, code, ex);
            mes.Status = mesStatus;
            mesService.AddMessage(mes);
        }
    }
}
