/*
 * Finds report classes in the loaded assemblies, checks whether the current user may open them,
 * runs them with filters taken from the query string, and returns the results as HTML views, an
 * .xlsx workbook or a PDF. The first constructor to find the shared list empty fills it and writes
 * each report's embedded Razor view into Views/Reports. ViewReport, ViewPDF, PDFLink or PDFFile
 * must run first, because they put the report key into session. GetCSV, HtmlReport, DisplayReport,
 * GetPDF and GetDynamicData read that key back. They pass it through GetReport, which checks
 * access and creates a fresh report instance. _processData then binds the query values onto that
 * instance through SetFilter and fetches the rows, and the export actions render the view to a
 * string with ViewToString and pass it to the spreadsheet builder or RenderPdf.
 */
using Peach.Core.Auth;
using Peach.Core;
using Peach.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using HtmlAgilityPack;
using OfficeOpenXml;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;

namespace Peach.Core.Controllers;

/// <summary>
/// Every action here also requires the ViewReports permission; per-report rights are checked
/// separately in AllowedReports.
/// </summary>
[HasPermission(CorePermissions.ViewReports)]
public class ReportsController : Controller
{

    /// <summary>
    /// Shared by every controller instance and request. Each entry pairs a report instance with its
    /// type, and AssemblyName is the key that the actions look reports up by.
    /// </summary>
    public static List<PeachReporting.Core.Report> Reports = new List<PeachReporting.Core.Report>();
    /// <summary>
    /// Serialises the one-time fill in the constructor, so two first requests cannot both scan and
    /// write views.
    /// </summary>
    private static readonly object ReportsLock = new object();

    private readonly IWebHostEnvironment _webHostEnvironment;
    private IRazorViewEngine _viewEngine;
    private ITempDataProvider _tempDataProvider;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Passed to ActivatorUtilities so report classes and access providers get their constructor
    /// dependencies, and used as RequestServices of the detached context that views are rendered
    /// in.
    /// </summary>
    private IServiceProvider _serviceProvider;
    private readonly IHttpContextAccessor httpContextAccessor;

