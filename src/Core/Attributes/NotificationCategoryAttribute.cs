using System;

namespace Peach.Core.Attributes
{
    /// <summary>
    /// Marks an enum as a notification-category enum so that the admin notification manager
    /// can discover its members. Attach this attribute once to the enum type itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public class NotificationCategoryEnumAttribute : Attribute
    {
        public string GroupName { get; }

        /// <summary>
        /// AllowMultiple is false, so each enum carries at most one group name.
        /// </summary>
        public NotificationCategoryEnumAttribute(string groupName)
        {
            GroupName = groupName;
        }
    }

    /// <summary>
    /// Marks an enum value as a notification category and describes how the admin notification
    /// manager should present it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class NotificationCategoryAttribute : Attribute
    {
        /// <summary>
        /// Title shown in the admin notification manager and on the user preferences page.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Longer explanation of what the user will receive.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// FontAwesome class shown next to the category.
        /// </summary>
        public string Icon { get; set; } = "fa-bell";

        /// <summary>
        /// Whether the in-app channel starts enabled for new users.
        /// </summary>
        public bool InAppDefault { get; set; } = true;

        /// <summary>
        /// Whether desktop notifications start enabled for new users.
        /// </summary>
        public bool BrowserDefault { get; set; } = false;

        /// <summary>
        /// How an installed web app alerts for this category by default.
        /// </summary>
        public NotificationChannelDefault InstalledAppDefault { get; set; }

        /// <summary>
        /// When true the user cannot turn any channel off for this category.
        /// </summary>
        public bool Mandatory { get; set; }

        /// <summary>
        /// Only the display name is required and every other setting is a named property.
        /// InstalledAppDefault has no initializer, so leaving it unset gives the zero value of
        /// NotificationChannelDefault. Mandatory likewise defaults to false.
        /// </summary>
        public NotificationCategoryAttribute(string displayName)
        {
            DisplayName = displayName;
        }
    }
}
