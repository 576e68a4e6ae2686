/*
 * Keeps one process-wide map of plugin assemblies, keyed by simple name, which the type loader and
 * Startup read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SYRORIX.TaskScheduler;

public static class PluginHelper
{
    public static void AddPlugin(Assembly assembly)
    {
        // Text before the first comma of the full name, e.g. "MyPlugin" from "MyPlugin,
        // Version=…".
        var assemblyName = assembly.FullName.Split(",", StringSplitOptions.None)[0];
        // The first assembly under a name wins; later ones with that name are ignored.
        if (!PluginAssemblies.ContainsKey(assemblyName))
            PluginAssemblies.Add(assemblyName, assembly);
    }

    public static Dictionary<string, Assembly> PluginAssemblies { get; private set; } = new();
}
