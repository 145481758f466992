/*
 * Opens the core database through the PeachCore connection string and exposes one typed table or
 * view wrapper per entity, all bound to this context. The constructor builds every wrapper once,
 * and the lookup helpers below read through those shared properties, so code that swaps a property
 * changes what the helpers query. Single-row helpers either ask a table for its key or take the
 * first match, and return null when nothing matches. List helpers filter and then materialize with
 * ToList, returning an empty list rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using PeachEntityFramework.Core;

namespace Peach.Core.DatabaseContext
{
    /// <summary>
    /// The core portal database, reached through the connection string named ConnectionName.
    /// </summary>
    public class PeachCoreDBContext : IPeachCoreDBContext
    {
        /// <summary>
        /// The name looked up under ConnectionStrings in configuration; renaming it here without
        /// changing configuration leaves ConnectionString null.
        /// </summary>
        public const string ConnectionName = "PeachCore";

        public string ConnectionString { get; }

        public PeachCoreDBContext(IConfiguration configuration)
        {
            // Read once per context, so later configuration changes are not seen by this instance.
            ConnectionString = configuration.GetConnectionString(ConnectionName);
            AuditTrails = new Table<AuditTrail>(this);
            Companies = new Table<Company>(this);
            Notifications = new Table<Notification>(this);
            NotificationPreferences = new Table<NotificationPreference>(this);
            UserPushSubscriptions = new Table<UserPushSubscription>(this);
            OidcProviderConfigs = new Table<OidcProviderConfig>(this);
            Provinces = new Table<Province>(this);
            Regions = new Table<Region>(this);
            Sites = new Table<Site>(this);
            SystemLogs = new Table<SystemLog>(this);
            // UserLogins and UserSiteLinks are AssociativeTable wrappers; CustomUserStore looks
            // UserLogins up by a provider and key pair rather than by a single id.
            UserLogins = new AssociativeTable<UserLogin>(this);
            Users = new Table<User>(this);
            UserPasskeys = new Table<UserPasskey>(this);
            UserSecurityKeys = new Table<UserSecurityKey>(this);
            UserSiteLinks = new AssociativeTable<UserSiteLink>(this);
            UserTypes = new Table<UserType>(this);
            ViewSites = new View<ViewSite>(this);
        }

        /// <summary>
        /// Each call builds a fresh wrapper for any entity type, separate from the properties set
        /// in the constructor.
        /// </summary>
        public Table<T> GetTable<T>() => new Table<T>(this);
        public View<T> GetView<T>() => new View<T>(this);

        public Table<AuditTrail> AuditTrails { get; set; }
        public Table<Company> Companies { get; set; }
        public Table<Notification> Notifications { get; set; }
        public Table<NotificationPreference> NotificationPreferences { get; set; }
        public Table<UserPushSubscription> UserPushSubscriptions { get; set; }
        public Table<OidcProviderConfig> OidcProviderConfigs { get; set; }
        public Table<Province> Provinces { get; set; }
        public Table<Region> Regions { get; set; }
        public Table<Site> Sites { get; set; }
        public Table<SystemLog> SystemLogs { get; set; }
        public AssociativeTable<UserLogin> UserLogins { get; set; }
        public Table<User> Users { get; set; }
        public Table<UserPasskey> UserPasskeys { get; set; }
        public Table<UserSecurityKey> UserSecurityKeys { get; set; }
        public AssociativeTable<UserSiteLink> UserSiteLinks { get; set; }
        public Table<UserType> UserTypes { get; set; }
        public View<ViewSite> ViewSites { get; set; }

        /// <summary>
        /// Lookups by primary key through each table's Get; the AuditTrail key is a long while the
        /// rest are int.
        /// </summary>
        public AuditTrail GetAuditTrailByID(long id) => AuditTrails.Get(id);
        public Company GetCompanyByID(int id) => Companies.Get(id);
        public Notification? GetNotificationById(int id) => Notifications.Get(id);
        public OidcProviderConfig GetOidcProviderConfigById(int id) => OidcProviderConfigs.Get(id);
        public Province GetProvinceByID(int id) => Provinces.Get(id);
        public Region GetRegionByID(int id) => Regions.Get(id);
        public Site GetSiteByID(int id) => Sites.Get(id);
        public SystemLog GetSystemLogByID(int id) => SystemLogs.Get(id);
        /// <summary>
        /// Returns the first login for that provider across all users, not one user's login.
        /// </summary>
        public UserLogin GetUserLoginByLoginProvider(string loginProvider) => UserLogins.FirstOrDefault(x => x.LoginProvider == loginProvider);
        public User GetUserByID(int id) => Users.Get(id);
        public UserSecurityKey GetUserSecurityKeyByID(int id) => UserSecurityKeys.Get(id);
        /// <summary>
        /// Only the user's first link is returned; GetUserSiteLinksByUserID returns all of them.
        /// </summary>
        public UserSiteLink GetUserSiteLinkByUserID(int userID) => UserSiteLinks.FirstOrDefault(x => x.UserID == userID);
        public UserType GetUserTypeByID(int id) => UserTypes.Get(id);
        /// <summary>
        /// List lookups filter the whole table by one column and copy the matches into a new list,
        /// which is empty when none match.
        /// </summary>
        public List<AuditTrail> GetAuditTrailByUserID(int? userID) => AuditTrails.Where(x => x.UserID == userID).ToList();
        public List<Notification> GetNotificationsByUserId(int userId) => Notifications.Where(x => x.UserId == userId).ToList();
        public List<NotificationPreference> GetNotificationPreferencesByUserId(int userId) => NotificationPreferences.Where(x => x.UserId == userId).ToList();
        public List<UserPushSubscription> GetPushSubscriptionsByUserId(int userId) => UserPushSubscriptions.Where(x => x.UserId == userId).ToList();
        public List<Province> GetProvinceByCompanyID(int companyID) => Provinces.Where(x => x.CompanyID == companyID).ToList();
        public List<Region> GetRegionByProvinceID(int provinceID) => Regions.Where(x => x.ProvinceID == provinceID).ToList();
        public List<Site> GetSitesByRegionID(int regionID) => Sites.Where(x => x.RegionID == regionID).ToList();
        /// <summary>
        /// Sites carry both RegionID and CompanyID, so a company's sites are read directly without
        /// going through provinces and regions.
        /// </summary>
        public List<Site> GetSitesByCompanyID(int companyID) => Sites.Where(x => x.CompanyID == companyID).ToList();
        public List<SystemLog> GetSystemLogsByUserId(int? userId) => SystemLogs.Where(x => x.UserId == userId).ToList();
        public List<UserLogin> GetUserLoginsByUserId(int userId) => UserLogins.Where(x => x.UserId == userId).ToList();
        public List<User> GetUsersByUserTypeID(int userTypeID) => Users.Where(x => x.UserTypeID == userTypeID).ToList();
        /// <summary>
        /// companyID is nullable here, matching the nullable User.CompanyID column.
        /// </summary>
        public List<User> GetUsersByCompanyID(int? companyID) => Users.Where(x => x.CompanyID == companyID).ToList();
        public List<User> GetUsersByDefaultSiteID(int defaultSiteID) => Users.Where(x => x.DefaultSiteID == defaultSiteID).ToList();
        public List<UserSecurityKey> GetUserSecurityKeyByUserID(int userID) => UserSecurityKeys.Where(x => x.UserID == userID).ToList();
        public List<UserSiteLink> GetUserSiteLinksByUserID(int userID) => UserSiteLinks.Where(x => x.UserID == userID).ToList();
        public List<UserSiteLink> GetUserSiteLinksBySiteID(int siteID) => UserSiteLinks.Where(x => x.SiteID == siteID).ToList();
        public List<UserType> GetUserTypesByCompanyID(int companyID) => UserTypes.Where(x => x.CompanyID == companyID).ToList();
    }
}
