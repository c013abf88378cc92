/*
 * Matches messages by status; the SQL form writes the enum's integer, so Read becomes Status = 2.
 */
using System.Text;

namespace VelriRen.Mes {
	public class MesStatusFilter : IUserMesFilter {
		private UserMessage.MesStatus Status { get; set; }
		public MesStatusFilter() { }

		public MesStatusFilter(UserMessage.MesStatus status) => Status = status;

		public bool Matches(UserMessage mes) => mes.Status == Status;

		public void GetSql(StringBuilder sb)
		{
			sb.Append("Status = ").Append((int)Status);
		}
	}
}
