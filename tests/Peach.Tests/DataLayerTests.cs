using Microsoft.Extensions.Configuration;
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
    public void AddSetsTheIdentityAndRaisesInsertedThenGetUpdateAndRemoveWorkOnTheRow()
    {
        var inserted = new List<Company>();
        var updated = new List<Company>();
        EventHandler<IEnumerable<Company>> onInsert = (_, rows) => inserted.AddRange(rows);
        EventHandler<IEnumerable<Company>> onUpdate = (_, rows) => updated.AddRange(rows);
        Company.Inserted += onInsert;
        Company.Updated += onUpdate;
        try
        {
            var first = Context.Companies.Add(new Company { Name = "One", EmailAddress = "a@b", ContactNumber = "1", ContactPerson = "P" });
            var second = new Company { Name = "Two", EmailAddress = "c@d", ContactNumber = "2", ContactPerson = "Q" };
            Context.Companies.Add(second);

            Assert.True(first.ID > 0);
            Assert.Equal(first.ID + 1, second.ID);
            Assert.Same(first, Assert.Single(inserted, c => c.Name == "One"));

            first.Name = "One renamed";
            Context.Companies.Update(first);
            Assert.Equal("One renamed", Context.Companies.Get(first.ID).Name);
            Assert.Equal("Two", Context.Companies.Get(second.ID).Name);
            Assert.Same(first, Assert.Single(updated));

            Context.Companies.Remove(first);
            Assert.Null(Context.Companies.Get(first.ID));
            Assert.Equal(new[] { second.ID }, Context.Companies.Select(c => c.ID));
        }
        finally
        {
            Company.Inserted -= onInsert;
            Company.Updated -= onUpdate;
        }
    }

    [Fact]
    public void ColumnDefaultsFillWhatTheInsertLeavesOutAndNullsReadBackAsNull()
    {
        var before = DateTime.Now.AddSeconds(-5);
        var type = Context.UserTypes.Add(new UserType { Name = "Clerk", AccessRight = "[]", CompanyID = 1 });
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

        var link = Context.UserSiteLinks.Get(1, 2);
        Assert.False(link.Active);
        link.Active = true;
        Context.UserSiteLinks.Update(link);
        Context.UserSiteLinks.Remove(Context.UserSiteLinks.Get(1, 1));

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

        Assert.True(PeachDbDeployer.IsDeploymentNeeded(database, "", dacpac, false));
        PeachDbDeployer.DeployDacpac(database, "", dacpac, false);
        Assert.False(PeachDbDeployer.IsDeploymentNeeded(database, "", dacpac, false));

        var context = new PeachCoreDBContext(new Microsoft.Extensions.Configuration.ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:PeachCore"] = database }).Build());
        var province = context.Provinces.Add(new Province { Name = "P", CompanyID = 1 });
        var region = context.Regions.Add(new Region { Name = "R", ProvinceID = province.ID });
        context.Sites.Add(new Site { Name = "S", RegionID = region.ID, CompanyID = 1, Location = "", Long = "0", Lat = "0" });
        var row = Assert.Single(context.ViewSites);
        Assert.Equal(("S", "R", "P"), (row.Name, row.RegionName, row.ProvinceName));
    }
}
