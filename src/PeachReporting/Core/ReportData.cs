using Microsoft.AspNetCore.Mvc.Rendering;

namespace PeachReporting.Core;

/// <summary>
/// Base of every report: its names, orientation and rights, its data, and the values of its
/// filters. Public properties marked [Filterable] are the report's filters.
/// </summary>
public abstract class ReportData
{
    public string ReportName { get; set; }
    public string ReportTitle { get; set; }
    public string GroupName { get; set; }
    public string ReportDescription { get; set; }
    public ReportOrientation _Orientation { get; set; }
    public bool ShowInReportList { get; set; } = true;
    public List<object> Rights { get; set; } = new();

    /// <summary>The rows the report's view renders.</summary>
    public abstract object GetData();
    /// <summary>The starting value of a filter.</summary>
    public abstract dynamic GetDefaultData(string FieldName);
    /// <summary>The options of a dropdown filter.</summary>
    public abstract IEnumerable<SelectListItem> GetDropwdownData(string FieldName);
    /// <summary>Data that depends on a filter's chosen value.</summary>
    public abstract dynamic GetDynamicData(string FieldName, string value);
    /// <summary>The text shown for a filter's chosen value.</summary>
    public abstract string GetTextFromValue(string FieldName);
}

/// <summary>Hands a report to the filter view.</summary>
public class ReportDataContainer
{
    public ReportData Data { get; set; }
}

/// <summary>What the header of a printed report shows.</summary>
public class ReportHeaderModel
{
    public string ReportName { get; set; }
    /// <summary>The applied filters as a JSON array of text.</summary>
    public string FilterData { get; set; }
    public string CompanyId { get; set; }
}

/// <summary>A filter chosen from a list (GetDropwdownData); an array property allows several.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class DropdownAttribute : Attribute { }

/// <summary>A property the user sets as a filter of the report.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class FilterableAttribute : Attribute { }
