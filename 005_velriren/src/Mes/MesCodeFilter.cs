/*
 * Selects user messages whose Code equals one value, both in memory and as an SQL condition.
 */
using System.Text;

namespace VelriRen.Mes {
	public class MesCodeFilter : IUserMesFilter {
		private int Code { get; set; }

		public MesCodeFilter(int code) => Code = code;

		public bool Matches(UserMessage mes) => mes.Code == Code;

		public void GetSql(StringBuilder sb)
		{
			sb.Append("Code = ").Append(Code);
		}
	}
}
