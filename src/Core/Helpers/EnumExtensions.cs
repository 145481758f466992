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

public static class LoadedTypes
{
    /// <summary>
    /// Every type of every loaded assembly, plugins included; of an assembly that cannot load all
    /// its types, those it can.
    /// </summary>
    public static IEnumerable<Type> All() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly =>
    {
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null)!; }
    })!;
}
