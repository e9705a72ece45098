/*
 * Makes parent's context the Parent of instance's context; neither argument nor its Context may be
 * null.
 */
namespace velneNex.Umbrella.Extensions
{
	public static class ContextProviderExtensions
	{
		public static void AttachTo(this Context.IContextProvider instance, Context.IContextProvider parent)
		{
			instance.Context.Parent = parent.Context;
		}
	}
}
