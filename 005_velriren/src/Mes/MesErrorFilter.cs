/*
 * Matches messages by their error flag; the SQL condition is IsError = 1 for true and 0 for false.
 */
using System.Text;

namespace VelriRen.Mes {
	public class MesErrorFilter : IUserMesFilter {
		private bool Error { get; set; }
		public MesErrorFilter() { }

		public MesErrorFilter(bool err) => Error = err;

		public bool Matches(UserMessage mes) => mes.IsError == Error;

		public void GetSql(StringBuilder sb)
		{
			sb.Append("IsError = ");
			if (Error)
				sb.Append(1);
			else
				sb.Append(0);

		}
	}
}
