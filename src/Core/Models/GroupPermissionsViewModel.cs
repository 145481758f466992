namespace Peach.Core.Models
{
    /// <summary>
    /// The permission screen of one user type: permission group → entities → their checkboxes.
    /// </summary>
    public class GroupPermissionsViewModel
    {
        public int UserGroupId { get; set; }
        public string UserGroupName { get; set; }
        public Dictionary<string, List<PermissionEntity>> PermissionsByGroup { get; set; } = new();
    }

    public class PermissionEntity
    {
        public string EntityName { get; set; }
        public List<PermissionCheckbox> Actions { get; set; } = new();
    }

    public class PermissionCheckbox
    {
        public string Key { get; set; }
        public string ActionLabel { get; set; }
        /// <summary>The key this one depends on, if any.</summary>
        public string? ParentKey { get; set; }
        public bool IsSelected { get; set; }
        public string? Warning { get; set; }
    }
}
