/*
 * Four KPI kinds, numbered by position from ApexCharts as 0 to Map as 3.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Peach.Core;

namespace Peach.Dashboard.KPI.Core;

public enum KpiTypes
{
    ApexCharts,
    Html,
    Banner,
    Map
}
