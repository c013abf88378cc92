/*
 * Combines child filters so that a message passes only if every child matches; an empty list
 * matches everything.
 */
using System.Collections.Generic;
using System.Text;

namespace VelriRen.Mes {
	public class MesAndFilter : IUserMesFilter {
		public IList<IUserMesFilter> Filters { get; set; }

		public MesAndFilter() { }

		public MesAndFilter(IList<IUserMesFilter> f)
		{
			Filters = f;
		}

		public bool Matches(UserMessage mes)
		{
			foreach (IUserMesFilter f in Filters) {
				if (!f.Matches(mes))
					return false;
			}
			return true;
		}


		public void GetSql(StringBuilder sb)
		{
			sb.Append('(');
			// Children are written last to first: filters [A, B] give "(B AND A)", and an empty
			// list gives "()".
			for (int a = Filters.Count - 1; a >= 0; a--) {
				Filters[a].GetSql(sb);
				if (a > 0)
					sb.Append(" AND ");
			}
			sb.Append(')');
		}
	}
}
