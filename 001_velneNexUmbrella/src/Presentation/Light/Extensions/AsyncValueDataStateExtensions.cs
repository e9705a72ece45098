/*
 * Tests a state by its position in the enum order: any state at or past Completed or Initialized
 * counts as such.
 */
namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public static class AsyncValueDataStateExtensions
	{
		public static bool IsCompleted(this AsyncValueDataState state) => state >= AsyncValueDataState.Completed;
		
		public static bool IsInitialized(this AsyncValueDataState state) => state >= AsyncValueDataState.Initialized;
	}
}
