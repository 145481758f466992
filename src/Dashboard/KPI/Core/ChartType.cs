namespace Peach.Dashboard.KPI.Core;

/// <summary>
/// Chart Type
/// </summary>
public enum ChartType
{
    /// <summary>
    /// Line is the only chart type and is also the default value.
    /// </summary>
    Line
}
