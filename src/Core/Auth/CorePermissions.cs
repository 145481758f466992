/*
 * Lists the core permissions under the group name Core, one member per right, each tagged with a
 * Description key of the form Core.Area.Action. PermissionDependency ties each edit, create or
 * permission-managing member to the view member it needs. PermissionGlobalLocked marks the view,
 * edit and create members for users, user types and company, along with ViewReports. Site,
 * province, region and dashboard members carry no lock.
 */
using Peach.Core.Attributes;
using System.ComponentModel;


namespace Peach.Core.Auth
{
    [PermissionEnum("Core")]
    public enum CorePermissions
    {

        #region User Permissions
        /// <summary>
        /// Members take their values by position, so ViewUsers is 0, and adding or moving a member
        /// renumbers every member after it.
        /// </summary>
        [Description("Core.Users.View")]
        [PermissionGlobalLocked]
        ViewUsers,


        [Description("Core.Users.Edit")]
        [PermissionDependency(ViewUsers)]
        [PermissionGlobalLocked]
        EditUsers,

        [Description("Core.Users.Create")]
        [PermissionDependency(ViewUsers)]
        [PermissionGlobalLocked]
        AddUsers,

        /// <summary>
        /// The user-permission members depend on ViewUsers but, unlike the other user members,
        /// carry no PermissionGlobalLocked.
        /// </summary>
        [Description("Core.Users.ViewPermissions")]
        [PermissionDependency(ViewUsers)]
        ViewUserPermissions,

        [Description("Core.Users.EditPermissions")]
        [PermissionDependency(ViewUsers)]
        EditUserPermissions,
        #endregion

        #region User Type Permissions
        [Description("Core.UserTypes.View")]
        [PermissionGlobalLocked]
        ViewUserTypes,

        [Description("Core.UserTypes.Edit")]
        [PermissionDependency(ViewUserTypes)]
        [PermissionGlobalLocked]
        EditUserTypes,

        [Description("Core.UserTypes.Create")]
        [PermissionDependency(ViewUserTypes)]
        [PermissionGlobalLocked]
        AddUserTypes,

        /// <summary>
        /// The name has no UserTypes prefix, yet its Description key places it under
        /// Core.UserTypes, and EditPermissions below follows the same pattern.
        /// </summary>
        [Description("Core.UserTypes.ViewPermissions")]
        [PermissionDependency(ViewUserTypes)]
        ViewPermissions,

        [Description("Core.UserTypes.EditPermissions")]
        [PermissionDependency(ViewUserTypes)]
        EditPermissions,
        #endregion

        #region Company Permissions
        [Description("Core.Company.View")]
        [PermissionGlobalLocked]
        ViewCompany,

        [Description("Core.Company.Edit")]
        [PermissionGlobalLocked]
        [PermissionDependency(ViewCompany)]
        EditCompany,  // requires company view permission to view page
        #endregion

        #region Report Permissions
        [Description("Core.Reports.ViewReports")]
        [PermissionGlobalLocked]
        ViewReports,
        #endregion

        #region Dashboard Permissions
        /// <summary>
        /// ModifyDashboard has neither a dependency nor a lock.
        /// </summary>
        [Description("Core.Dashboard.ModifyDashboard")]
        ModifyDashboard,
        #endregion
        #region Site Permissions
        [Description("Core.Sites.View")]
        ViewSites,

        [Description("Core.Sites.Edit")]
        [PermissionDependency(ViewSites)]
        EditSites,

        [Description("Core.Sites.Add")]
        [PermissionDependency(ViewSites)]
        AddSites,

        [Description("Core.Sites.ViewPermissions")]
        [PermissionDependency(ViewSites)]
        ViewSitePermissions,

        /// <summary>
        /// Its key reads EditPermissions while the member is named ManageSitePermissions. It
        /// depends on ViewSitePermissions, which in turn depends on ViewSites, forming a two-step
        /// chain.
        /// </summary>
        [Description("Core.Sites.EditPermissions")]
        [PermissionDependency(ViewSitePermissions)]
        ManageSitePermissions,
        #endregion

        /// <summary>
        /// Province and region members follow the view, edit and create pattern, with edit and
        /// create depending on their view member and none carrying a lock.
        /// </summary>
        [Description("Core.Provinces.View")]
        ViewProvinces,

        [Description("Core.Provinces.Edit")]
        [PermissionDependency(ViewProvinces)]
        EditProvinces,

        [Description("Core.Provinces.Create")]
        [PermissionDependency(ViewProvinces)]
        AddProvinces,

        [Description("Core.Regions.View")]
        ViewRegions,

        [Description("Core.Regions.Edit")]
        [PermissionDependency(ViewRegions)]
        EditRegions,

        [Description("Core.Regions.Create")]
        [PermissionDependency(ViewRegions)]
        AddRegions,

    }
}
