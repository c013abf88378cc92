/*
 * Matches messages by exact module name, either in memory or as SQL.
 */
using System;
using System.Text;

namespace VelriRen.Mes {
	public class MesModuleFilter : IUserMesFilter {
		private string Module { get; set; }
		public MesModuleFilter() { }

		public MesModuleFilter(string module) => Module = module;

		public bool Matches(UserMessage mes) => mes.Module == Module;

		public void GetSql(StringBuilder sb)
		{
			// Doubling quotes turns it's into 'it''s'; a null module writes ''.
			sb.Append("Module = '").Append(Module?.Replace("'", "''")).Append("'");
		}
	}
}
