using System;

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
	/// <summary>
	/// Ends the states of a transfer that was cancelled.
	/// </summary>
	public class CancelException : Exception
	{
		public CancelException()
			: base("The transfer was cancelled.")
		{
		}
	}
}
