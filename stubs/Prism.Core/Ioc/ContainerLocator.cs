// Replacement for the unserved Prism library: ContainerLocator, the application's container for code that is not given one.
namespace Prism.Ioc
{
    public static class ContainerLocator
    {
        public static IContainerExtension Container { get; private set; }

        public static IContainerProvider Current => Container;

        /// <summary>Set once by the application base when it creates the container.</summary>
        public static void SetContainerExtension(IContainerExtension container) => Container = container;
    }
}
