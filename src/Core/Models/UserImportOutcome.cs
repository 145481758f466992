namespace Peach.Core.Models
{
    /// <summary>
    /// Per-row outcome when a user row is imported.
    /// </summary>
    public enum UserImportOutcome
    {
        /// <summary>
        /// Pending is the zero value, so an outcome that was never set reads as Pending.
        /// </summary>
        Pending = 0,
        Created = 1,
        Failed = 2,
        Skipped = 3,
    }
}
