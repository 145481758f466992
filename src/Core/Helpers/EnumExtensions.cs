using System.ComponentModel;
using System.Reflection;

namespace Peach.Core.Helpers;

public static class EnumExtensions
{
    /// <summary>The member's [Description] text, else its name.</summary>
    public static string GetDescription(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
}

public static class ReportViewHelper
{
    /// <summary>The folder under wwwroot where generated report files are kept.</summary>
    public const string ReportSaveLocation = "/reportfiles";
}
