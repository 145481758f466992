/*
 * Power-of-two flags that combine by bitwise OR, so ViewUsers plus EditUsers is 3.
 */
using System;

namespace Peach.Core
{
    [Flags]
    public enum Level {
        ViewUsers = 1,
        EditUsers = 2,
        ViewProvinces = 4,
        EditProvinces = 8,
        ViewRegions = 16,
        EditRegions = 32,
        ViewSites = 64,
        EditSites = 128,
        ViewReports = 256
    }
}