    /// <summary>
    /// ASP.NET Core creates a controller per request, so this runs on every request; only the call
    /// that finds Reports empty does the scan, the exclusion step and the view copying.
    /// </summary>
    public ReportsController(IWebHostEnvironment webHostEnvironment, IRazorViewEngine viewEngine, ITempDataProvider tempDataProvider, IConfiguration configuration, IServiceProvider serviceProvider, IHttpContextAccessor httpContextAccessor)
    {
        _webHostEnvironment = webHostEnvironment;
        _viewEngine = viewEngine;
        _tempDataProvider = tempDataProvider;
        _configuration = configuration;
        _serviceProvider = serviceProvider;
        // One constructor at a time fills the shared list and writes the report views.
        lock (ReportsLock)
        if (!Reports.Any())
        {
            Reports = new List<PeachReporting.Core.Report>();
            // find and load report list from loaded assemblies as these wont be knwon at compile time
            List<Type> tempReports = new List<Type>();

            // Only assemblies already loaded at this moment are scanned; the list is not rebuilt
            // later unless it is empty.
            foreach (var item in AppDomain.CurrentDomain.GetAssemblies())
            {
                // GetTypes throws when some types of an assembly cannot be loaded; such an
                // assembly is then skipped entirely and adds no reports.
                try
                {
                    // Only concrete classes are kept, because each one must be instantiated below.
                    var types = item.GetTypes().Where(x => typeof(PeachReporting.Core.ReportData).IsAssignableFrom(x) && x.IsInterface == false && x.IsAbstract == false).ToList();
                    if (types.Any())
                    {
                        tempReports.AddRange(types);
                    }
                }
                catch (Exception ex)
                {
                }
            }
            var excludeManifestPath = _webHostEnvironment.ContentRootPath + "/ExcludedReports.txt";

            // find if we have an exclusion file.
            if (System.IO.File.Exists(excludeManifestPath))
            {
                // Each line must equal a type's full name exactly, case-sensitive and untrimmed. A
                // line that matches nothing yields null, and removing null leaves the list
                // unchanged.
                var excludedReports = System.IO.File.ReadAllLines(excludeManifestPath);
                for (int i = 0; i < excludedReports.Length; i++)
                {
                    var excludedName = excludedReports[i];
                    var item = tempReports.FirstOrDefault(x => x.FullName == excludedName);
                    tempReports.Remove(item);
                }
            }

            foreach (var item in tempReports)
            {
                // This instance supplies the metadata stored in Report; GetReport builds a new
                // instance per request, so filter values set later never land on it.
                var report = (PeachReporting.Core.ReportData)ActivatorUtilities.CreateInstance(_serviceProvider, item);
                Reports.Add(new PeachReporting.Core.Report(report, item));
                // Now we find the view from the NuGet Package

                var viewname = report.ReportName + ".cshtml";

                // Because Contains is used, any resource whose name includes "<ReportName>.cshtml"
                // matches, and the first one in manifest order wins.
                var viewResource = report.GetType().Assembly.GetManifestResourceNames().FirstOrDefault(x => x.Contains(viewname));
                if (viewResource != null)
                {
                    using var viewReader = new System.IO.StreamReader(report.GetType().Assembly.GetManifestResourceStream(viewResource));
                    var viewBody = viewReader.ReadToEnd();
                    // The view is written to disk so the Razor engine can resolve it as
                    // "Reports/<ReportName>". The file is overwritten on each fill, and the
                    // Views/Reports folder must already exist.
                    System.IO.File.WriteAllText(_webHostEnvironment.ContentRootPath + "/Views/Reports/" + viewname, viewBody);
                }
            }
        }
        this.httpContextAccessor = httpContextAccessor;
    }
    /// <summary>
    /// Views rendered through this context see a new, empty request with no route values, session
    /// or signed-in user; they get only what ViewToString passes in.
    /// </summary>
    private ActionContext GetActionContext()
    {
        var context = new DefaultHttpContext { RequestServices = _serviceProvider };
        return new ActionContext(context, new RouteData(), new ActionDescriptor());
    }
    /// <summary>
    /// Returns the path the engine resolved for the name, not rendered text.
    /// </summary>
    protected string PartialViewToString(string partialViewName, object model = null)
    {
        var actionContext = GetActionContext();
        var viewEngineResult = _viewEngine.FindView(actionContext, partialViewName, false);
        return viewEngineResult.View.Path;
    }
    /// <summary>
    /// Renders a view synchronously into a string and returns it. The export actions use this to
    /// get HTML they can parse or print. An unresolved view name throws instead of returning null.
    /// </summary>
    protected string? ViewToString(string viewName, object? model = null, bool isPdf = false)
    {
        ActionContext context = GetActionContext();
        ViewEngineResult viewEngineResult = _viewEngine.FindView(context, viewName, isMainPage: true);

        if (!viewEngineResult.Success)
        {
            throw new InvalidOperationException($"Couldn't find view '{viewName}'");
        }

        using (var stringWriter = new StringWriter())
        {
            // The dynamic model type lets any report row sequence or header model be passed.
            var viewData = new ViewDataDictionary<dynamic>(new EmptyModelMetadataProvider(), new ModelStateDictionary())
            {
                Model = model
            };

            // Views read IsPdf to switch to export layout. The report bodies for the spreadsheet
            // and the PDF pass true, and the PDF header view gets false.
            viewData["IsPdf"] = isPdf;

            var viewContext = new ViewContext(
                context,
                viewEngineResult.View,
                viewData,
                new TempDataDictionary(
                    context.HttpContext,
                    _tempDataProvider),
                stringWriter,
                new HtmlHelperOptions());

            // Blocks until rendering finishes, because the writer's contents are only complete
            // after that.
            viewEngineResult.View
                .RenderAsync(viewContext)
                .GetAwaiter()
                .GetResult();

            return stringWriter.ToString();
        }
    }

    /// <summary>
    /// Lists the allowed reports by Title, leaving out those with ShowInReportList false. A hidden
    /// report can still be opened by its key through ViewReport, since GetReport checks only
    /// access.
    /// </summary>
    public ActionResult Index()
    {
        return View(AllowedReports().OrderBy(x => x.Title).Where(x => x.ShowInReportList).ToList());
    }

    /// <summary>
    /// Rescans all assemblies on every call, including each GetReport. It first keeps the reports
    /// whose rights the user holds, then passes the array through each access provider in the order
    /// found. Each provider receives the previous one's result, so the final array is the chain's
    /// output. With no providers, the rights check alone decides.
    /// </summary>
    private PeachReporting.Core.Report[] AllowedReports()
    {
        List<Type> accessProviderTypes = new List<Type>();

        foreach (var item in AppDomain.CurrentDomain.GetAssemblies())
        {
            try
            {
                var providers = item.GetTypes().Where(x => typeof(Peach.Reporting.Framework.Models.IReportAccessProvider).IsAssignableFrom(x) && x.IsInterface == false && x.IsAbstract == false).ToList();
                if (providers.Any())
                {
                    accessProviderTypes.AddRange(providers);
                }
            }
            catch (Exception ex)
            {
            }
        }

        var allowedReports = Reports.Where(HoldsRights).ToArray();

        foreach (var item in accessProviderTypes)
        {
            var provider = (Peach.Reporting.Framework.Models.IReportAccessProvider)ActivatorUtilities.CreateInstance(_serviceProvider, item);
            allowedReports = provider.Validate(allowedReports);
        }

        return allowedReports;
    }

