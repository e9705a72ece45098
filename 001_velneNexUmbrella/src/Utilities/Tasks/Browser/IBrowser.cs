using System;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Utilities.Tasks.Browser
{
	/// <summary>
	/// Opens a Uri in a browser; the result tells whether it was opened.
	/// </summary>
	public interface IBrowser
	{
		Task<bool> NavigateToAsync(CancellationToken ct, Uri uri, DesiredViewSize size, DesiredViewPosition position);
	}
}
