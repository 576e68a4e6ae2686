// The client's start: a Blazor Server app that does the part of the desktop window that hosted the
// pages, with the real classes registered.

using Blazored.Toast;
using SYRORIX.JobScheduler.Client.UI.Models;
using SYRORIX.JobScheduler.Client.UI.Services;
using SYRORIX.TaskScheduler.Client.Host;
using SYRORIX.TaskScheduler.Client.Host.Components;
using SYRORIX.TaskScheduler.Common.MAUI;
using TorviLix.Utilities.Http;

var builder = WebApplication.CreateBuilder(args);
// The client library's scripts and the toast styles are served when run from the build output too.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

// Client and service share the settings file on one machine, so they share address and ports.
var config = new JsonConfigService("SYRORIX Task Scheduler");
builder.Services.AddSingleton(config);
builder.Services.AddSingleton(new NetworkDiscovery(config.Configuration.ServerConfig.ServerDiscoveryPort, config.Configuration.ServerConfig.CanAutoDiscovery));
builder.Services.AddSingleton<HttpUtil2>();
builder.Services.AddScoped<WpfPageNavigator>();
builder.Services.AddSingleton<IDirectoryBrowser, ZenityDirectoryBrowser>();
builder.Services.AddBlazoredToast();

var app = builder.Build();
app.MapStaticAssets();
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();

public partial class Program
{
}
