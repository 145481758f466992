using System.IO.Compression;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.Auth;
using Peach.Core.DatabaseContext;
using Peach.Core.Models.Auth;
using Peach.Reporting.Framework.Models;
using Peach.Stubs.ChromeService;
using PeachReporting.Core;

namespace Peach.Tests;

/// <summary>A report only holders of Core.Users.View may open.</summary>
public class UsersOnlyReport : ReportData
{
    /// <summary>
    /// Requires CorePermissions.ViewUsers. Its data methods return an empty list or null, because
    /// the tests only list and open it.
    /// </summary>
    public UsersOnlyReport()
    {
        ReportName = "UsersOnlyReport";
        ReportTitle = "Users only";
        GroupName = "Tests";
        Rights = new List<object> { CorePermissions.ViewUsers };
    }

    public override object GetData() => new List<string>();
    public override dynamic GetDefaultData(string FieldName) => null!;
    public override IEnumerable<SelectListItem> GetDropwdownData(string FieldName) => null!;
    public override dynamic GetDynamicData(string FieldName, string value) => null!;
    public override string GetTextFromValue(string FieldName) => null!;
}

/// <summary>A report that the access provider below always takes away.</summary>
public class WithdrawnReport : UsersOnlyReport
{
    public WithdrawnReport()
    {
        ReportName = "WithdrawnReport";
        ReportTitle = "Withdrawn";
        // It lists no rights, yet it is still missing from the administrator's list, which shows
        // that the provider removes it.
        Rights = new List<object>();
    }
}

public class WithdrawingAccessProvider : IReportAccessProvider
{
    /// <summary>
    /// Keeps every report except those titled Withdrawn, whatever rights they list.
    /// </summary>
    public Report[] Validate(Report[] reports) => reports.Where(r => r.Title != "Withdrawn").ToArray();
}

public class ReportTests : IAsyncLifetime
{
    private const string LoginAudit = "LoginAuditReport";

    private class Factory : PeachFactory
    {
        /// <summary>
        /// Empty until InitializeAsync fills it in. Settings rebuilds its dictionary on each read,
        /// so it reports whatever value this holds at that moment.
        /// </summary>
        public string ChromeEndpoint { get; set; } = "";
        protected override Dictionary<string, string?> Settings => new() { ["chromepath"] = ChromeEndpoint };
    }

    private readonly Factory _factory = new();
    private WebApplication _chrome = null!;

    public async Task InitializeAsync()
    {
        _chrome = await PeachFactory.StartStandInAsync(ChromeServiceHost.Map);
        _factory.ChromeEndpoint = _chrome.Urls.First().Replace("http://", "ws://") + "/";
    }

    public async Task DisposeAsync()
    {
        await _factory.DisposeAsync();
        await _chrome.StopAsync();
        await _chrome.DisposeAsync();
    }

    [Fact]
    public async Task TheLoginAuditReportRendersAsHtmlExcelAndPdf()
    {
        var client = await _factory.AdminClientAsync();
        Assert.Contains("Login Audit Report", await client.GetStringAsync("/Reports"));
        Assert.Contains("name=\"FromDate\"", await client.GetStringAsync($"/Reports/ViewReport?report={LoginAudit}&name=Login"));
        // From and to dates are both today, so the sign-in made by AdminClientAsync falls inside
        // the range.
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        var filters = $"?FromDate={today}&ToDate={today}";

        var html = await client.GetStringAsync("/Reports/HtmlReport" + filters);
        // The administrator's e-mail is followed by 1, the one sign-in made today.
        Assert.Matches($@"<td>{PeachFactory.AdminEmail}\s*</td>\s*<td>1</td>", html);

        var excel = await client.GetByteArrayAsync("/Reports/GetCSV" + filters);
        using (var zip = new ZipArchive(new MemoryStream(excel)))
        using (var reader = new StreamReader(zip.GetEntry("xl/sharedStrings.xml")!.Open()))
        {
            var strings = await reader.ReadToEndAsync();
            // The Excel file repeats the filter as From Date with slashes, although it was sent
            // with dashes.
            Assert.Contains($"From Date : {DateTime.Now:yyyy/MM/dd}", strings);
            Assert.Contains(PeachFactory.AdminEmail, strings);
        }

        var pdf = await client.GetAsync("/Reports/GetPDF" + filters);
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType!.MediaType);
        // A PDF file starts with the four ASCII bytes %PDF.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(await pdf.Content.ReadAsByteArrayAsync(), 0, 4));

