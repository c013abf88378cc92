/*
 * Exception for transaction failures, carrying only a message.
 */
using System;

namespace VelriRen.Data
{
	public class TransactionException : Exception
	{
		public TransactionException(string message) : base(message)
		{
		}
	}
}
