/*
 * Starts the scheduler service. Main links the product API and installs a crash logger. Run then
 * loads config, starts UDP discovery, captures license state, creates the SQLite database if
 * missing and loads plugin assemblies, and only then builds the host. The host runs Quartz on that
 * database with the migrating serializer, in-process run history and a plugin-aware type loader,
 * behind Kestrel on the configured port. The later types supply the type loader and the license
 * state that the filter reads.
 */
using DesignData.SYRORIX;
using DesignData.SYRORIX.Database;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.AdoJobStore;
using Quartz.Logging;
using Quartz.Simpl;
using Quartz.Spi;
using SYRORIX.TaskScheduler.Common.MAUI;
using SYRORIX.TaskScheduler.Plugins;
using SYRORIX.TaskScheduler.Services;
using System;
using System.Data.SQLite;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using static Quartz.Impl.AdoJobStore.SQLiteDelegate;

namespace SYRORIX.TaskScheduler;

public class Program
{

    /// <summary>
    /// Set in Main before Run and passed to SDS2InitService as its IsLinked flag.
    /// </summary>
    static bool _hasLinked = false;


    public Program()
    {
    }


    [STAThread]
    private static void Main(string[] args)
    {
        _hasLinked = Linker.Link(MajorVersion.V2023, 0);

        AppDomain currentDomain = AppDomain.CurrentDomain;

        // WriteAllText replaces log.txt, so only the latest unhandled error is kept.
        currentDomain.UnhandledException += new UnhandledExceptionEventHandler(delegate (object sender, UnhandledExceptionEventArgs eventArgs)
        {
            Exception e = (Exception)eventArgs.ExceptionObject;

            // Write the error to the log file, creating the folder when it doesn't exist
            string applicationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SYRORIX Task Scheduler");
            if (!Directory.Exists(applicationFolder))
            {
                Directory.CreateDirectory(applicationFolder);
            }
            File.WriteAllText(Path.Combine(applicationFolder, "log.txt"), "Simple Service Error on: {0} " + e.Message + e.StackTrace);
        });

        // Blocks Main until the host stops.
        new Program().Run(args).Wait();
    }

    private NetworkDiscoveryService _networkDiscovery;
    /// <summary>
    /// Shared by table creation and the Quartz connection string, so both open the same file.
    /// </summary>
    string _dbDataSource = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SYRORIX Task Scheduler", "syrorix.scheduler.db");

    public async Task Run(string[] args)
    {

        var jsonConfig = new JsonConfigService("SYRORIX Task Scheduler");
        // The service starts listening in its constructor; the field keeps the instance
        // referenced.
        _networkDiscovery = new NetworkDiscoveryService(jsonConfig.Configuration.ServerConfig.ServerDiscoveryPort);

        var sdsDataService = new SDS2InitService(_hasLinked);
        sdsDataService.GetData();


        // Must run before the host starts, because the persistent store expects its tables to
        // exist.
        CreateQuartzNetTables();

        // Must run before the host is built, so that FindAssembly and Startup.LoadPlugins see the
        // plugins.
        LoadPluginInAssemblies();

        await Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration((hostContext, app) =>
            {
                app.AddJsonFile("appsettings.json", optional: true);

            }).ConfigureServices((hostContext, services) =>
            {
                services.AddLogging(x =>
                {
                });

                services.AddQuartz(q =>
                {
                    // Quartz creates job instances through the DI container.
                    q.UseMicrosoftDependencyInjectionJobFactory();
                    q.UsePersistentStore(config =>
                    {
                        config.SetProperty("quartz.jobStore.type", "Quartz.Impl.AdoJobStore.JobStoreTX, Quartz");
                        config.SetProperty("quartz.jobStore.lockHandler.type", "Quartz.Impl.AdoJobStore.UpdateLockRowSemaphore, Quartz");
                        // With useProperties on, Quartz keeps job data map values as strings.
                        config.SetProperty("quartz.jobStore.useProperties", "true");
                        config.SetProperty("quartz.jobStore.dataSource", "default");
                        // The prefix must match the table names created by tables_sqlite.sql.
                        config.SetProperty("quartz.jobStore.tablePrefix", "QRTZ_");
                        config.SetProperty("quartz.jobStore.driverDelegateType", "Quartz.Impl.AdoJobStore.SQLiteDelegate, Quartz");

                        config.UseSQLite($"Data Source={_dbDataSource};Version=3;Foreign Keys=ON;");
                        // Existing binary-serialized records stay readable, and new writes are
                        // JSON.
                        config.UseSerializer<MigratorSerializer>();
                    });

                    // Records runs in memory only, so history starts empty after each restart;
                    // HistoryController reads this store.
                    q.SetProperty("quartz.plugin.recentHistory.type", "Quartz.Plugins.RecentHistory.ExecutionHistoryPlugin, Quartz.Plugins.RecentHistory");
                    q.SetProperty("quartz.plugin.recentHistory.storeType", "Quartz.Plugins.RecentHistory.Impl.InProcExecutionHistoryStore, Quartz.Plugins.RecentHistory");

                    // Add the custom TypeLoader to the scheduler
                    q.UseTypeLoader<SDS2PluginTypeLoader>();
                });

                // Registers the instance built above rather than a new one, so LicenseFilter sees
                // the flags computed at startup.
                services.AddSingleton<SDS2InitService>(sdsDataService);


                services.AddQuartzHostedService(options =>
                {
                    // when shutting down we want jobs to complete gracefully
                    options.WaitForJobsToComplete = true;
                });

            })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>()
                    .UseEnvironment("Development"); // Force this value because of MAUI
                    webBuilder.ConfigureKestrel(opts =>
                    {
                        // Accepts connections on every network interface.
                        opts.ListenAnyIP(jsonConfig.Configuration.ServerConfig.ServerPort);
                    });
                }).Build().RunAsync();
    }

    private void CreateQuartzNetTables()
    {
        // Only the file's existence is checked, so an existing file skips table creation whatever
        // it contains.
        if (File.Exists(_dbDataSource))
            return;

        if (!Directory.Exists(Path.GetDirectoryName(_dbDataSource)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_dbDataSource));
        }

        SQLiteConnection.CreateFile(_dbDataSource);

        using (SQLiteConnection dbConnection = new SQLiteConnection($"Data Source={_dbDataSource};Version=3;Foreign Keys=ON;", true))
        {
            dbConnection.Open();

            using (SQLiteCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandType = CommandType.Text;
                // The script path is relative to the current working directory.
                dbCommand.CommandText = File.ReadAllText("tables_sqlite.sql");
                dbCommand.ExecuteNonQuery();
            }

            dbConnection.Close();
        }
    }

    private void LoadPluginInAssemblies()
    {
        // The Plugins folder sits next to the running executable.
        string pluginsFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Plugins");

        // Check if the specified directory exists
        if (Directory.Exists(pluginsFolder))
        {
            // Get the files from the directory
            string[] files = Directory.GetFiles(pluginsFolder, "*.dll");

            // Load each plugin assembly
            foreach (string file in files)
            {
                // Loading from bytes leaves the file unlocked on disk; the assembly then has no
                // file location.
                PluginHelper.AddPlugin(AppDomain.CurrentDomain.Load(File.ReadAllBytes(file)));
            }
        }
    }
}

