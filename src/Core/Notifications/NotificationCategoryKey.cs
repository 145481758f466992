using System;
using System.ComponentModel;
using System.Reflection;

namespace Peach.Core.Notifications
{
    /// <summary>
    /// Reads the stable lookup key that backs a NotificationCategory enum value. The key
    /// is stored as a [Description] attribute on each value so renaming an enum if we
    /// ever need to won't invalidate rows already in the table.
    /// </summary>
    public static class NotificationCategoryKey
    {
        public static string From(Enum category)
        {
            // A null category maps to the General key.
            if (category == null) return Key(CoreNotificationCategories.General);
            var member = category.GetType().GetField(category.ToString());
            var attr = member?.GetCustomAttribute<DescriptionAttribute>();
            // Without a Description, falls back to the enum's ToString text.
            return attr?.Description ?? category.ToString();
        }

        public static string Key(this Enum category) => From(category);
    }
}
