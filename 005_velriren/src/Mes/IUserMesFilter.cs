using System.Text;

namespace VelriRen.Mes
{
    /// <summary>
    /// Mutable filter for use by a UI list where the filter is modified by a UI 
    /// filter editor. The Matches() method is called by the UI list filtering
    /// adapter to determine which messages are shown in list.
    /// </summary>
    public interface IUserMesFilter
    {
        bool Matches(UserMessage mes);

        /// <summary>
        /// GetSql takes a StringBuilder and returns void, so its output goes into sb.
        /// </summary>
        void GetSql(StringBuilder sb);
    }
}
