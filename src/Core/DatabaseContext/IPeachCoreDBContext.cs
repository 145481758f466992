/*
 * Declares the data access surface the core works against. It exposes typed table and view
 * properties for users, companies, sites, notifications, logins and logs. It also declares lookup
 * methods that fetch one row by its ID or a list by a parent ID, such as provinces by company or
 * sites by region. GetTable and GetView give generic access to types by their type argument.
 */
using Microsoft.Data.SqlClient;
using PeachEntityFramework;
using PeachEntityFramework.Core;
using System.Collections.Generic;

namespace Peach.Core.DatabaseContext
{
    public interface IPeachCoreDBContext : IDBContextProvider
    {
        /// <summary>
        /// Generic accessors reach any mapped type, including those without a named property below.
        /// </summary>
        Table<T> GetTable<T>();
        View<T> GetView<T>();
        Table<AuditTrail> AuditTrails { get; set; }
        Table<Company> Companies { get; set; }
        Table<Notification> Notifications { get; set; }
        Table<NotificationPreference> NotificationPreferences { get; set; }
        Table<UserPushSubscription> UserPushSubscriptions { get; set; }
        Table<OidcProviderConfig> OidcProviderConfigs { get; set; }
        Table<Province> Provinces { get; set; }
        Table<Region> Regions { get; set; }
        Table<Site> Sites { get; set; }
        Table<SystemLog> SystemLogs { get; set; }
        /// <summary>
        /// UserLogins and UserSiteLinks are AssociativeTable rather than Table, unlike the other
        /// named tables.
        /// </summary>
        AssociativeTable<UserLogin> UserLogins { get; set; }
        Table<User> Users { get; set; }
        Table<UserPasskey> UserPasskeys { get; set; }
        Table<UserSecurityKey> UserSecurityKeys { get; set; }
        AssociativeTable<UserSiteLink> UserSiteLinks { get; set; }
        Table<UserType> UserTypes { get; set; }
        View<ViewSite> ViewSites { get; set; }
        AuditTrail GetAuditTrailByID(long id);
        Company GetCompanyByID(int id);
        /// <summary>
        /// Only this single-row getter is declared with a nullable return; the other single-row
        /// getters carry no nullable annotation.
        /// </summary>
        Notification? GetNotificationById(int id);
        OidcProviderConfig GetOidcProviderConfigById(int id);
        Province GetProvinceByID(int id);
        Region GetRegionByID(int id);
        Site GetSiteByID(int id);
        SystemLog GetSystemLogByID(int id);
        UserLogin GetUserLoginByLoginProvider(string loginProvider);
        User GetUserByID(int id);
        UserSecurityKey GetUserSecurityKeyByID(int id);
        /// <summary>
        /// Returns one link for a user, while GetUserSiteLinksByUserID returns a list for the same
        /// user ID.
        /// </summary>
        UserSiteLink GetUserSiteLinkByUserID(int userID);
        UserType GetUserTypeByID(int id);
        /// <summary>
        /// The user ID here is nullable, as it is for GetSystemLogsByUserId and
        /// GetUsersByCompanyID, so callers may pass null.
        /// </summary>
        List<AuditTrail> GetAuditTrailByUserID(int? userID);
        List<Notification> GetNotificationsByUserId(int userId);
        List<NotificationPreference> GetNotificationPreferencesByUserId(int userId);
        List<UserPushSubscription> GetPushSubscriptionsByUserId(int userId);
        List<Province> GetProvinceByCompanyID(int companyID);
        List<Region> GetRegionByProvinceID(int provinceID);
        List<Site> GetSitesByRegionID(int regionID);
        List<Site> GetSitesByCompanyID(int companyID);
        List<SystemLog> GetSystemLogsByUserId(int? userId);
        List<UserLogin> GetUserLoginsByUserId(int userId);
        List<User> GetUsersByUserTypeID(int userTypeID);
        List<User> GetUsersByCompanyID(int? companyID);
        List<User> GetUsersByDefaultSiteID(int defaultSiteID);
        List<UserSecurityKey> GetUserSecurityKeyByUserID(int userID);
        List<UserSiteLink> GetUserSiteLinksByUserID(int userID);
        List<UserSiteLink> GetUserSiteLinksBySiteID(int siteID);
        List<UserType> GetUserTypesByCompanyID(int companyID);
    }
}
