/*
 * Blocks until the task finishes; a faulted task throws an AggregateException from Wait.
 */
namespace velneNex.Umbrella.Extensions
{
	using System.Diagnostics.CodeAnalysis;
	using System.Threading.Tasks;

	public static class TaskExtensions
	{
		public static T GetSyncResult<T>(this Task<T> task)
		{
			task.Wait();

			return task.Result;
		}
	}
}