        // The Chrome stand-in is one shared browser, as a remote Chrome is: a PDF must leave it open for the next.
        var file = await client.GetAsync($"/Reports/PDFFile?ReportName={LoginAudit}&FromDate={today}&ToDate={today}");
        // The download is named after the report title, with any surrounding quotes trimmed.
        Assert.Equal("Login Audit Report.pdf", file.Content.Headers.ContentDisposition!.FileName?.Trim('"'));
        Assert.Contains(PeachFactory.AdminEmail, await client.GetStringAsync("/Reports/DisplayReport" + filters));

        // PDFLink returns the path of a PDF saved under the web root. The test fetches that PDF,
        // then deletes the file so nothing stays behind.
        var link = await client.GetStringAsync($"/Reports/PDFLink?ReportName={LoginAudit}&FromDate={today}&ToDate={today}");
        var saved = await client.GetAsync(link);
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        Assert.Equal("application/pdf", saved.Content.Headers.ContentType!.MediaType);
        File.Delete(Path.Combine(_factory.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, link.TrimStart('/')));
    }

    [Fact]
    public async Task ReportsAreListedAndOpenedOnlyWithTheirRightsAndAccessProviders()
    {
        var admin = await _factory.AdminClientAsync();
        var adminList = await admin.GetStringAsync("/Reports");
        Assert.Contains("Users only", adminList);
        Assert.DoesNotContain("Withdrawn", adminList);

        // Reader holds only Core.Reports.ViewReports, enough to list reports but without the Users
        // right that UsersOnlyReport requires.
        var type = _factory.Context.UserTypes.Add(new UserType { Name = "Reader", AccessRight = "[\"Core.Reports.ViewReports\"]", CompanyID = 1 });
        using (var scope = _factory.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>()
                .CreateAsync(new ApplicationUser { UserName = "reader@acme.test", Email = "reader@acme.test", UserTypeId = type.ID, CompanyID = 1, CurrentSiteID = 1 }, PeachFactory.AdminPassword);
        }
        var reader = _factory.NewClient();
        await _factory.SignInAsync(reader, "reader@acme.test");

        var readerList = await reader.GetStringAsync("/Reports");
        Assert.Contains("Login Audit Report", readerList);
        Assert.DoesNotContain("Users only", readerList);
        // Opening a report without its rights, or one the provider removed, redirects to
        // AccessDenied.
        Assert.StartsWith("/Account/AccessDenied", (await reader.GetAsync("/Reports/ViewReport?report=UsersOnlyReport&name=x")).Headers.Location!.PathAndQuery);
        Assert.StartsWith("/Account/AccessDenied", (await reader.GetAsync("/Reports/ViewReport?report=WithdrawnReport&name=x")).Headers.Location!.PathAndQuery);

        // Ordered by a column, ascending (1) and descending (2).
        await admin.GetAsync($"/Reports/ViewReport?report={LoginAudit}&name=x");
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        // Collects the local part of each e-mail in row order, for example admin,reader.
        string Users(string html) => string.Join(",", System.Text.RegularExpressions.Regex.Matches(html, @"<td>(\w+)@acme.test").Select(m => m.Groups[1].Value));
        // Both users signed in today, so sorting by Name gives admin then reader ascending and the
        // reverse descending.
        Assert.Equal("admin,reader", Users(await admin.GetStringAsync($"/Reports/HtmlReport?FromDate={today}&ToDate={today}&orderProperty=Name&orderType=1")));
        Assert.Equal("reader,admin", Users(await admin.GetStringAsync($"/Reports/HtmlReport?FromDate={today}&ToDate={today}&orderProperty=Name&orderType=2")));
        // A row whose column is empty sorts before the others.
        var rows = new[] { "b", null, "a", "c" }.Select(n => new Peach.Core.Views.Reports.LoginAuditReportModel { Name = n! }).ToList();
        // With true, the list sorts ascending, and the null Name comes first.
        Assert.Equal(new[] { null, "a", "b", "c" }, Peach.Core.Controllers.ListSortExtensions.SortList(rows, "Name", true).Select(r => r.Name));
    }
}
