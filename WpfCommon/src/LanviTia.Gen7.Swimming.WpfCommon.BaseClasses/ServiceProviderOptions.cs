using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace LanviTia.Gen7.Swimming.WpfCommon.BaseClasses
{
    /// <summary>IOptions&lt;T&gt; for the container: the service provider's options of T.</summary>
    public sealed class ServiceProviderOptions<T> : IOptions<T> where T : class
    {
        public ServiceProviderOptions(IServiceProvider serviceProvider) =>
            Value = serviceProvider.GetRequiredService<IOptions<T>>().Value;

        public T Value { get; }
    }
}
