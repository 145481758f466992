using Microsoft.Extensions.DependencyInjection;
using Peach.Core.Helpers;
using Peach.Core.Services;
using Peach.Dashboard.KPI.Core;

namespace Peach.Dashboard.KPI.Extensions;

/// <summary>
/// Every KPIData class of the loaded assemblies (plugins included), one instance each, keyed by
/// full type name.
/// </summary>
public class KpiRegistry : IKpiRegistry
{
    public KpiRegistry(IServiceProvider services)
    {
        Kpis = LoadedTypes.All()
            .Where(t => typeof(KPIData).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
            // A plugin loaded again into a new load context is the same KPI.
            .DistinctBy(t => t.FullName)
            .ToDictionary(t => t.FullName!, t => (KPIData)ActivatorUtilities.CreateInstance(services, t));
    }

    public IReadOnlyDictionary<string, KPIData> Kpis { get; }
}
