/*
 * Configures MVC routing and a console Serilog logger, then registers every IJob type found in the
 * loaded plugin assemblies as a stored durable job. It also resolves assembly requests against
 * already-loaded assemblies, such as plugins loaded from bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using SYRORIX.TaskScheduler.Plugins;
using Serilog;

namespace SYRORIX.TaskScheduler;

public class Startup
{
    public Startup(IConfiguration configuration)
    {
        Log.Logger = new LoggerConfiguration()
            .Enrich.FromLogContext()
            .WriteTo.Console()
            .CreateLogger();

        Configuration = configuration;

        AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve;
    }

    public IConfiguration Configuration { get; }

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddControllers();
    }

    public void Configure(IApplicationBuilder app, ISchedulerFactory factory)
    {
        app.UseRouting();
        app.UseEndpoints(endpoints =>
        {
            endpoints.MapControllers();
        });

        LoadPlugins(factory);
    }

    private void LoadPlugins(ISchedulerFactory factory)
    {
        var scheduler = factory.GetScheduler().Result;
        // Each type implementing IJob is added under its type name in the default group.
        // Durability lets it be stored without a trigger, and replace=true overwrites the stored
        // job on every start.
        foreach (var type in PluginHelper.PluginAssemblies)
            foreach (var scheduledType in type.Value.GetTypes().Where(i => i.GetInterfaces().Any(i => i == typeof(IJob))))
                scheduler!.AddJob(JobBuilder.Create(scheduledType)
                    .WithIdentity(scheduledType.Name)
                    .StoreDurably(true)
                    .Build(), true).Wait();
    }

    private Assembly? AssemblyResolve(object? sender, ResolveEventArgs args)
    {
        // Returns the loaded assembly whose full name matches exactly, or null so loading fails.
        return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
    }
}
