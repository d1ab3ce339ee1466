// Stand-in for CommonServiceLocator 1.3 (namespace Microsoft.Practices.ServiceLocation), which no
// registry here serves: only the members the filter-wheel plugin calls, written from its calls.
namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Hands out the services of a container.
    /// </summary>
    public interface IServiceLocator
    {
        TService GetInstance<TService>();
    }

    /// <summary>
    /// Gives the locator that ServiceLocator.Current returns.
    /// </summary>
    public delegate IServiceLocator ServiceLocatorProvider();

    /// <summary>
    /// The process-wide locator, set once by the bootstrapper.
    /// </summary>
    public static class ServiceLocator
    {
        private static ServiceLocatorProvider _currentProvider;

        public static IServiceLocator Current
        {
            get { return _currentProvider(); }
        }

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            _currentProvider = newProvider;
        }
    }
}
