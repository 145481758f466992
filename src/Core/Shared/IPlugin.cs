namespace Peach.Core.Shared;

/// <summary>
/// The entry of a plugin assembly; Startup.LoadPlugins creates it when the plugin is active.
/// </summary>
public interface IPlugin
{
    string Name { get; }
}
