/*
 * Carries a server or verification failure, with a message meant for display.
 */
using System;

namespace NordeRex
{
	class BadResponseException : Exception
	{
		public BadResponseException()
		{
		}
		public BadResponseException(string message)
			: base(message)
		{
		}
	}
}
