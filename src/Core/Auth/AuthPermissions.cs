/*
 * Lists the authentication permissions under the group name Authentication, numbered by position
 * from ViewSSO as 0. All three members carry PermissionGlobalLocked, and EditSSO and AddSSO both
 * depend on ViewSSO.
 */
using System.ComponentModel;
using Peach.Core.Attributes;

namespace Peach.Core.Auth
{
    [PermissionEnum("Authentication")]
    public enum AuthPermissions
    {
        [Description("Core.Auth.View")]
        [PermissionGlobalLocked]
        ViewSSO,

        [Description("Core.Auth.Edit")]
        [PermissionDependency(ViewSSO)]
        [PermissionGlobalLocked]
        EditSSO,

        [Description("Core.Auth.Create")]
        [PermissionDependency(ViewSSO)]
        [PermissionGlobalLocked]
        AddSSO
    }
}