    /// <summary>
    /// A report with no rights, or whose rights all turn into empty text, is open to everyone.
    /// Otherwise each right becomes its enum description, or its ToString for a non-enum. The user
    /// needs a "Permission" claim matching any one of them: rights [A, B] with a claim B pass.
    /// </summary>
    private bool HoldsRights(PeachReporting.Core.Report report)
    {
        if (report.Rights == null || report.Rights.Count == 0)
        {
            return true;
        }
        var required = report.Rights.Select(r => (r as Enum)?.GetDescription() ?? r?.ToString()).Where(r => !string.IsNullOrEmpty(r)).ToList();

        if (required.Count == 0)
        {
            return true;
        }
        return User.HasClaim(c => c.Type == "Permission" && required.Contains(c.Value));
    }

    /// <summary>
    /// Carries a denial out of GetReport so that OnActionExecuted can turn it into a response.
    /// </summary>
    private class ReportAccessDeniedException : Exception
    {
        public ReportAccessDeniedException() { }
    }

    /// <summary>
    /// Runs after each action. A denial thrown anywhere in the action becomes a ForbidResult
    /// instead of an error, and other exceptions pass through unchanged.
    /// </summary>
    public override void OnActionExecuted(Microsoft.AspNetCore.Mvc.Filters.ActionExecutedContext context)
    {
        if (context.Exception is ReportAccessDeniedException)
        {
            context.ExceptionHandled = true;
            context.Result = Forbid();
        }
        base.OnActionExecuted(context);
    }

    /// <summary>
    /// report is matched against Report.AssemblyName, and name is only shown by the view. Storing
    /// the key in session is what lets the later data and export calls find this report.
    /// </summary>
    public ActionResult ViewReport(string report, string name)
    {
        httpContextAccessor.HttpContext.Session.SetString("ReportDataType", report);
        // We need to setup the datasets
        ViewBag.ReportName = name;
        // GetReport returns null for an unknown key, so the container then holds null data.
        var modclass = GetReport(report);
        ViewBag.Type = new PeachReporting.Core.ReportDataContainer { Data = modclass };

        // Clear out any stored filter values
        httpContextAccessor.HttpContext.Session.SetString("ReportFilters", JsonConvert.SerializeObject(new Dictionary<string, string>()));

        return View();
    }

    /// <summary>
    /// Returns a new instance for each call, so filters applied to one request's object never
    /// affect another. An unknown or null key gives null; a known key the user may not open throws
    /// ReportAccessDeniedException.
    /// </summary>
    private PeachReporting.Core.ReportData GetReport(string assemblyName)
    {
        var report = Reports.FirstOrDefault(x => x.AssemblyName == assemblyName);
        if (report != null)
        {
            // lets just check they have rights to view it. Just because the urk is known, doesnt mean they should have access.
            if (!AllowedReports().Any(x => x.AssemblyName == report.AssemblyName))
            {
                throw new ReportAccessDeniedException();
            }
            return (PeachReporting.Core.ReportData)ActivatorUtilities.CreateInstance(_serviceProvider, report.type);
        }
        return null;
    }

    /// <summary>
    /// Filters add up across calls: setting Region=3 and then Branch=7 leaves both stored, and both
    /// are applied before the lookup. A repeated field overwrites its earlier value. Stored values
    /// containing commas are split into several values.
    /// </summary>
    [HttpGetAttribute]
    public JsonResult GetDynamicData(string FieldName, string Value)
    {
        // Get the Filters from Session as they need to combine.
        var Filters = JsonConvert.DeserializeObject<Dictionary<string, string>>(httpContextAccessor.HttpContext.Session.GetString("ReportFilters") ?? "{}");

        Filters[FieldName] = Value;
        httpContextAccessor.HttpContext.Session.SetString("ReportFilters", JsonConvert.SerializeObject(Filters));

        var assemblyName = HttpContext.Session.GetString("ReportDataType");
        var report = GetReport(assemblyName);

        var properties = report.GetType().GetProperties();
        foreach (var item in properties.ToArray())
        {
            if (Filters.ContainsKey(item.Name))
            {
                // Only the side effect matters here; the summary text SetFilter returns is thrown
                // away.
                _ = SetFilter(item, ref report, new(Filters[item.Name].Split(',')));
            }
        }


        // The report instance receives every stored filter before it answers for the requested
        // field.
        return Json(report.GetDynamicData(FieldName, Value));
    }

