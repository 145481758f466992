using PeachReporting.Core;

namespace Peach.Reporting.Framework.Models
{
    /// <summary>
    /// Plug-ins return the subset of reports the current caller may see; an empty array hides them
    /// all.
    /// </summary>
    public interface IReportAccessProvider
    {
        /// <summary>
        /// Filters input reports based on custom criteria. Typically used for filtering by user claims.
        /// </summary>
        /// <param name="reports"></param>
        /// <returns></returns>
        Report[] Validate(Report[] reports);
    }
}
