using Microsoft.Extensions.Localization;

namespace Peach.Core.Localization;

/// <summary>
/// Resource anchor for the host application's string localizer.
/// </summary>
public class PeachText
{
}