    /// <summary>
    /// Renders the PDF header view from a model bound from the query string, which is how
    /// DisplayReport's generated URL passes the title and filters.
    /// </summary>
    [HttpGetAttribute]
    public ActionResult ReportHeader(PeachReporting.Core.ReportHeaderModel model)
    {
        return View(model);
    }

    /// <summary>
    /// Builds an .xlsx workbook, not CSV text. The report title goes in A1, merged across A1:C1 at
    /// size 16, and "Filters" goes in G1 with each filter text below it in column G. A thin top
    /// border runs across A to G on the next row, then each table starts after one blank row. With
    /// two filters: G2 and G3, border on row 4, first table at row 6. With none: border on row 2,
    /// table at row 4.
    /// </summary>
    [HttpGetAttribute]
    public ActionResult GetCSV()
    {
        // Set the response headers for an Excel file
        Response.Headers.Add("Content-type", "application/vnd.ms-excel");
        var modclass = _processData(Request, out PeachReporting.Core.ReportData report, out List<string> Filters);
        // The report is rendered as HTML in export mode so its tables can be read back cell by
        // cell.
        var ReportInnerHtml = ViewToString("Reports/" + report.ReportName, modclass, true);
        // Parse the HTML using HtmlAgilityPack
        var htmlDoc = new HtmlDocument();
        htmlDoc.LoadHtml(ReportInnerHtml);

        using var ExcelReport = new ExcelPackage();

        int startRow = 2;

        // Create a worksheet and start adding elements to it
        var Worksheet = ExcelReport.Workbook.Worksheets.Add("Page 1");
        Worksheet.Cells[1, 1].Value = report.ReportTitle;
        using (ExcelRange r = Worksheet.Cells["A1:C1"]) { r.Merge = true; }
        Worksheet.Cells[1, 1].Style.Font.Size = 16;
        Worksheet.Cells[1, 7].Value = "Filters";
        foreach (var item in Filters)
        {
            Worksheet.Cells[startRow, 7].Value = item;
            startRow++;
        }
        for (int i = 1; i <= 7; i++)
        {
            Worksheet.Cells[startRow, i].Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
        }

        startRow++;
        // Process tables
        var tables = htmlDoc.DocumentNode.Descendants("table").ToList();
        if (tables.Any())
        {
            foreach (var table in tables)
            {
                startRow++;
                // Rows are taken only from thead, tbody and tfoot. HtmlAgilityPack adds no implied
                // tbody, so tr elements placed directly under table are not written. Whitespace
                // text nodes between rows and cells are skipped.
                foreach (var tr in table.ChildNodes.Where(x => x.Name == "thead" || x.Name == "tbody" || x.Name == "tfoot").SelectMany(x => x.ChildNodes.Where(y => y.Name != "#text")))
                {
                    var headerCells = tr.ChildNodes.Where(x => x.Name != "#text").ToArray();
                    int headeroffset = 0;
                    // Assign values to cells
                    for (int j = 0; j < headerCells.Length; j++)
                    {
                        // Example: cells [A colspan=3, B] put A in column 1, raise the offset to
                        // 2, and put B in column 1+1+2=4. A colspan that is not an integer makes
                        // int.Parse throw.
                        var headerAtt = headerCells[j].Attributes["colspan"];
                        // Entities are decoded and CRLF pairs removed, so a cell's text lands on
                        // one line.
                        var text = WebUtility.HtmlDecode(headerCells[j].InnerText).Replace("\r\n", "").Trim();
                        Worksheet.Cells[startRow, 1 + j + headeroffset].Value = text;
                        // Header and footer rows are bold and have a top border, which separates
                        // them from body rows.
                        if (tr.ParentNode.Name == "thead" || tr.ParentNode.Name == "tfoot")
                        {
                            Worksheet.Cells[startRow, 1 + j + headeroffset].Style.Font.Bold = true;
                            Worksheet.Cells[startRow, 1 + j + headeroffset].Style.Border.Top.Style = OfficeOpenXml.Style.ExcelBorderStyle.Thin;

                        }
                        // A spanning cell moves the cells after it, not itself.
                        if (headerAtt != null)
                        {
                            headeroffset = headeroffset + (int.Parse(headerAtt.Value) - 1);
                        }
                    }
                    startRow++;
                }
            }
        }
        else
        {
            // Without any table, each non-blank text node outside script and style goes into its
            // own row in column A. Texts of one character or fewer after trimming are skipped.
            foreach (var item in htmlDoc.DocumentNode.Descendants().Where(y => y.NodeType == HtmlNodeType.Text && !String.IsNullOrWhiteSpace(y.InnerText)))
            {
                bool excludeParent = false;
                var parent = item.ParentNode;
                while (parent != null)
                {
                    if (parent.Name == "script" || parent.Name == "style")
                    {
                        excludeParent = true;
                        break;
                    }
                    parent = parent.ParentNode;
                }
                if (!excludeParent)
                {
                    var text = WebUtility.HtmlDecode(item.InnerText).Trim();
                    if (text.Length > 1)
                    {
                        Worksheet.Cells[startRow, 1].Value = text;
                        startRow++;
                    }
                }
            }
        }
        // Adjust the dimensions of the excel table
        Worksheet.Cells[Worksheet.Dimension.Address].AutoFitColumns();


        // Spaces are removed from the download name, so "Sales Report" becomes SalesReport.xlsx.
        var ms = new MemoryStream();
        ExcelReport.SaveAs(ms);
        // Return Excel file.
        return File(ms.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", report.ReportTitle.Replace(" ", "") + ".xlsx");
    }

    /// <summary>
    /// The report is chosen by the session key, not by ReportName, and the partial view renders
    /// without a layout.
    /// </summary>
    [HttpGetAttribute]
    public async Task<ActionResult> HtmlReport(string ReportName)
    {
        dynamic modclass = _processData(Request, out PeachReporting.Core.ReportData report, out List<string> Filters);
        return PartialView(report.ReportName, modclass);
    }

    /// <summary>
    /// Builds a --header-html argument that points at ReportHeader on the loopback address, using
    /// the same scheme and port, with the title and filters JSON in the query. It prints that
    /// argument to the console, marks the response inline as report.pdf, and returns the full
    /// report view.
    /// </summary>
    [HttpGetAttribute]
    public async Task<ActionResult> DisplayReport(string ReportName)
    {
        dynamic modclass = _processData(Request, out PeachReporting.Core.ReportData report, out List<string> Filters);
        PeachReporting.Core.ReportHeaderModel headerModel = new PeachReporting.Core.ReportHeaderModel
        {
            ReportName = report.ReportTitle,
            FilterData = JsonConvert.SerializeObject(Filters)
        };
        string paramsheader = "";
        // Port is null when the request host gave none, so the URL then relies on the scheme's
        // default port.
        if (Request.Host.Port == null)
        {
            paramsheader = "--header-html \"" + Request.Scheme + "://127.0.0.1" + Url.Action("ReportHeader", headerModel) + "\"";
        }
        else
        {
            paramsheader = "--header-html \"" + Request.Scheme + "://127.0.0.1:" + Request.Host.Port + Url.Action("ReportHeader", headerModel) + "\"";
        }

        System.Console.WriteLine(paramsheader);
        Response.Headers.Add("Content-Disposition", "inline; filename=report.pdf");
        return View(report.ReportName, modclass);
    }

    /// <summary>
    /// Sets the session key from ReportName itself, so it works without a prior ViewReport. It
    /// renders header and body to HTML, prints them to PDF, and saves the file under the web root
    /// in ReportSaveLocation. It returns the path relative to the web root, which can serve as a
    /// link.
    /// </summary>
    [HttpGetAttribute]
    public async Task<string> PDFLink(string ReportName)
    {
        httpContextAccessor.HttpContext.Session.SetString("ReportDataType", ReportName);
        dynamic modclass = _processData(Request, out PeachReporting.Core.ReportData report, out List<string> Filters);
        var model = new PeachReporting.Core.ReportHeaderModel
        {
            ReportName = report.ReportTitle,
            FilterData = JsonConvert.SerializeObject(Filters.ToArray())
        };
        string? headerHtml = ViewToString("Reports/ReportHeader", model);

        // Spans with classes pageNumber and totalPages are filled in by the browser's PDF
        // header/footer printing.
        string footerHtml = $"<div style=\"font-size:10px; width:100%; text-align:center;\">" +
                  $"Page <span class='pageNumber'></span> of <span class='totalPages'></span>" +
                  $"</div>";

        ViewData["IsPdf"] = true;
        string? bodyHtml = ViewToString("Reports/" + report.ReportName, modclass, true);

        var pdfBytes = await RenderPdf(bodyHtml, headerHtml, footerHtml, report._Orientation);

        // Unique temp file path
        var fileName = Guid.NewGuid().ToString() + ".pdf";
        var path = "/" + fileName;
        var saveLocation = _webHostEnvironment.WebRootPath + ReportViewHelper.ReportSaveLocation + path;

        // Ensure folder exists
        var directory = Path.GetDirectoryName(saveLocation);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Save to file
        await System.IO.File.WriteAllBytesAsync(saveLocation, pdfBytes);

        // Return relative path for use in temporal storage or linking externally
        return ReportViewHelper.ReportSaveLocation + path;
    }

    /// <summary>
    /// Same steps as PDFLink, but the bytes are sent back as a download named by the report title,
    /// with spaces kept.
    /// </summary>
    public async Task<FileContentResult> PDFFile(string ReportName)
    {
        httpContextAccessor.HttpContext.Session.SetString("ReportDataType", ReportName);
        dynamic? modclass = _processData(Request, out PeachReporting.Core.ReportData report, out List<string> Filters);
        var model = new PeachReporting.Core.ReportHeaderModel
        {
            ReportName = report.ReportTitle,
            FilterData = JsonConvert.SerializeObject(Filters.ToArray())
        };
        string? headerHtml = ViewToString("Reports/ReportHeader", model);

        string footerHtml = $"<div style=\"font-size:10px; width:100%; text-align:center;\">" +
                  $"Page <span class='pageNumber'></span> of <span class='totalPages'></span>" +
                  $"</div>";

        ViewData["IsPdf"] = true;
        string? bodyHtml = ViewToString("Reports/" + report.ReportName, modclass, true);

        var pdfBytes = await RenderPdf(bodyHtml, headerHtml, footerHtml, report._Orientation);


        return File(pdfBytes, "application/pdf", report.ReportTitle + ".pdf");
    }

    /// <summary>
    /// Puts the report key into session first, because GetPDF reads the report only from there.
    /// </summary>
    [HttpGetAttribute]
    public async Task<ActionResult> ViewPDF(string reportName)
    {
        httpContextAccessor.HttpContext.Session.SetString("ReportDataType", reportName);
        return await GetPDF();
    }

    /// <summary>
    /// Needs the session key set beforehand. Unlike the other PDF actions, its header also carries
    /// the user's company id and its footer a generation time. No download name is given, so the
    /// PDF is returned without an attachment name.
    /// </summary>
    [HttpGetAttribute]
    public async Task<ActionResult> GetPDF()
    {

        dynamic modclass = _processData(Request, out PeachReporting.Core.ReportData report, out List<string> Filters);

        var model = new PeachReporting.Core.ReportHeaderModel
        {
            ReportName = report.ReportTitle,
            FilterData = JsonConvert.SerializeObject(Filters.ToArray()),
            CompanyId = UserAuthExtentions.CompanyID(this.User).ToString()
        };
        string? headerHtml = ViewToString("Reports/ReportHeader", model);

        // DateTime.Now is the server's local time, written as year-month-day hours:minutes.
        string footerHtml = $"<div style=\"font-size:10px; width:100%; text-align:center;\">" +
                  $"Generated on: {DateTime.Now:yyyy-MM-dd HH:mm} | Page <span class='pageNumber'></span> of <span class='totalPages'></span>" +
                  $"</div>";

        ViewData["IsPdf"] = true;
        string? bodyHtml = ViewToString("Reports/" + report.ReportName, modclass, true);

        var pdfBytes = await RenderPdf(bodyHtml, headerHtml, footerHtml, report._Orientation);

        return File(pdfBytes, "application/pdf");
    }

    /// <summary>
    /// If "chromepath" is configured, it is used as the WebSocket endpoint of a running browser to
    /// connect to. Otherwise the browser build that PuppeteerSharp expects is fetched and launched
    /// headless with the sandbox flags disabled. The body is loaded and waits for the load event,
    /// then printed on A4 with backgrounds, in landscape when the report asks for it. The 120px top
    /// and 40px bottom margins leave room for the header and footer templates.
    /// </summary>
    private async Task<byte[]> RenderPdf(string bodyHtml, string headerHtml, string footerHtml, PeachReporting.Core.ReportOrientation orientation)
    {
        PuppeteerSharp.IBrowser? browser = null;
        var chromepath = _configuration["chromepath"];

        if (chromepath != null)
        {
            System.Console.WriteLine($"Connecting to existing Chrome instance at: {chromepath}");
            browser = await PuppeteerSharp.Puppeteer.ConnectAsync(new PuppeteerSharp.ConnectOptions
            {
                BrowserWSEndpoint = chromepath
            });
        }
        else
        {
            System.Console.WriteLine("No Chrome path configured. Launching new headless Chrome instance.");
            await new PuppeteerSharp.BrowserFetcher().DownloadAsync();
            browser = await PuppeteerSharp.Puppeteer.LaunchAsync(new PuppeteerSharp.LaunchOptions
            {
                Headless = true,
                Args = new[] { "--no-sandbox", "--disable-setuid-sandbox" }
            });
        }
        // A connected remote Chrome is shared, so it is only disconnected; a launched one is closed.
        try
        {


            // The page is disposed when the try block ends, before the browser is released in
            // finally.
            using var page = await browser.NewPageAsync();

            await page.SetContentAsync(bodyHtml, new PuppeteerSharp.SetContentOptions
            {
                WaitUntil = [PuppeteerSharp.WaitUntilNavigation.Load]
            });

            return await page.PdfDataAsync(new PuppeteerSharp.PdfOptions
            {
                Format = PuppeteerSharp.Media.PaperFormat.A4,
                PrintBackground = true,
                Landscape = orientation == PeachReporting.Core.ReportOrientation.Landscape,
                DisplayHeaderFooter = true,
                HeaderTemplate = headerHtml,
                FooterTemplate = footerHtml,
                MarginOptions = new PuppeteerSharp.Media.MarginOptions
                {
                    Top = "120px",
                    Bottom = "40px",
                    Left = "10mm",
                    Right = "10mm"
                }
            });
        }
        finally
        {
            if (chromepath != null)
            {
                browser.Disconnect();
            }
            else
            {
                browser.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns a plain view with no model.
    /// </summary>
    [HttpGetAttribute]
    public ActionResult Loading()
    {
        return View();
    }

    /// <summary>
    /// Converts the string values to the property's type, sets the property on report, and returns
    /// " : &lt;text&gt;" for the filter summary, or "" when there is nothing to show. Each property
    /// type has its own branch, checked in order; a Dropdown array property comes first.
    /// </summary>
    private string SetFilter(PropertyInfo item, ref PeachReporting.Core.ReportData report, StringValues val)
    {
        if ((item.GetCustomAttributes(typeof(PeachReporting.Core.DropdownAttribute), false).OfType<PeachReporting.Core.DropdownAttribute>().FirstOrDefault() != null) && item.PropertyType.ToString().Contains("[]"))
        {
            // Each value is parsed as an invariant decimal and truncated to int, so "2.7,5"
            // becomes [2, 5].
            var intArray = val.Select(s => (int)decimal.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            item.SetValue(report, intArray);
            var text = report.GetTextFromValue(item.Name);
            if (!string.IsNullOrEmpty(text))
            {
                return " : " + text;
            }
        }
        else
        {
            if (item.PropertyType == typeof(DateTime))
            {
                // DateTime.Parse uses the current culture. In the output format, "/" is also
                // replaced by the current culture's date separator.
                item.SetValue(report, DateTime.Parse(val.FirstOrDefault()));
                return " : " + ((DateTime)item.GetValue(report, null)).ToString("yyyy/MM/dd");
            }
            if ((item.PropertyType == typeof(int?)) || (item.PropertyType == typeof(int)) || (item.PropertyType == typeof(long)))
            {
                // Parsed as a decimal, then Convert.ChangeType rounds to the nearest whole number
                // with ties to even: "2.5" becomes 2, "3.5" becomes 4, and "2.7" becomes 3, unlike
                // the truncating array branch. Values beyond the target range throw
                // OverflowException.
                decimal number = decimal.Parse(val.FirstOrDefault(), CultureInfo.InvariantCulture);
                item.SetValue(report, Convert.ChangeType(number, item.PropertyType == typeof(int?) ? typeof(int) : item.PropertyType));
                if ((item.GetCustomAttributes(typeof(PeachReporting.Core.DropdownAttribute), false).OfType<PeachReporting.Core.DropdownAttribute>().FirstOrDefault() != null))
                {
                    return " : " + report.GetTextFromValue(item.Name);
                }
                else
                {
                    return " : " + item.GetValue(report, null)?.ToString();
                }
            }
            if (item.PropertyType == typeof(string))
            {
                // Only the first value is kept, so a value already split on commas keeps just its
                // first part.
                item.SetValue(report, val.FirstOrDefault());
                if ((item.GetCustomAttributes(typeof(PeachReporting.Core.DropdownAttribute), false).OfType<PeachReporting.Core.DropdownAttribute>().FirstOrDefault() != null))
                {
                    return " : " + report.GetTextFromValue(item.Name);
                }
                else
                {
                    return " : " + item.GetValue(report, null)?.ToString();
                }
            }
            if ((item.PropertyType == typeof(Guid)) || (item.PropertyType == typeof(Guid?)))
            {
                item.SetValue(report, Guid.Parse(val.FirstOrDefault()));
                return " : " + item.GetValue(report, null)?.ToString();
            }
            if ((item.PropertyType == typeof(decimal)) || (item.PropertyType == typeof(decimal?)))
            {
                item.SetValue(report, decimal.Parse(val.FirstOrDefault(), CultureInfo.InvariantCulture));
                return " : " + item.GetValue(report, null)?.ToString();
            }
            if ((item.PropertyType == typeof(double)) || (item.PropertyType == typeof(double?)))
            {
                item.SetValue(report, double.Parse(val.FirstOrDefault(), CultureInfo.InvariantCulture));
                return " : " + item.GetValue(report, null)?.ToString();
            }
            // The flag is true only for "on", the value an HTML checkbox posts, and false for any
            // other text. This branch returns "", so checkboxes add no summary text.
            if (item.PropertyType == typeof(bool))
            {
                item.SetValue(report, val.FirstOrDefault() == "on");
            }
            else
            {
                // Other types (nullable dates and longs, enums) are converted from the text.
                item.SetValue(report, item.PropertyType.IsAssignableFrom(typeof(string)) ? val.FirstOrDefault() : System.ComponentModel.TypeDescriptor.GetConverter(item.PropertyType).ConvertFromInvariantString(val.FirstOrDefault()));
                return " : " + item.GetValue(report, null)?.ToString();
            }
        }
        return "";
    }


    /// <summary>
    /// Builds the report from the session key and binds each public property from the query
    /// parameter of the same name. Only properties with a DisplayName attribute add "DisplayName :
    /// text" to Filters. It then calls GetData, optionally sorts, and returns the rows cast to
    /// their element type. It also sets ReportName and IsPdf in the controller's ViewData for views
    /// returned with View or PartialView.
    /// </summary>
    private dynamic _processData(HttpRequest Request, out PeachReporting.Core.ReportData report, out List<string> Filters)
    {
        var orderProperty = Request.Query["orderProperty"].FirstOrDefault();
        var orderType = Request.Query["orderType"].FirstOrDefault();

        var assemblyName = httpContextAccessor.HttpContext.Session.GetString("ReportDataType");
        report = GetReport(assemblyName);

        Filters = new List<string>();

        var properties = report.GetType().GetProperties();
        foreach (PropertyInfo item in properties.ToArray())
        {
            var fill = Request.Query[item.Name];
            #nullable enable
            var DisplayName = item.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false).OfType<System.ComponentModel.DisplayNameAttribute>().FirstOrDefault()?.DisplayName;
            #nullable disable
            // A missing, empty or "0" value leaves the property at the report's own default, so
            // zero cannot be applied as a filter through the query.
            if ((fill.FirstOrDefault() != null) && (fill.FirstOrDefault() != "") && (fill.FirstOrDefault() != "0"))
            {
                if (fill.FirstOrDefault().Contains(','))
                {
                    // A single value such as "4,9" becomes two values, which array dropdowns need.
                    fill = new(fill.FirstOrDefault().Split(','));
                }

                var filterText = SetFilter(item, ref report, fill);
                if (!string.IsNullOrEmpty(DisplayName))
                {
                    Filters.Add(DisplayName + filterText);
                }
            }
        }

        dynamic items = report.GetData();

        var type = items.GetType();
        IEnumerable<dynamic> itemAsEnum = items;
        if ((orderProperty != null) && (orderProperty != "-1"))
        {
            // 1 = Asc , 2 = Desc
            switch (orderType)
            {
                // Any order type other than "1" or "2", including none, keeps the order GetData
                // returned.
                case "-1":
                    break;
                case "1":
                    items = ListSortExtensions.SortList(itemAsEnum.ToList(), orderProperty, true);
                    break;
                case "2":
                    items = ListSortExtensions.SortList(itemAsEnum.ToList(), orderProperty, false);
                    break;
            }
        }

        // The element type comes from the runtime type GetData returned, before sorting. For
        // example, a List<SaleRow> gives SaleRow, and GetData must return a generic type for this
        // index to exist.
        var rowType = type.GetGenericArguments()[0]; // Use this when its not a list we are getting back.
        // Enumerable has a single Cast method, so it can be found by name. Casting through
        // reflection gives views an IEnumerable of the real row type, known only at runtime.
        items = typeof(Enumerable).GetMethod("Cast").MakeGenericMethod(rowType).Invoke(null, new object[] { items });
        ViewData["ReportName"] = report.ReportName;
        ViewData["IsPdf"] = true;
        return items;
    }
}
