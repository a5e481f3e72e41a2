/*
 * Carries a connection error as a message, an exception or both, and only this assembly can build
 * one, through the three internal constructors.
 */
using System;

namespace PeldeTo
{
	public sealed class ConnectionErrorEventArgs
	{
		public string Message { get; }
		public Exception Exception { get; }

#pragma warning disable IDE1006 // Naming Styles
		internal ConnectionErrorEventArgs(string message)
#pragma warning restore IDE1006 // Naming Styles
		{
			Message = message;
		}

#pragma warning disable IDE1006 // Naming Styles
		internal ConnectionErrorEventArgs(string message, Exception exception)
#pragma warning restore IDE1006 // Naming Styles
		{
			Message = message;
			Exception = exception;
		}

#pragma warning disable IDE1006 // Naming Styles
		internal ConnectionErrorEventArgs(Exception exception)
#pragma warning restore IDE1006 // Naming Styles
		{
			Exception = exception;
		}

		public override string ToString()
		{
			if (Exception == null)
			{
				return Message;
			}

			// When the instance was built from an exception alone, Message is null and
			// interpolates as empty, so the text starts with " -> ".
			return $"{Message} -> {Exception}";
		}
	}
}
