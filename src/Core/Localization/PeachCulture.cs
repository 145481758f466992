using System.Globalization;

namespace Peach.Core.Localization;

/// <summary>
/// Formatting cultures with pinned decimal separators.
/// </summary>
public static class PeachCulture
{
    /// <summary>
    /// Creates the culture named by <paramref name="name"/> (<c>en-ZA</c> when none is given) and pins
    /// its number, currency and percent decimal separators to the ASCII point (<c>.</c>).
    /// </summary>
    public static CultureInfo CreateFormattingCulture(string? name)
    {
        // A name that CultureInfo does not recognise throws CultureNotFoundException here, so a
        // bad FormattingCulture setting fails at configuration time.
        var c = new CultureInfo(string.IsNullOrWhiteSpace(name) ? "en-ZA" : name);

        // Only decimal separators are pinned; group separators and date patterns stay as the
        // chosen culture defines them.
        c.NumberFormat.NumberDecimalSeparator = ".";
        c.NumberFormat.CurrencyDecimalSeparator = ".";
        c.NumberFormat.PercentDecimalSeparator = ".";

        return c;
    }
}
