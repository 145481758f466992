using System.ComponentModel;
using System.Reflection;
using Peach.Core.Attributes;
using Peach.Core.Helpers;

namespace Peach.Core.Services
{
    /// <summary>One member of a [PermissionEnum].</summary>
    public class PermissionItem
    {
        /// <summary>The member's [Description], the value of a "Permission" claim.</summary>
        public string Key { get; set; } = null!;
        public string Name { get; set; } = null!;
        /// <summary>The enum's group name.</summary>
        public string Group { get; set; } = null!;
        /// <summary>The key of the permission this one depends on.</summary>
        public string? ParentKey { get; set; }
        public string? Warning { get; set; }
        public bool GlobalLocked { get; set; }
        /// <summary>A claim (type → value) the granting user must hold to grant this one.</summary>
        public KeyValuePair<string, string>? ClaimExpression { get; set; }
    }

    /// <summary>
    /// Lists every member of every enum marked [PermissionEnum] in the loaded assemblies,
    /// plugins included.
    /// </summary>
    public class PermissionDiscoveryService
    {
        public List<PermissionItem> GetAllPermissions()
        {
            var items = new List<PermissionItem>();
            foreach (var type in LoadedTypes.All().Where(t => t.IsEnum))
            {
                var group = type.GetCustomAttribute<PermissionEnumAttribute>();
                if (group == null) continue;
                var enumClaim = type.GetCustomAttribute<PermissionRequireClaimAttribute>();
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var claim = field.GetCustomAttribute<PermissionRequireClaimAttribute>() ?? enumClaim;
                    items.Add(new PermissionItem
                    {
                        Key = field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name,
                        Name = field.Name,
                        Group = group.GroupName,
                        ParentKey = field.GetCustomAttribute<PermissionDependencyAttribute>()?.DependencyKey,
                        Warning = field.GetCustomAttribute<PermissionWarningAttribute>()?.Message,
                        GlobalLocked = field.GetCustomAttribute<PermissionGlobalLockedAttribute>() != null,
                        ClaimExpression = claim == null ? null : new KeyValuePair<string, string>(claim.Claim, claim.Value),
                    });
                }
            }
            return items;
        }
    }
}
