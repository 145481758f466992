/*
 * Three-valued setting whose zero value, and so its default, is Inherit.
 */
namespace Peach.Core.Attributes;

public enum NotificationChannelDefault
{
    Inherit,
    On,
    Off
}
