/*
 * Matches messages by exact category, either in memory or as an SQL condition.
 */
using System;
using System.Text;

namespace VelriRen.Mes {
	public class MesCategoryFilter : IUserMesFilter {
		private string Category { get; set; }
		public MesCategoryFilter() { }

		public MesCategoryFilter(string cat) => Category = cat;

		public bool Matches(UserMessage mes) => mes.Category == Category;

		public void GetSql(StringBuilder sb)
		{
			// Single quotes are doubled, so it's becomes 'it''s'.
			sb.Append("Category = '").Append(Category?.Replace("'", "''")).Append("'");
		}
	}
}
