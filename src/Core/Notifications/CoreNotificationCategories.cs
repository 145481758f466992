using Peach.Core.Attributes;
using System.ComponentModel;

namespace Peach.Core.Notifications
{
    /// <summary>
    /// Baseline notification categories every install is expected to have.
    ///
    /// To add more categories, create an enum in the consuming project annotated with
    /// <see cref="NotificationCategoryEnumAttribute"/> and a <see cref="System.ComponentModel.DescriptionAttribute"/>
    /// on each member, and optionally a <see cref="NotificationCategoryAttribute"/> to control how
    /// it is displayed and what it enables by default.
    /// </summary>
    [NotificationCategoryEnum("General")]
    public enum CoreNotificationCategories
    {
        /// <summary>
        /// Fallback bucket for anything that does not fit elsewhere.
        /// </summary>
        [Description("Core.General")]
        [NotificationCategory("General",
            Description = "Anything that has not been given a category of its own.",
            Icon = "fa-bell",
            Mandatory = true)]
        General,

        /// <summary>
        /// Account and security activity such as sign-ins and permission changes.
        /// </summary>
        [Description("Core.Security")]
        [NotificationCategory("Security alerts",
            Description = "Sign-ins, permission changes and other account security events.",
            Icon = "fa-shield",
            Mandatory = true,
            BrowserDefault = true)]
        Security,

        /// <summary>
        /// Imports, exports and any other background job.
        /// </summary>
        [Description("Core.BackgroundJobs")]
        [NotificationCategory("Background jobs",
            Description = "Imports, exports and scheduled jobs completing or failing.",
            Icon = "fa-cogs")]
        BackgroundJobs
    }
}
