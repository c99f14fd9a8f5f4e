// Stand-in for the timer's hardware side: the timer's answer to the clients' search for timers on the local network (their "auto" server mode).
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    /// <summary>
    /// Answers a datagram holding the hub path on the discovery port with the address the server's hub listens on.
    /// Several servers on one machine share the port; where it cannot be had, the server runs without answering. A hub
    /// that listens on this machine only (a loopback address) answers only requests from this machine.
    /// </summary>
    public sealed class TimerDiscoveryResponder : BackgroundService
    {
        private readonly ILogger<TimerDiscoveryResponder> _logger;
        private readonly IServer _server;

        public TimerDiscoveryResponder(IServer server, ILogger<TimerDiscoveryResponder> logger)
        {
            _server = server;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using var udp = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, HubTimerClient.DiscoveryPort));
            }
            catch (SocketException e)
            {
                _logger.LogWarning("Clients cannot find this timer: port {Port} is not free ({Message})", HubTimerClient.DiscoveryPort, e.Message);
                return;
            }

            while (true)
            {
                try
                {
                    var request = await udp.ReceiveAsync(stoppingToken);
                    var address = _server.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault();
                    if (address != null && Encoding.UTF8.GetString(request.Buffer) == HubTimerClient.HubPath
                        && (!(Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.IsLoopback) || IsThisMachine(request.RemoteEndPoint.Address)))
                    {
                        await udp.SendAsync(Encoding.UTF8.GetBytes(address), request.RemoteEndPoint, stoppingToken);
                    }
                }
                catch (SocketException e)
                {
                    _logger.LogWarning("A search for timers was not answered: {Message}", e.Message);
                }
            }
        }

        /// <summary>Whether a request came from this machine: from a loopback address or one of its own.</summary>
        private static bool IsThisMachine(IPAddress address) => IPAddress.IsLoopback(address)
            || NetworkInterface.GetAllNetworkInterfaces().Any(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(address)));
    }
}