/// <summary>
/// Resolves stored job type names, including plugin types and types from older Quartz stores.
/// </summary>
public class SDS2PluginTypeLoader : ITypeLoadHelper
{
    private const string QuartzAssemblyTypePostfix = ", Quartz";
    private const string QuartzJobsAssemblyTypePostfix = ", Quartz.Jobs";

    public virtual void Initialize()
    {

    }

    public virtual Type LoadType(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        // A leading "json," is dropped before the type is looked up.
        if (name.Substring(0, 5) == "json,")
        {
            name = name.Substring(5);
        }

        Type t = Type.GetType(name, false);

        // E.g. "Quartz.Job.NativeJob, Quartz" is retried as "Quartz.Job.NativeJob, Quartz.Jobs".
        if (t == null && name.EndsWith(QuartzAssemblyTypePostfix, StringComparison.Ordinal))
        {
            // migration from Quartz.NET version 2 to 3 - jobs are no longer in Quartz assembly
            string fallbackTypeName = name.Substring(
                    0,
                    name.Length - QuartzAssemblyTypePostfix.Length
            ) + QuartzJobsAssemblyTypePostfix;

            t = Type.GetType(fallbackTypeName);
        }
        else if (t == null)
        {
            // Non-Quartz names that fail normal lookup are resolved against the plugin map.
            t = Type.GetType(name, FindAssembly, FindType);
        }

        if (t == null)
        {
            // An unresolved type becomes an exception, never a null result.
            throw new TypeLoadException("Could not load type '" + name + "'");
        }

        return t;
    }

    private Assembly FindAssembly(AssemblyName assemblyName)
    {
        // Keys are simple names, so "Ns.Job, MyPlugin" resolves to the plugin registered as
        // MyPlugin; other names return null, so the lookup fails.
        if (PluginHelper.PluginAssemblies.ContainsKey(assemblyName.FullName))
            return PluginHelper.PluginAssemblies[assemblyName.FullName];

        return null;
    }

    private Type FindType(Assembly assembly, string name, bool ignoreCase)
    {
        // ignoreCase is not used; the lookup is case-sensitive.
        return assembly.GetType(name);
    }
}

/// <summary>
/// Queries the licensing and data-directory APIs once, in the constructor; GetData copies the
/// stored results into InitData, turning the checkout code into its name.
/// </summary>
public class SDS2InitService : ISDS2InitService
{
    public bool IsLinked { get; set; }
    public LicenseReturnCode LicenseIsCheckedOut { get; set; }
    public bool DataDirIsOpen { get; set; }
    public bool HasToolBoxLicense { get; set; }

    public SDS2InitService(bool hasLinked)
    {
        IsLinked = hasLinked;
        LicenseIsCheckedOut = DesignData.SYRORIX.Database.Licensing.Checkout();
        DataDirIsOpen = DesignData.SYRORIX.Database.DataDirectory.Open(DesignData.SYRORIX.Database.DataDirectory.Default);
        HasToolBoxLicense = DesignData.SYRORIX.Database.Licensing.HasFeature(DesignData.SYRORIX.Database.LicenseFeatures.SDS2ToolBoxDesigner);
    }

    public InitData GetData()
    {
        return new InitData
        {
            DataDirIsOpen = DataDirIsOpen,
            LicenseIsCheckedOut = LicenseIsCheckedOut.ToString(),
            IsLinked = IsLinked,
            HasToolBoxLicense = HasToolBoxLicense
        };

    }
}
