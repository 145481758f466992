namespace Peach.Dashboard.KPI.Core;

/// <summary>
/// A dashboard widget. Public properties are its settings, bound from the widget's query before
/// GetData runs.
/// </summary>
public abstract class KPIData
{
    public KpiTypes KpiType { get; set; }
    /// <summary>User types that may see the widget; empty, or holding 0, means every type.</summary>
    public List<int> AllowedUserRoles { get; set; } = new();
    public string Title { get; set; }

    public abstract object GetData();
}

/// <summary>A widget as the dashboard settings list shows it.</summary>
public class KpiModule
{
    public KpiModule(KPIData kpi, string typeName)
    {
        Id = typeName.Replace(".", "_");
        Title = string.IsNullOrEmpty(kpi.Title) ? typeName.Split('.').Last() : kpi.Title;
    }

    /// <summary>The widget id: the type name with '_' for '.'.</summary>
    public string Id { get; }
    public string Title { get; }
}
