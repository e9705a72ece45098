/*
 * An Exception subclass that adds no members and offers the empty, message and message-with-inner
 * constructors.
 */
using System;

namespace Microsoft.Practices.ServiceLocation
{
	public class ActivationException : Exception
	{
		public ActivationException()
		{
		}

		public ActivationException(string message) : base(message)
		{
		}

		public ActivationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
