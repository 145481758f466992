namespace Peach.Core.Notifications
{
    /// <summary>
    /// The ways a notification can reach a user.
    /// </summary>
    public enum NotificationChannel
    {
        /// <summary>
        /// The numbers are explicit. Changing them would remap any values already stored as
        /// integers.
        /// </summary>
        InApp = 0,
        Browser = 1,
        InstalledApp = 2,
    }
}
