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
