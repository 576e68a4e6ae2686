using SYRORIX.TaskScheduler.Common.MAUI;
using TorviLix.Utilities.Http;

// Lists the triggers of a running service through HttpUtil. The base address is the first
// argument, else the server in the settings, e.g. http://localhost:5600/.
var server = new JsonConfigService("SYRORIX Task Scheduler").Configuration.ServerConfig;
using var client = new HttpClient { BaseAddress = new Uri(args.Length > 0 ? args[0] : $"http://{server.ServerLocation}:{server.ServerPort}/") };

var reply = await new HttpUtil(client).GetRequest<string>("api/Trigger/GetTriggers");
Console.WriteLine($"{(int)reply.Status} {reply.Status}");
Console.WriteLine(reply.Content);
