/*
 * Writes log events to standard output, skipping any below this output's level or outside its
 * category when one is set. Lifecycle categories "lc_up" and "lc_dn" print a bar of '+' or '#'
 * characters, one per level point, then the event, content and code. Other events print a
 * tab-separated line of level name, module and event, then any exception message and stack trace.
 */
using System;
using System.Text;

namespace VelriRen.Log {

/// <summary>
/// A LogOutput to the Console (standard output)
/// </summary>
public class ConsoleOutput : LogOutput {

	/// <summary>
	/// Indexed by level in the tab-separated branch, so that branch needs a level from 0 to 7;
	/// level 3 prints "Info".
	/// </summary>
	private readonly string[] LevelStr = new string[] { "Verbose", "Debug", "Debug", "Info", "Info", "Warn", "Error", "Error" };

	public ConsoleOutput() { }


	public override void Log (string module, int level, bool error, string category, string evnt, string content, int code, Exception ex)
	{
		if (this.level > level)
			return;

		if (this.category != null) {
			if (this.category != category)
				return;
		}

		// Example: "lc_up" at level 3 with event "start", no content and code 5 prints "+++ start
		// - 5".
		if (category == "lc_up" || category == "lc_dn") {
			StringBuilder sb = new StringBuilder();
			if (category == "lc_up") {
				for (int a = 0; a < level; a++)
					sb.Append('+');
			} else {
				for (int a = 0; a < level; a++)
					sb.Append('#');
			}
			sb.Append(' ');
			sb.Append(evnt);
			if (content != null) {
				sb.Append(" - "); sb.Append(content);
			}
			if (code != 0) {
				sb.Append(" - "); sb.Append(code);
			}
			Console.WriteLine(sb.ToString());
		} else {
			if (category != null && content != null) {
				evnt += " - "+content;
			}
			Console.Write(LevelStr[level]); Console.Write('\t');
			Console.Write(module); Console.Write('\t');
			Console.WriteLine(evnt);
			if (ex != null) {
				if (ex.Message != null)
					Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}
		}
	}

}
}
