/*
 * Registers a factory for IDeviceFeatureService in the Prism container. The factory resolves a
 * typed logger, builds a LicensingServiceProvider and asks it to create the service with a fixed
 * endpoint, credentials, client name and OpenID scope.
 */
using LanviTia.TenDukeClients.Services.Interfaces;
using LanviTia.TenDukeClients.Services.Services;
using Microsoft.Extensions.Logging;
using Prism.Ioc;
using static LanviTia.Gen7.Swimming.SharedData.SharedDataConstants;

namespace LanviTia.Gen7.Swimming.ClientWin32.Helpers;

public static class ContainerRegistryExtensions
{
    /// <summary>
    /// Returns the same registry so further registrations can be chained. A plain Register call
    /// means the factory runs on every resolution rather than once.
    /// </summary>
    public static IContainerRegistry Add10DukeService(this IContainerRegistry containerRegistry)
    {
        containerRegistry.Register<IDeviceFeatureService>(DeviceFeatureServiceFactoryMethod);
        return containerRegistry;
    }

    private static object DeviceFeatureServiceFactoryMethod(
        IContainerProvider containerProvider)
    {
        string deviceFeatureServiceUrl = "https://id.example";
        ILogger<DeviceFeatureService> deviceFeatureServiceLogger =
            containerProvider.Resolve<ILogger<DeviceFeatureService>>();
        LicensingServiceProvider licensingServiceProvider = new();
        string deviceFeatureServiceClientName = TenDukeRopwg;
        IDeviceFeatureService deviceFeatureService =
            licensingServiceProvider.CreateDeviceFeatureService(deviceFeatureServiceUrl, "YOUR_CLIENT_ID",
                "YOUR_CLIENT_SECRET", "licensing-account@example.com", deviceFeatureServiceClientName,
                deviceFeatureServiceLogger, scope: "openid profile email");
        return deviceFeatureService;
    }
}
