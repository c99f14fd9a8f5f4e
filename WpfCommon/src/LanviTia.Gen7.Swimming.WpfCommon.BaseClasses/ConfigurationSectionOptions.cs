using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace LanviTia.Gen7.Swimming.WpfCommon.BaseClasses
{
    /// <summary>Binds an options type from the configuration section of its name (e.g. "ClientOptions").</summary>
    internal sealed class ConfigurationSectionOptions<T> : IConfigureOptions<T> where T : class
    {
        private readonly IConfiguration _configuration;

        public ConfigurationSectionOptions(IConfiguration configuration) => _configuration = configuration;

        public void Configure(T options) => _configuration.GetSection(typeof(T).Name).Bind(options);
    }
}
