/*
 * Checks whether the databases match the registered entity schema and whether any user exists, and
 * performs first-time setup of a company and admin account. Context types are registered per
 * connection name in a static map. IsSystemInstalled walks that map, hashes the entity schema for
 * each connection, and redeploys it through a generated dacpac when that hash differs from the one
 * stored in a local file. A positive result is cached in a static flag behind a lock, so later
 * checks return without touching the database. SetupSystemAsync builds the company, location
 * chain, Administrator type and admin user, using a UserManager resolved from its own scope.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Newtonsoft.Json;
using Peach.Core.DatabaseContext;
using Peach.Core.Models.Auth;
using Peach.Entity.Framework.MSSQL.Core;
using PeachClassFramwork.Core;
using PeachEntityFramework.ContextGenerator.Core.Attributes;
using PeachEntityFramework.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Peach.Core.Services
{
    public class SystemEnrollmentService
    {
        private readonly IPeachCoreDBContext _context;
        private readonly IServiceProvider _serviceProvider;
        private readonly PermissionDiscoveryService _discoveryService;
        private readonly IConfiguration _configurationManager;

        /// <summary>
        /// Maps a configuration connection-string name to the context types registered against it.
        /// It is static, so every instance shares it, and it must be filled before
        /// IsSystemInstalled runs.
        /// </summary>
        private static Dictionary<string, List<Type>> DeploymentLinks = new Dictionary<string, List<Type>>(); 
        /// <summary>
        /// Appends contextType under connectionName and creates the list on first use. A type
        /// registered twice is listed twice, but its entity types are deduplicated later by
        /// Distinct. Always returns true.
        /// </summary>
        public static bool RegisterForDeployent(string connectionName, Type contextType)
        {
            if (!DeploymentLinks.ContainsKey(connectionName))
            {
                DeploymentLinks.Add(connectionName, new List<Type>());
            }

            DeploymentLinks[connectionName].Add(contextType);
            return true;
        }

        public SystemEnrollmentService(
            IPeachCoreDBContext context,
            IServiceProvider serviceProvider,
            PermissionDiscoveryService discoveryService,
            IConfiguration configurationManager)
        {
            _context = context;
            _serviceProvider = serviceProvider;
            _discoveryService = discoveryService;
            _configurationManager = configurationManager;
        }

        /// <summary>
        /// Set only once a check has found at least one user. Being public and static, it lasts for
        /// the process and can also be set or cleared from outside.
        /// </summary>
        public static bool IsSystemReadyCached = false;

        /// <summary>
        /// Serialises the installation check so that only one thread at a time compares hashes and
        /// deploys the schema.
        /// </summary>
        public static object _Locker = new object();
        
        /// <summary>
        /// A relative path, so it resolves against the process's current working directory. The
        /// same file is read and written for every connection name in DeploymentLinks.
        /// </summary>
        private const string CrcFileName = "schema.crc";

        public bool IsSystemInstalled()
        {
            // Fast path without the lock. The flag is checked again inside the lock because
            // another thread may have finished the check while this one waited.
            if (IsSystemReadyCached)
            {
                return true;
            }

            Console.WriteLine("Performing system installation check...");

            lock (_Locker)
            {
                if (IsSystemReadyCached)
                {
                    return true;
                }

                try
                {
                    foreach (KeyValuePair<string, List<Type>> pair in DeploymentLinks)
                    {
                        // The map key is looked up as a connection-string name in configuration.
                        // The builder is used only to read InitialCatalog as the database name.
                        string connectionString = _configurationManager.GetConnectionString(pair.Key);
                        var builder = new SqlConnectionStringBuilder(connectionString);

                        // CalculateSchemaCrc throws when the contexts yield no [DbEntity] types.
                        // The catch below then turns that into a false result.
                        string freshCrc = CalculateSchemaCrc(pair.Value);

                        // A missing file gives an empty string, which can never equal a Base64
                        // SHA-256 digest, so the first run with no file always deploys.
                        string storedCrc = File.Exists(CrcFileName) ? File.ReadAllText(CrcFileName) : string.Empty;

                        if (freshCrc != storedCrc)
                        {
                            Console.WriteLine("Database schema changes detected. Performing database update...");
                            PerformBulkDatabaseUpdate(connectionString, builder.InitialCatalog, pair.Value);
                            // The new hash is written only after the deployment call returns. If
                            // deployment throws, the old hash stays and the update is attempted
                            // again on the next check.
                            File.WriteAllText(CrcFileName, freshCrc);
                        }

                        Console.WriteLine("Database schema is up to date.");
                    }

                    // Runs only after every connection's schema step. A false result here means
                    // the schema is in place but no user has been created yet.
                    var hasAnyUsers = _context.Users.Any();

                    if (hasAnyUsers)
                    {
                        IsSystemReadyCached = true;
                    }

                    return hasAnyUsers;
                }
                catch (Exception ex)
                {
                    // Any failure in configuration, hashing, deployment or the user query is
                    // reported as "not installed" instead of being thrown, and nothing is cached.
                    Console.WriteLine($"System check error: {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds one dacpac from all entity types of the given contexts and deploys it when the
        /// deployer reports that it is needed. It returns without doing anything for an empty
        /// connection string, a null list, or contexts with no entity types.
        /// </summary>
        private void PerformBulkDatabaseUpdate(
            string connectionString,
            string databaseName,
            List<Type> contextTypes)
        {
            if (string.IsNullOrEmpty(connectionString) || contextTypes == null)
            {
                return;
            }

            // Collect every distinct entity type declared on any of the registered
            // contexts' Table<T>/View<T>/AssociativeTable<T> properties.
            List<Type> allEntityTypes = contextTypes
                .SelectMany(ctxType => ctxType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                .Where(p => p.PropertyType.IsGenericType &&
                    (p.PropertyType.GetGenericTypeDefinition() == typeof(Table<>) ||
                     p.PropertyType.GetGenericTypeDefinition() == typeof(View<>) ||
                     p.PropertyType.GetGenericTypeDefinition() == typeof(AssociativeTable<>)))
                .Select(p => p.PropertyType.GetGenericArguments()[0])
                .Distinct()
                .Where(t => t.GetCustomAttribute<DbEntityAttribute>() != null &&
                    !t.IsInterface && !t.IsAbstract)
                .ToList();

            if (!allEntityTypes.Any())
            {
                return;
            }

            var schemas = SchemaGenerator.ReadSchemaFromTypes(allEntityTypes);

            // The file is named after the database in the temp folder, so every run for the same
            // database writes to the same path.
            string dacpacPath = Path.Combine(Path.GetTempPath(), $"{databaseName}.dacpac");
            PeachDbDeployer.GenerateDacpac(schemas, dacpacPath);

            if (PeachDbDeployer.IsDeploymentNeeded(connectionString, databaseName, dacpacPath, false))
            {
                PeachDbDeployer.DeployDacpac(connectionString, databaseName, dacpacPath, false);
            }
        }

        /// <summary>
        /// Does the same build and deploy as PerformBulkDatabaseUpdate, but takes entity types
        /// directly. It filters them to concrete [DbEntity] classes without reading context
        /// properties or removing repeats.
        /// </summary>
        private void PerformDatabaseUpdate(
            string connectionString,
            string databaseName,
            List<Type> links)
        {
            var schemas = SchemaGenerator.ReadSchemaFromTypes(links.Where(p => p.GetCustomAttribute<DbEntityAttribute>() != null && !p.IsInterface && !p.IsAbstract).ToList());
            string dacpacPath = Path.Combine(Path.GetTempPath(), $"{databaseName}.dacpac");
            PeachDbDeployer.GenerateDacpac(schemas, dacpacPath);

            if (PeachDbDeployer.IsDeploymentNeeded(connectionString, databaseName, dacpacPath, false))
            {
                PeachDbDeployer.DeployDacpac(connectionString, databaseName, dacpacPath, false);
            }
        }

        /// <summary>
        /// Builds a per-key hash path under the application base directory; for example, key "Main"
        /// gives schema.Main.crc there.
        /// </summary>
        private static string CrcPath(string key) =>
            Path.Combine(AppContext.BaseDirectory, $"schema.{key}.crc");

        /// <summary>
        /// Reads the public instance properties of each context, keeps those typed Table&lt;T&gt;,
        /// View&lt;T&gt; or AssociativeTable&lt;T&gt;, and takes their T. Repeats are removed and
        /// only concrete [DbEntity] classes are kept; for example, a context with Table&lt;Site&gt;
        /// and View&lt;Site&gt; yields Site once.
        /// </summary>
        private static List<Type> EntityTypesFor(List<Type> contextTypes) =>
            contextTypes
                .SelectMany(ctx => ctx.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                .Where(p => p.PropertyType.IsGenericType &&
                    (p.PropertyType.GetGenericTypeDefinition() == typeof(Table<>) ||
                     p.PropertyType.GetGenericTypeDefinition() == typeof(View<>) ||
                     p.PropertyType.GetGenericTypeDefinition() == typeof(AssociativeTable<>)))
                .Select(p => p.PropertyType.GetGenericArguments()[0])
                .Distinct()
                .Where(t => t.GetCustomAttribute<DbEntityAttribute>() != null &&
                    !t.IsInterface && !t.IsAbstract)
                .ToList();

        /// <summary>
        /// Despite the name, returns a Base64 SHA-256 digest of the schema serialised as JSON.
        /// Throws when no entity types are found.
        /// </summary>
        private string CalculateSchemaCrc(List<Type> contextTypes)
        {
            var entityTypes = EntityTypesFor(contextTypes);

            if (entityTypes.Count == 0)
            {
                throw new InvalidOperationException(
                    "No [DbEntity] types found on the registered context(s); schema CRC cannot be calculated.");
            }

            // Tables are sorted ordinally by schema, then by name, and each table's fields and
            // indexes are sorted by name below. This way a change only in the order of properties
            // or types does not change the hash.
            var schemas = SchemaGenerator.ReadSchemaFromTypes(entityTypes)
                .OrderBy(s => s.TABLE_SCHEMA, StringComparer.Ordinal)
                .ThenBy(s => s.TABLE_NAME, StringComparer.Ordinal)
                .ToList();

            foreach (var schema in schemas)
            {
                // The sorted lists replace the originals on the schema objects themselves.
                schema.Fields = schema.Fields.OrderBy(f => f.COLUMN_NAME, StringComparer.Ordinal).ToList();
                schema.Indexes = schema.Indexes.OrderBy(i => i.Name, StringComparer.Ordinal).ToList();
            }

            // Compact JSON with reference loops skipped. Any change to a serialised property, such
            // as a column's type, changes the digest and triggers a redeployment.
            string json = JsonConvert.SerializeObject(schemas, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.None
            });

            using (SHA256 sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(json)));
            }
        }

        /// <summary>
        /// Creates the company, a default province, region and site, the Administrator user type
        /// and the admin user, and returns the new company ID. When Identity refuses the user, the
        /// rows written before are removed and its errors are thrown with their descriptions
        /// joined by commas.
        /// </summary>
        public async Task<int> SetupSystemAsync(
            string companyName,
            string phoneNumber,
            string adminEmail,
            string adminPassword)
        {
            // A new scope is created so that UserManager and its dependencies are resolved for
            // this call and disposed when the method ends.
            using var scope = _serviceProvider.CreateScope();
            var userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

            try
            {
                // 1. Create Company
                var company = new Company
                {
                    Name = companyName,
                    EmailAddress = adminEmail,
                    ContactNumber = "",
                    ContactPerson = "Administrator",
                };
                // The instance that Add returns replaces the local variable, and its ID becomes
                // the CompanyID on the province, site, user type and admin user.
                company = _context.Companies.Add(company);


                // 2. Create Basic Location
                var province = new Province { Name = "Default Province", CompanyID = company.ID };
                _context.Provinces.Add(province);


                // Each row takes its parent's ID right after the parent is added: the province
                // from the company, the region from the province, and the site from the region and
                // the company.
                var region = new Region { Name = "Default Region", ProvinceID = province.ID };
                _context.Regions.Add(region);


                var site = new Site
                {
                    Name = "Head Office",
                    RegionID = region.ID, 
                    Location = "",
                    Long = "0",
                    Lat = "0",
                    CompanyID = company.ID,
                };
                _context.Sites.Add(site);


                // 3. Create Administrator UserType with all permissions
                var adminType = _context.UserTypes
                    .FirstOrDefault(ut => ut.Name == "Administrator" && ut.CompanyID == company.ID);

                if (adminType == null)
                {
                    adminType = new UserType
                    {
                        Name = "Administrator",
                        AccessRight = "[]",
                        CompanyID = company.ID,
                        Force2FA = true
                    };

                    List<PermissionItem> allPerms = _discoveryService.GetAllPermissions();
                    var permKeys = new List<string>();
                    // Only permissions without a Warning are granted. Their keys replace the "[]"
                    // placeholder as a JSON string array; for example, keys a and b give
                    // ["a","b"].
                    foreach (PermissionItem p in allPerms.Where(p => p.Warning == null))
                    {
                        permKeys.Add(p.Key);
                    }

                    adminType.AccessRight = JsonConvert.SerializeObject(permKeys);

                    _context.UserTypes.Add(adminType);
                }

                // The user is linked by ID to the company, the head-office site and the
                // Administrator type. The email is marked confirmed up front, and NormalizedEmail
                // is uppercased using the current culture.
                var adminUser = new ApplicationUser
                {
                    UserName = adminEmail,
                    Email = adminEmail,
                    NormalizedEmail = adminEmail.ToUpper(),
                    CompanyID = company.ID,
                    CurrentSiteID = site.ID,
                    EmailConfirmed = true,
                    TwoFactorEnabled = false,
                    UserTypeId = adminType.ID,
                    PhoneNumber = phoneNumber,
                    PreferredMethodOfContact = "Email",
                };

                // Identity validates and hashes the password here. A rejected user is reported
                // through the returned result, not as an exception.
                var result = await userManager.CreateAsync(adminUser, adminPassword);


                if (!result.Succeeded)
                {
                    // Nothing of a failed setup stays, so it can be tried again.
                    _context.UserTypes.Remove(adminType);
                    _context.Sites.Remove(site);
                    _context.Regions.Remove(region);
                    _context.Provinces.Remove(province);
                    _context.Companies.Remove(company);
                    throw new Exception("Failed to create admin: " + string.Join(", ", result.Errors.Select(e => e.Description)));
                }

                // 5. Link Admin to Site
                _context.UserSiteLinks.Add(new UserSiteLink
                {
                    UserID = Convert.ToInt32(adminUser.Id),
                    SiteID = site.ID,
                    Active = true
                });
                // Reached only after the user has been created and the site link added. The link's
                // UserID is Identity's string Id converted to an int.
                return company.ID;
            }
            catch
            {
                // Rethrows with the original stack trace; this catch adds no handling of its own.
                throw;
            }
        }
    }
}
