/*
 * Turns table schemas into a SQL Server model, validates it and writes it out as a dacpac, then
 * compares or deploys that package against a database. GenerateDacpac must run first, because
 * IsDeploymentNeeded and DeployDacpac both load the file it writes. Both send a connection string
 * that SqlServerStandIn.Handles accepts to that class. Any other connection string goes to
 * DacServices, using the deploy options built by Options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Dac.Model;
using Peach.Stubs.SqlServer;
using PeachEntityFramework.ContextGenerator.Core.Structure;
using PeachEntityFramework.ContextGenerator.Core.Structure.Queries;

namespace Peach.Entity.Framework.MSSQL.Core
{
    /// <summary>
    /// Builds a dacpac from table schemas and deploys it with DacFx. A connection string whose Data
    /// Source is a .db file goes to the SQL Server stand-in instead.
    /// </summary>
    public static class PeachDbDeployer
    {
        public static void GenerateDacpac(List<TableSchema> schemas, string dacpacPath)
        {
            // The model is disposed when the method ends, after BuildPackage has written the file
            // from it.
            using var model = new TSqlModel(SqlServerVersion.Sql160, new TSqlModelOptions());
            foreach (var schema in schemas)
            {
                model.AddObjects(SqlQueries.Create(schema));
            }
            // Only error messages stop the build and warnings pass. All errors are joined into one
            // exception message, separated by semicolons.
            var errors = model.Validate().Where(m => m.MessageType == DacMessageType.Error).ToList();
            if (errors.Count > 0)
            {
                throw new InvalidOperationException("The schema does not build: " + string.Join("; ", errors.Select(e => e.Message)));
            }
            // The package name is the file name without its extension, so out/Peach.dacpac gives
            // Peach. The version is always 1.0.0.0.
            DacPackageExtensions.BuildPackage(dacpacPath, model, new PackageMetadata { Name = Path.GetFileNameWithoutExtension(dacpacPath), Version = "1.0.0.0" });
        }

        /// <summary>True when deploying the dacpac would change the database.</summary>
        public static bool IsDeploymentNeeded(string connectionString, string databaseName, string dacpacPath, bool blockOnPossibleDataLoss)
        {
            if (SqlServerStandIn.Handles(connectionString))
            {
                return SqlServerStandIn.IsDeploymentNeeded(connectionString, dacpacPath);
            }
            using var package = DacPackage.Load(dacpacPath);
            var report = new DacServices(connectionString).GenerateDeployReport(package, databaseName, Options(blockOnPossibleDataLoss));
            // The deploy report is XML, and any Operation element means DacFx planned at least one
            // change. A report with none means the database already matches the package.
            return report.Contains("<Operation ", StringComparison.Ordinal);
        }

        public static void DeployDacpac(string connectionString, string databaseName, string dacpacPath, bool blockOnPossibleDataLoss)
        {
            if (SqlServerStandIn.Handles(connectionString))
            {
                SqlServerStandIn.Deploy(connectionString, dacpacPath);
                return;
            }
            using var package = DacPackage.Load(dacpacPath);
            // upgradeExisting lets DacFx alter an existing database in place rather than refuse to
            // deploy to it.
            new DacServices(connectionString).Deploy(package, databaseName, upgradeExisting: true, Options(blockOnPossibleDataLoss));
        }

        /// <summary>
        /// When blockOnPossibleDataLoss is true, DacFx stops a deployment that could lose data
        /// instead of running it. CreateNewDatabase false keeps the existing database rather than
        /// dropping and recreating it.
        /// </summary>
        private static DacDeployOptions Options(bool blockOnPossibleDataLoss) => new()
        {
            BlockOnPossibleDataLoss = blockOnPossibleDataLoss,
            CreateNewDatabase = false,
        };
    }
}
