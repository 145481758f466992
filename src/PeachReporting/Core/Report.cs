namespace PeachReporting.Core;

/// <summary>
/// Landscape is zero, so an unset orientation reads as Landscape.
/// </summary>
public enum ReportOrientation
{
    Portrait = 1,
    Landscape = 0
}

/// <summary>
/// Both is zero and is the default when no order is set.
/// </summary>
public enum OrderableType
{
    Both = 0,
    Asc = 1,
    Desc = 2
}

/// <summary>
/// One entry of the report list: the report's titles and rights, and the type that makes it.
/// </summary>
public class Report
{
    public Report(ReportData data, Type type)
    {
        this.type = type;
        AssemblyName = data.ReportName;
        Title = data.ReportTitle;
        Description = data.ReportDescription;
        GroupName = data.GroupName;
        ShowInReportList = data.ShowInReportList;
        Rights = data.Rights;
    }

    public Type type { get; }
    /// <summary>
    /// The key a report is asked for by: its ReportName, which a ReportName query value (PDFLink,
    /// PDFFile, ViewPDF) also sets on the report, so both must agree.
    /// </summary>
    public string AssemblyName { get; }
    public string Title { get; }
    public string Description { get; }
    public string GroupName { get; }
    public bool ShowInReportList { get; }
    /// <summary>Permission members (or keys); a user holding any of them may open the report.</summary>
    public List<object> Rights { get; }
}
