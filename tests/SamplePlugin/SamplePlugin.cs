/*
 * A sample plugin that supplies one of each extension the portal loads: a named plugin, an
 * authorized MVC controller, a menu entry, an extra sign-in claim, a banner KPI, and a report read
 * from the core database context. The claims provider adds a SamplePlugin claim holding the user's
 * e-mail, and SampleController reads that claim back in its greeting.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Peach.Core.DatabaseContext;
using Peach.Core.Interfaces;
using Peach.Core.Models.Auth;
using Peach.Core.Models.Navigation;
using Peach.Core.Shared;
using Peach.Dashboard.KPI.Core;
using PeachReporting.Core;

namespace SamplePlugin;

public class Plugin : IPlugin
{
    public string Name => "Sample plugin";
}

[Authorize]
public class SampleController : Controller
{
    /// <summary>
    /// If the claim is absent, the interpolation prints nothing after the comma.
    /// </summary>
    public IActionResult Index() => Content($"Hello from the sample plugin, {User.FindFirst("SamplePlugin")?.Value}");
}

public class SampleMenuProvider : IMenuProvider
{
    public Task<List<MenuItem>> GetMenuItemsAsync(ClaimsPrincipal user) =>
        Task.FromResult(new List<MenuItem> { new() { Title = "Sample", Url = "~/Sample", Icon = "fa-star", Order = 100 } });
}

public class SampleClaimsProvider : IClaimsAdditionProvider
{
    public Task<IEnumerable<Claim>> GetClaimsAsync(ApplicationUser user) =>
        Task.FromResult<IEnumerable<Claim>>(new[] { new Claim("SamplePlugin", user.Email!) });
}

public class SampleKpi : KPIData
{
    public SampleKpi() => KpiType = KpiTypes.Banner;

    /// <summary>
    /// The banner's data is a single label and value pair.
    /// </summary>
    public override object GetData() => new[] { KeyValuePair.Create("Sample", "42") };
}

/// <summary>A report whose view, SampleReport.cshtml, ships inside this assembly.</summary>
public class SampleReport : ReportData
{
    private readonly IPeachCoreDBContext _context;

    /// <summary>
    /// The context is supplied through the constructor, and ReportName matches the name of the
    /// report's view.
    /// </summary>
    public SampleReport(IPeachCoreDBContext context)
    {
        _context = context;
        ReportName = "SampleReport";
        ReportTitle = "Sample companies";
        GroupName = "Sample";
    }

    /// <summary>
    /// Every company is loaded at once, with no filter.
    /// </summary>
    public override object GetData() => _context.Companies.ToList();
    /// <summary>
    /// This report defines no fields, so each lookup by field name returns null.
    /// </summary>
    public override dynamic GetDefaultData(string FieldName) => null!;
    public override IEnumerable<SelectListItem> GetDropwdownData(string FieldName) => null!;
    public override dynamic GetDynamicData(string FieldName, string value) => null!;
    public override string GetTextFromValue(string FieldName) => null!;
}
