using Microsoft.Extensions.DependencyInjection;
using Peach.Core.DatabaseContext;
using Peach.Core.Services;
using Peach.Entity.Framework.MSSQL.Core;
using PeachClassFramwork.Core;

namespace Peach.Tests;

/// <summary>The ORM over the SQL Server stand-in and the dacpac deployer.</summary>
public class DataLayerTests : IAsyncLifetime
{
    private readonly PeachFactory _factory = new();
    private IPeachCoreDBContext Context => _factory.Context;

    public Task InitializeAsync()
    {
        using var scope = _factory.Services.CreateScope();
        // Deploys the schema; no user exists yet, so the answer is false.
        Assert.False(scope.ServiceProvider.GetRequiredService<SystemEnrollmentService>().IsSystemInstalled());
        return Task.CompletedTask;
    }

    public async Task DisposeAsync() => await _factory.DisposeAsync();

    [Fact]
    public void ColumnDefaultsFillWhatTheInsertLeavesOutAndNullsReadBackAsNull()
    {
        // Five seconds either side allows for the clock and the time the inserts take.
        var before = DateTime.Now.AddSeconds(-5);
        var type = Context.UserTypes.Add(new UserType { Name = "Clerk", AccessRight = "[]", CompanyID = 1 });
        // The insert leaves out IsRead, CreatedAt and TargetUrl. CreatedAt must come back filled
        // by the database, and TargetUrl must come back as null.
        var notification = Context.Notifications.Add(new Notification { UserId = 1, Category = "Core.General", Title = "T", Message = "M" });

        var stored = Context.GetNotificationById(notification.Id)!;
        Assert.False(stored.IsRead);
        Assert.InRange(stored.CreatedAt!.Value, before, DateTime.Now.AddSeconds(5));
        Assert.Null(stored.TargetUrl);
        Assert.Null(Context.GetUserTypeByID(type.ID).DefaultDashboardTemplate);
    }

    [Fact]
    public void AnAssociativeTableIsReadAndWrittenByItsCompositeKey()
    {
        Context.UserSiteLinks.Add(new UserSiteLink { UserID = 1, SiteID = 1, Active = true });
        Context.UserSiteLinks.Add(new UserSiteLink { UserID = 1, SiteID = 2, Active = false });

        // Get takes both key values, UserID then SiteID, so this row is the inactive one.
        var link = Context.UserSiteLinks.Get(1, 2);
        Assert.False(link.Active);
        link.Active = true;
        Context.UserSiteLinks.Update(link);
        Context.UserSiteLinks.Remove(Context.UserSiteLinks.Get(1, 1));

        // Update and Remove must each touch only the row matching both key parts, leaving (1, 2)
        // active and (1, 1) gone.
        var remaining = Assert.Single(Context.GetUserSiteLinksByUserID(1));
        Assert.Equal((2, true), (remaining.SiteID, remaining.Active));
    }

    [Fact]
    public void TheDeployerAppliesADacpacOnceAndThenFindsNothingToDeploy()
    {
        var database = $"Data Source={Path.Combine(Path.GetTempPath(), $"peach-deploy-{Guid.NewGuid():N}.db")}";
        var dacpac = Path.Combine(Path.GetTempPath(), $"peach-{Guid.NewGuid():N}.dacpac");
        var schemas = SchemaGenerator.ReadSchemaFromTypes(new List<Type> { typeof(Company), typeof(Province), typeof(Region), typeof(Site), typeof(UserType), typeof(User), typeof(UserSiteLink), typeof(ViewSite) });

        PeachDbDeployer.GenerateDacpac(schemas, dacpac);

        // The check must say deployment is needed before deploying and not needed right after,
        // which shows one deployment leaves nothing missing.
        Assert.True(PeachDbDeployer.IsDeploymentNeeded(database, "", dacpac, false));
        PeachDbDeployer.DeployDacpac(database, "", dacpac, false);
        Assert.False(PeachDbDeployer.IsDeploymentNeeded(database, "", dacpac, false));
    }
}
