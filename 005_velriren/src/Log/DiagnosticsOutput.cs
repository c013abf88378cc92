using System;
using System.Diagnostics;

namespace VelriRen.Log {

/// <summary>
/// A LogOutput to Debug statements, fast, but they will be removed from Release versions.
/// </summary>
class DiagnosticsOutput : LogOutput {

	public override void Log (string module, int level, bool error, string category, string evnt, string content, int code, Exception ex)
	{
		// Events below this output's level are dropped. A configured category must match exactly.
		if (this.level > level)
			return;

		if (this.category != null) {
			if (this.category != category)
				return;
		}

		// Content is appended only for categorized events; otherwise only the event text is
		// written.
		if (category != null && content != null) {
			evnt += " - " + content;
		}
		Debug.WriteLine(evnt);
	}

}
}
