using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using AutoMapper;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Services;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.WpfCommon.Extensions
{
    /// <summary>
    /// The registrations the applications make on top of AppBase: AutoMapper, and HttpClients added to the service
    /// collection that AppBase bridges into the container.
    /// </summary>
    public static class ServiceRegistrationExtensions
    {
        /// <summary>Registers IMapper (and its configuration) built from the profiles.</summary>
        public static IContainerRegistry AddAutoMapper(this IContainerRegistry containerRegistry, params Profile[] profiles)
        {
            var configuration = new MapperConfiguration(cfg => cfg.AddProfiles(profiles));
            return containerRegistry
                .RegisterInstance<AutoMapper.IConfigurationProvider>(configuration)
                .RegisterInstance(configuration.CreateMapper());
        }

        /// <summary>Lets the application add to AppBase's service collection (HttpClients and the like).</summary>
        public static IContainerRegistry AddHttpClientFactory(this IContainerRegistry containerRegistry,
            Action<IServiceCollection> configure)
        {
            if (containerRegistry is not IContainerProvider provider || !provider.IsRegistered<IServiceCollection>())
            {
                throw new InvalidOperationException("AddHttpClientFactory needs the service collection that AppBase registers.");
            }

            configure(provider.Resolve<IServiceCollection>());
            return containerRegistry;
        }

        /// <summary>The firmware update service, and the HttpClient it reads the update site with (BaseAddress = the URL).</summary>
        public static IServiceCollection AddFirmwareUpdateServiceHttpClient(this IServiceCollection services, string updateUrl)
        {
            services.AddHttpClient(HttpClientNames.FirmwareUpdateService,
                client => client.BaseAddress = new Uri(updateUrl.TrimEnd('/') + "/"));
            services.AddSingleton<IFirmwareUpdateService, FirmwareUpdateService>();
            return services;
        }

        /// <summary>
        /// The HttpClient (and handler) the hub timer client connects with: with useCertificate it presents the client
        /// certificate and checks the timer's certificate with the callback; without, it is a plain handler (the
        /// local demo server speaks plain HTTP).
        /// </summary>
        public static IServiceCollection AddHubTimerClientHttpClient(this IServiceCollection services,
            X509Certificate2 clientCertificate,
            Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> serverCertificateValidation,
            bool useCertificate)
        {
            services.AddHttpClient(HttpClientNames.HubTimerClient).ConfigurePrimaryHttpMessageHandler(() =>
            {
                var handler = new HttpClientHandler();
                if (useCertificate)
                {
                    handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                    handler.ClientCertificates.Add(clientCertificate);
                    handler.ServerCertificateCustomValidationCallback = serverCertificateValidation;
                }

                return handler;
            });
            return services;
        }
    }
}
