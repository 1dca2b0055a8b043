namespace ElleZo
{
    using System;

    /// <summary>
    /// Endpoints and session rules of the ElleZo service; the program supplies them.
    /// </summary>
    public interface IElleZoSettings
    {
        string BaseUrl { get; }
        string CustomPageUrl { get; }
        string RefreshTokenUrl { get; }
        string ClientId { get; }
        string Platform { get; }
        string Language { get; }

        /// <summary>
        /// Name the session is stored under.
        /// </summary>
        string StorageId { get; }

        /// <summary>
        /// How long before its expiry an access token already counts as expired.
        /// </summary>
        TimeSpan AccessTokenSafetyGap { get; }

        bool UseRefreshOnEachSilentAuthentication { get; }

        TimeSpan Timeout { get; }
    }
}
