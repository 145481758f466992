/*
 * A collectible load context for one plugin assembly; it resolves the plugin's managed and native
 * dependencies through an AssemblyDependencyResolver built from the plugin's path.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;

namespace Peach.Core.Plugin
{
    internal class PluginLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver _resolver;

        /// <summary>
        /// Being collectible lets the context be unloaded once nothing references its assemblies.
        /// </summary>
        public PluginLoadContext(string pluginAssemblyPath) : base(isCollectible: true)
        {
            _resolver = new AssemblyDependencyResolver(pluginAssemblyPath);
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            string assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            if (assemblyPath != null)
            {
                return LoadFromAssemblyPath(assemblyPath);
            }

            // Returning null hands the load to the default context, so assemblies the host already
            // provides are shared instead of loaded again.
            return null;
        }

        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            string libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            if (libraryPath != null)
            {
                return LoadUnmanagedDllFromPath(libraryPath);
            }

            // IntPtr.Zero likewise falls back to the default native library search.
            return IntPtr.Zero;
        }
    }
}
