/*
 * Parser error carrying the string position where it occurred, 0 when none is given.
 */
using System;

namespace VelriRen.Data
{
	public class ExprParserException : Exception
	{
		private readonly int pos;

		public ExprParserException(string message, int strpos = 0) : base(message)
		{
			pos = strpos;
		}

		public int GetStringPos() => pos;
	}
}
