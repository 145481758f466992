/*
 * Describes one service status notice: title, body, severity, optional badge and links, preview
 * flag and an optional UTC update time.
 */
namespace Peach.Core.Models.Notifications;

public class ServiceStatusMessage
{
    public int     Id           { get; set; }
    public long    Revision     { get; set; }
    public string  Title        { get; set; } = null!;
    public string  Body         { get; set; } = null!;
    public bool    Truncated    { get; set; }
    public string  Severity     { get; set; } = null!;
    public string? Badge        { get; set; }
    public string? LinkUrl      { get; set; }
    public string? LinkText     { get; set; }
    public string? MoreUrl      { get; set; }
    /// <summary>
    /// Defaults to true, so a message is dismissible unless a caller sets it false.
    /// </summary>
    public bool    Dismissible  { get; set; } = true;
    public bool    IsPreview    { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
}
