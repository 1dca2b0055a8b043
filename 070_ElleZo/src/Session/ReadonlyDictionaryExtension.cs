/*
 * Reads the string dictionary returned by the widget dialog. CheckExitCodeAndThrow turns its
 * exitCode into success or an exception, GetObjectFromMessage deserializes the message entry, and
 * TryGetSession builds a session from flat token entries. IsMissing and GetValueOrDefault only
 * support log text and optional messages.
 */
namespace ElleZo.Session
{
    using System;
    using System.Collections.Generic;
    using Exceptions;
    using Telrania.Serialization;
    using XLog;

    internal static class ReadonlyDictionaryExtension
    {
        private const string TOKEN = "access_token";
        private const string REFRESH_TOKEN = "refresh_token";
        private const string EXPIRES_IN = "expires_in";
        private const string EXIT_CODE = "exitCode";
        private const string MESSAGE = "message";

        private static readonly Logger Log = LogManager.Default.GetLogger("ReadonlyDictionaryExtension");

        /// <summary>
        /// Throws ElleZoException when "message" is absent or fails to deserialize into T.
        /// </summary>
        public static T GetObjectFromMessage<T>(this IReadOnlyDictionary<string, string> @this, IDtoFormatter formatter)
        {
            if (!@this.ContainsKey(MESSAGE))
            {
                // Produces, for example, "Could not fetch data: message is missing".
                var message = "Could not fetch data: " + @this.IsMissing(MESSAGE);
                Log.Warn(message);
                throw new ElleZoException(message);
            }
            var data = @this[MESSAGE];

            try
            {
                // Any formatter exception is wrapped in ElleZoException, with the original kept as
                // the inner exception.
                return formatter.Deserialize<T>(data);
            }
            catch (Exception ex)
            {
                var message = $"Could not deserialize message into {typeof(T)}";
                Log.Error(message, ex);
                throw new ElleZoException(message, ex);
            }
        }

        public static bool TryGetSession(this IReadOnlyDictionary<string, string> @this, string storageId, ref OneSession session)
        {
            // All three entries must be present. On any failure false is returned and the ref
            // session is left as it was.
            if (@this.ContainsKey(TOKEN) &&
                @this.ContainsKey(REFRESH_TOKEN) &&
                @this.ContainsKey(EXPIRES_IN))
            {
                long expiresIn;
                // expires_in must be whole seconds: "3600" gives an expiry one hour from now,
                // while "3600.5" or "abc" fail the parse.
                if (!long.TryParse(@this[EXPIRES_IN], out expiresIn))
                {
                    Log.Error("Could not parse expiration time from value=" + @this[EXPIRES_IN]);
                    return false;
                }

                var expirationTime = DateTime.Now + TimeSpan.FromSeconds(expiresIn);
                session = new OneSession
                          {
                              AccessToken = @this[TOKEN],
                              ExpirationTime = expirationTime,
                              RefreshToken = @this[REFRESH_TOKEN],
                              StorageId = storageId
                          };
                return true;
            }

            // Logs the state of each key, for example "access_token is fine, refresh_token is
            // missing, expires_in is fine".
            Log.Error("Could not get full session info for ElleZo: " +
                      @this.IsMissing(TOKEN) + ", " +
                      @this.IsMissing(REFRESH_TOKEN) + ", " +
                      @this.IsMissing(EXPIRES_IN));
            return false;
        }

        public static void CheckExitCodeAndThrow(this IReadOnlyDictionary<string, string> @this)
        {
            // A result with no exitCode at all is reported with the whole dictionary attached.
            if (!@this.ContainsKey(EXIT_CODE))
            {
                throw new UnknownErrorException(@this);
            }

            var exit = @this[EXIT_CODE];
            switch (exit)
            {
                case "AUTHENTICATION_SUCCESS" : return; // Success
                case "USER_CANCELED"          : throw new ElleZoUserCanceledException(@this.GetValueOrDefault(MESSAGE));
                // Any code other than the two named ones, such as ACCOUNT_BANNED, becomes an
                // ElleZoExitCodeException whose message is null when that entry is absent.
                default                       : throw new ElleZoExitCodeException(exit, @this.GetValueOrDefault(MESSAGE));
            }
        }

        private static string IsMissing(this IReadOnlyDictionary<string, string> @this, string param)
        {
            // Returns text for log messages, not a flag.
            return param + (@this.ContainsKey(param) ? " is fine" : " is missing");
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="this"> The dictionary. </param>
        /// <param name="key"> The key of the value to get. </param>
        /// <returns> The value of the key parameter if the key was found; otherwise, the default value for the type of the value parameter. </returns>
        private static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> @this, TKey key)
        {
            if (!@this.ContainsKey(key))
            {
                return default(TValue);
            }

            return @this[key];
        }
    }
}
