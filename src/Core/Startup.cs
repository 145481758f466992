/*
 * Finds DLLs in a "plugins" folder under the application base directory and checks each one
 * against the "PluginSettings" configuration section, keyed by file name without extension. Each
 * active plugin is loaded into its own PluginLoadContext and added as an MVC application part, so
 * the MVC builder can discover its controllers and views. If the plugin has a concrete IPlugin
 * type, it is created and its Name is logged. A plugin that fails to load is reported on the
 * console, and the loop carries on with the remaining files.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.Plugin;
using Peach.Core.Shared;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Peach.Core
{
    public class Startup
    {
        public static void LoadPlugins(IMvcBuilder mvcBuilder, IConfiguration configuration)
        {
            Console.WriteLine("--- Starting Plugin Discovery ---");

            // 1. Path Resolution
            string pluginRoot = Path.Combine(AppContext.BaseDirectory, "plugins");
            if (!Directory.Exists(pluginRoot))
            {
                Console.WriteLine($"[Warning] Plugin directory not found at: {pluginRoot}. No plugins loaded.");
                // When the folder is missing, the method returns without registering any plugin.
                return;
            }

            // 2. Get all DLLs in the plugin folder
            var pluginFiles = Directory.GetFiles(pluginRoot, "*.dll", SearchOption.TopDirectoryOnly);

            // 3. Load the Configuration Mapping
            // We expect a structure in appsettings.json like:
            // "PluginSettings": { "Peach.SomePlugin": { "IsActive": true }, "Peach.OtherPlugin": { "IsActive": false } }
            var pluginConfigSection = configuration.GetSection("PluginSettings");
            // GetValue<bool> yields false when IsActive is absent. The dictionary uses the default
            // case-sensitive comparer, so a file name must match its key's casing exactly.
            var activePluginToggles = pluginConfigSection.GetChildren()
                                                        .ToDictionary(s => s.Key, s => s.GetValue<bool>("IsActive"));

            foreach (var file in pluginFiles)
            {
                var assemblyName = Path.GetFileNameWithoutExtension(file);

                // 4. Check if the plugin is allowed to run
                if (activePluginToggles.TryGetValue(assemblyName, out bool isActive) && isActive)
                {
                    try
                    {
                        // A separate context per file means each plugin's dependencies are
                        // resolved against that plugin's own path.
                        var loadContext = new PluginLoadContext(file);
                        var assembly = loadContext.LoadFromAssemblyPath(file);

                        // 5. Registration
                        mvcBuilder.AddApplicationPart(assembly);
                        Console.WriteLine($"[Success] Registered ACTIVE Plugin: {assembly.GetName().Name}");

                        // 6. Optional: Create the IPlugin implementation if it exists
                        var pluginType = assembly.GetTypes()
                            .FirstOrDefault(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);

                        // Only the first concrete IPlugin type is used. GetTypes can throw if a
                        // type fails to load, and that reaches the catch after the application
                        // part was already added.
                        if (pluginType != null)
                        {
                            // CreateInstance needs a public parameterless constructor; the
                            // instance is only read for its Name.
                            var plugin = Activator.CreateInstance(pluginType) as IPlugin;
                            if (plugin != null)
                            {
                                Console.WriteLine($"[Init] Executing IPlugin initializer for: {plugin.Name}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is written, not the stack trace.
                        Console.WriteLine($"[Failure] Could not load or register assembly {assemblyName}. Error: {ex.Message}");
                    }
                }
                else
                {
                    Console.WriteLine($"[Skipped] Plugin {assemblyName} is marked inactive or has no config.");
                }
            }

            Console.WriteLine("--- Plugin Discovery Finished ---");
        }
    }
}
