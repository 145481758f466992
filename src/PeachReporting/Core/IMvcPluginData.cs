/*
 * Read-only string identity made of Id, ParentId, Name and Description, each with a getter only.
 */
namespace PeachReporting.Core;

public interface IMvcPluginData
{
    string Id { get; }
    string ParentId { get; }
    string Name { get; }
    string Description { get; }
}
