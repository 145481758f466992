namespace Peach.Core.Localization;

/// <summary>
/// Host-facing options, bound from the <c>Localization</c> section of appsettings.
/// </summary>
public class PeachLocalizationOptions
{
    /// <summary>
    /// Configuration section name that the host binds these options from.
    /// </summary>
    public const string SectionName = "Localization";

    /// <summary>Master switch; <c>false</c> leaves request localisation untouched.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Formatting culture (dates, numbers, currency) with its decimal separators pinned to <c>.</c>.
    /// </summary>
    public string FormattingCulture { get; set; } = "en-ZA";

    /// <summary>
    /// Default UI culture.
    /// </summary>
    public string DefaultLanguage { get; set; } = "en";

    /// <summary>Supported UI cultures.</summary>
    public List<string> Languages { get; set; } = new() { "en" };

    /// <summary>
    /// Opt-in <c>{culture}/</c> URL segment; defaults to off.
    /// </summary>
    public bool UrlPrefix { get; set; }
}
