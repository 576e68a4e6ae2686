using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using SYRORIX.TaskScheduler;
using SYRORIX.TaskScheduler.Common.MAUI;

namespace SYRORIX.TaskScheduler.Tests;

/// <summary>
/// Starts the service through its own Main with the application data folder in a new temporary
/// folder and free ports in its settings. Licensed registers the test's own SDS2InitService with
/// every flag set; without it the program's own registration stands.
/// </summary>
public class ServiceFactory : WebApplicationFactory<Program>
{
    public ServiceFactory() : this(true, null)
    {
    }

    public ServiceFactory(bool licensed, string? appData)
    {
        // Quartz keeps its log provider in a static, which would still point at an earlier
        // test host's disposed logger factory.
        Quartz.Logging.LogContext.SetCurrentLogProvider(Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance);
        Licensed = licensed;
        AppData = appData ?? Directory.CreateTempSubdirectory("syrorix").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        var config = new JsonConfigService("SYRORIX Task Scheduler");
        config.Configuration.ServerConfig.ServerPort = FreePort();
        config.Configuration.ServerConfig.ServerDiscoveryPort = FreePort();
        config.Save();
        DiscoveryPort = config.Configuration.ServerConfig.ServerDiscoveryPort;
    }

    public bool Licensed { get; }
    public string AppData { get; }
    public int DiscoveryPort { get; }

    public static int FreePort()
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        if (Licensed)
            builder.ConfigureTestServices(services =>
                services.AddSingleton(new SDS2InitService(true) { DataDirIsOpen = true, HasToolBoxLicense = true }));
    }
}
