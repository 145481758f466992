namespace Peach.Core.Services.Notifications
{
    /// VAPID configuration. Bind from an "WebPush" configuration section.
    /// Generate a keypair once (e.g. with the Node 'web-push' CLI) and store
    /// the private key securely — it must never be exposed to the client.
    public class WebPushOptions
    {
        public const string SectionName = "WebPush";

        /// Contact URI (mailto:... or https://...) included in VAPID JWTs.
        public string? Subject { get; set; }

        /// Base64url-encoded VAPID public key, handed to browsers to subscribe.
        public string? PublicKey { get; set; }

        /// Base64url-encoded VAPID private key. Server-side only.
        public string? PrivateKey { get; set; }

        /// Number of delivery failures tolerated before a stale subscription
        /// is pruned.
        public int MaxFailuresBeforePrune { get; set; } = 5;

        /// <summary>
        /// True only when Subject, PublicKey and PrivateKey are all set. A value of only spaces
        /// counts as missing.
        /// </summary>
        public bool IsConfigured =>
            !string.IsNullOrWhiteSpace(Subject)
            && !string.IsNullOrWhiteSpace(PublicKey)
            && !string.IsNullOrWhiteSpace(PrivateKey);
    }
}
