/*
 * Holds a provider delegate and calls it on every read of Current.
 */
namespace Microsoft.Practices.ServiceLocation
{
    public static class ServiceLocator
    {
        private static ServiceLocatorProvider currentProvider;

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            currentProvider = newProvider;
        }

        public static IServiceLocator Current
        {
            // Before SetLocatorProvider is called this throws NullReferenceException, which
            // LogManager catches.
            get { return currentProvider(); }
        }
    }
}
