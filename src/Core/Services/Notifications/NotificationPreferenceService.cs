using System.ComponentModel;
using System.Reflection;
using Peach.Core.Attributes;
using Peach.Core.DatabaseContext;
using Peach.Core.Helpers;
using Peach.Core.Models.Notifications;

namespace Peach.Core.Services.Notifications;

/// <summary>
/// The notification categories (members of every [NotificationCategoryEnum] enum of the loaded
/// assemblies) and each user's channels for them: the user's saved choice, else the category's
/// defaults. A mandatory category always sends in-app.
/// </summary>
public class NotificationPreferenceService
{
    private readonly IPeachCoreDBContext _context;

    public NotificationPreferenceService(IPeachCoreDBContext context) => _context = context;

    /// <summary>Each category by key, with its enum member and its defaults as a preference row.</summary>
    public static IReadOnlyDictionary<string, (Enum Category, NotificationPreferenceItem Defaults)> Categories() =>
        LoadedTypes.All()
            .Where(t => t.IsEnum && t.GetCustomAttribute<NotificationCategoryEnumAttribute>() != null)
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static).Select(f =>
            {
                var attribute = f.GetCustomAttribute<NotificationCategoryAttribute>();
                var browser = attribute?.BrowserDefault ?? false;
                var item = new NotificationPreferenceItem
                {
                    Key = f.GetCustomAttribute<DescriptionAttribute>()?.Description ?? f.Name,
                    Group = t.GetCustomAttribute<NotificationCategoryEnumAttribute>()!.GroupName,
                    DisplayName = attribute?.DisplayName ?? f.Name,
                    Description = attribute?.Description,
                    Icon = attribute?.Icon ?? "fa-bell",
                    Mandatory = attribute?.Mandatory ?? false,
                    InApp = attribute?.InAppDefault ?? true,
                    Browser = browser,
                    // Inherit takes the browser default.
                    InstalledApp = attribute?.InstalledAppDefault switch { NotificationChannelDefault.On => true, NotificationChannelDefault.Off => false, _ => browser },
                };
                return (Category: (Enum)f.GetValue(null)!, Defaults: item);
            }))
            .DistinctBy(c => c.Defaults.Key)
            .ToDictionary(c => c.Defaults.Key, c => c);

    /// <summary>Every category with the user's channels for it.</summary>
    public List<NotificationPreferenceItem> ForUser(int userId)
    {
        var saved = _context.GetNotificationPreferencesByUserId(userId).ToDictionary(p => p.Category);
        return Categories().Values.Select(c =>
        {
            var item = c.Defaults;
            if (saved.TryGetValue(item.Key, out var row))
            {
                item.InApp = row.InApp || item.Mandatory;
                item.Browser = row.Browser;
                item.InstalledApp = row.InstalledApp;
            }
            return item;
        }).ToList();
    }

    /// <summary>Saves the user's channels for each known category; unknown keys are ignored.</summary>
    public void Save(int userId, IEnumerable<NotificationPreferenceItem> items)
    {
        var categories = Categories();
        var saved = _context.GetNotificationPreferencesByUserId(userId).ToDictionary(p => p.Category);
        foreach (var item in items.Where(i => i.Key != null && categories.ContainsKey(i.Key)))
        {
            var row = saved.GetValueOrDefault(item.Key) ?? new NotificationPreference { UserId = userId, Category = item.Key };
            row.InApp = item.InApp || categories[item.Key].Defaults.Mandatory;
            row.Browser = item.Browser;
            row.InstalledApp = item.InstalledApp;
            if (row.Id == 0) _context.NotificationPreferences.Add(row);
            else _context.NotificationPreferences.Update(row);
        }
    }
}
