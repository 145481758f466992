using System.Collections.Generic;
using Peach.Dashboard.KPI.Core;

namespace Peach.Core.Services;

/// <summary>
/// Interface for accessing registered KPIs in the registry
/// </summary>
public interface IKpiRegistry
{
    /// <summary>
    /// Gets all registered KPIs
    /// </summary>
    IReadOnlyDictionary<string, KPIData> Kpis { get; }
}
