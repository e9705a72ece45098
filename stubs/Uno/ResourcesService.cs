/*
 * Stand-in for Uno's resources service contract, not the platform: the application hands in an
 * implementation.
 */
namespace Uno.UI
{
	public interface IResourcesService
	{
		string Get(string id);
	}
}
