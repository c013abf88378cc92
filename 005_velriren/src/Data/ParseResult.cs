/*
 * Holds parsed data, which is null until set, and a list of logged errors that starts empty.
 */
using System.Collections.Generic;
using VelriRen.Log;

namespace VelriRen.Data
{
	public class ParseResult
	{
		public IGroupNode Data;
		public IList<LogEvent> Errors;

		public ParseResult()
		{
			Data = null;
			Errors = new List<LogEvent>(5);
		}
	}
}
