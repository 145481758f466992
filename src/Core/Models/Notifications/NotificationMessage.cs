using Peach.Core.Notifications;

namespace Peach.Core.Models.Notifications;

/// <summary>A notification to send to one or more users.</summary>
public class NotificationMessage
{
    /// <summary>A member of an enum marked [NotificationCategoryEnum].</summary>
    public Enum Category { get; set; } = CoreNotificationCategories.General;
    public string Title { get; set; } = null!;
    public string Message { get; set; } = null!;
    /// <summary>A FontAwesome class; the category's icon when null.</summary>
    public string? Icon { get; set; }
    public string? TargetUrl { get; set; }
    public List<int> UserIds { get; set; } = new();
    /// <summary>Lets a device replace an earlier notification with the same key.</summary>
    public string? DedupeKey { get; set; }
    /// <summary>A test sent from the preferences screen.</summary>
    public bool IsTest { get; set; }
    /// <summary>Extra data handed to the device as it is.</summary>
    public object? Data { get; set; }
}

/// <summary>A stored notification as a channel delivers it.</summary>
public class NotificationViewModel
{
    public int Id { get; set; }
    public string Title { get; set; } = null!;
    public string Message { get; set; } = null!;
    public string? Icon { get; set; }
    public string? TargetUrl { get; set; }
    /// <summary>The category's key.</summary>
    public string Category { get; set; } = null!;
}

/// <summary>One row of the preferences screen: a category and the user's channels for it.</summary>
public class NotificationPreferenceItem
{
    public string Key { get; set; } = null!;
    public string Group { get; set; } = null!;
    public string DisplayName { get; set; } = null!;
    public string? Description { get; set; }
    public string Icon { get; set; } = "fa-bell";
    public bool Mandatory { get; set; }
    public bool InApp { get; set; }
    public bool Browser { get; set; }
    public bool InstalledApp { get; set; }
}
