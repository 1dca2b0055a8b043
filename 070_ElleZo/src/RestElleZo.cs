/*
 * Signs a user in to ElleZo with a browser widget and a token refresh endpoint, and keeps the
 * resulting session in a CachedSession backed by session storage. Authenticate tries the stored
 * session first. It refreshes that session through Post when settings ask for it or the session
 * has expired, and opens the widget only when no usable session is left. Widget results arrive as
 * a string dictionary; its exitCode is checked before the SessionDto in its message is stored.
 * Exit-code exceptions pass through OnCustomExitCodeAction, which drops the session for banned
 * accounts, before they reach the caller.
 */
namespace ElleZo
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Browser.Ng;
    using Browser.Ng.Dialogs;
    using Browser.Ng.Exceptions;
    using Exceptions;
    using Telrania.Serialization;
    using Session;
    using Urls;
    using XLog;

    public class RestElleZo : IElleZo
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("RestElleZo");

        private readonly IBrowserPlatformServices _browserPlatformServices;
        private readonly CachedSession _cachedSession;
        private readonly Func<HttpClient> _createClient;
        private readonly IExternalBrowser _externalBrowser;
        private readonly IDtoFormatter _dtoFormatter;
        private readonly DialogMessages _message;
        private readonly IElleZoSettings _settings;
        private readonly UriResolver _uriResolver;

        public RestElleZo(IBrowserPlatformServices browserPlatformServices,
                              IElleZoSettings settings,
                              DialogMessages message,
                              ISessionStorage<OneSession> storage,
                              Func<HttpClient> createClient,
                              IExternalBrowser externalBrowser,
                              IDtoFormatter dtoFormatter)
        {
            _browserPlatformServices = browserPlatformServices;
            _settings = settings;
            _message = message;
            // The storage key and the expiry safety gap come from settings; the same StorageId is
            // stamped onto each session this class saves.
            _cachedSession = new CachedSession(storage, _settings.StorageId, settings.AccessTokenSafetyGap);
            _createClient = createClient;
            _externalBrowser = externalBrowser;
            _dtoFormatter = dtoFormatter;
            _uriResolver = new UriResolver(settings);
        }

        public async Task<ElleZoId> Authenticate()
        {
            Log.Info("Authenticate user silently");

            // Reading Session here loads it from storage on first use, which IsExpired needs
            // because it only looks at the in-memory value. A refresh runs when a session exists
            // and either settings force one on every silent call or the session has expired.
            if (_cachedSession.Session != null &&
                (_settings.UseRefreshOnEachSilentAuthentication || _cachedSession.IsExpired()))
            {
                try
                {
                    await RefreshSession();
                }
                catch (ElleZoExitCodeException ex)
                {
                    // Post raises service-unavailable on a 502 or 503, and it is swallowed so the
                    // cached session can still be used or dropped below. Any other exit code goes
                    // to the caller, including ACCOUNT_BANNED, which has already removed the
                    // session.
                    if (ex.Code == "SERVICE_UNAVAILABLE")
                    {
                        Log.Warn("Got service unavailable when refreshing token", ex);
                    }
                    else
                    {
                        Log.Warn("Could not refresh token, finished with custom exit code", ex);
                        throw;
                    }
                }
            }

            // Trace: a refresh that failed as unavailable leaves the old session. If it is still
            // outside its safety gap it is returned; if it has expired it is removed and the
            // widget opens instead.
            if (_cachedSession.Session != null)
            {
                if (_cachedSession.IsExpired())
                {
                    _cachedSession.Remove();
                }
                else
                {
                    return _cachedSession.Session.ToOneId();
                }
            }

            var id = await AuthenticateInternal(_uriResolver.GetBaseUrlWithQuery());
            return id;
        }

        public Task<ElleZoId> OpenCustomPage(string pageId, string payload)
        {
            Log.Info("Open custom page " + pageId + ".");
            // Custom pages always open the widget without consulting the cached session, and a
            // successful result replaces it.
            return AuthenticateInternal(_uriResolver.GetCustomPageWithQuery(pageId, payload));
        }

        private async Task<ElleZoId> AuthenticateInternal(string authenticationUrl)
        {
            Log.Info(nameof(AuthenticateInternal));
            try
            {
                var result = await ExecuteBrowserAction(authenticationUrl);
                // The exit code is checked before the message is read, so a cancel or error result
                // throws its own exception instead of failing deserialization.
                result.CheckExitCodeAndThrow();
                var data = result.GetObjectFromMessage<SessionDto>(_dtoFormatter);
                // Setting Session also saves it to storage; the returned id carries only the
                // access token.
                _cachedSession.Session = data.ToSession(_settings.StorageId);
                return data.ToId();
            }
            catch (ElleZoExitCodeException ex)
            {
                // An ACCOUNT_BANNED code removes the stored session before the exception is
                // rethrown.
                OnCustomExitCodeAction(ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error during authentication", ex);
                throw;
            }
        }

        public Task Logout()
        {
            Log.Info("Logout ElleZo user.");
            try
            {
                // Storage failures are logged and not thrown, so Logout completes either way.
                _cachedSession.Remove();
            }
            catch (Exception ex)
            {
                Log.Error("Could not remove session.", ex);
            }
            return Task.CompletedTask;
        }

        private async Task<Dictionary<string, string>> ExecuteBrowserAction(string url)
        {
            try
            {
                // The await sits inside the using block, so the controller is disposed only after
                // Show finishes; returning the task directly would dispose it while the dialog is
                // still open.
                using (var controller = new ElleZoDialogController(_browserPlatformServices, _externalBrowser, _settings, _uriResolver))
                {
                    return await controller.Show(url, _message);
                }
            }
            catch (BrowserNavigationException ex)
            {
                Log.Error("Could not reach Widget URL", ex);
                throw new ElleZoWidgetOpenException("Could not reach Widget URL", ex);
            }
            catch (BrowserUserCancelledException ex)
            {
                Log.Warn("User closed widget", ex);
                // Only the message is carried over; the browser exception is not kept as an inner
                // exception.
                throw new ElleZoUserCanceledException(ex.Message);
            }
        }

        private async Task RefreshSession()
        {
            Log.Info("Refresh ElleZo session");

            var session = _cachedSession.Session;
            // Without a refresh token there is nothing to send, so the current session is kept as
            // is.
            if (string.IsNullOrEmpty(session?.RefreshToken))
            {
                return;
            }

            try
            {
                // The refresh token travels in the query string and the POST has no body; the
                // token passed to Post is never cancelled, which leaves only the client timeout.
                var url = _uriResolver.GetRefreshEndpointUrl(session.RefreshToken);
                var dto = await Post<RefreshResponse>(url, null, new CancellationToken(false));
                // A null result (a 400 without a ban, or any status other than 200) keeps the
                // current session.
                if (dto != null)
                {
                    _cachedSession.Session = dto.ToOneSession(_settings.StorageId);
                }
            }
            catch (ElleZoExitCodeException ex)
            {
                OnCustomExitCodeAction(ex);
                throw;
            }
            catch (Exception ex)
            {
                // Failures other than exit codes are only logged, so Authenticate carries on with
                // the existing session.
                Log.Error("POST request failed during refresh of the session", ex);
            }
        }

        private void OnCustomExitCodeAction(ElleZoExitCodeException ex)
        {
            Log.Warn("Throwing ElleZoExitCodeException with code " + ex.Code + ".", ex);

            if (ex.Code == "ACCOUNT_BANNED")
            {
                _cachedSession.Remove();
            }
        }

        private async Task<T> Post<T>(string url, HttpContent content, CancellationToken token)
        {
            // Logging uses the URL without its query, so the refresh token in the query is not
            // written to the log.
            var logUrl = WithoutQuery(url);
            Log.Debug("POST request " + logUrl);
            using (var client = _createClient())
            {
                client.Timeout = _settings.Timeout;
                var response = await client.PostAsync(url, content, token);
                Log.Info($"Post to {logUrl} finished, status is {response.StatusCode}");
                // Status mapping: 502 and 503 throw SERVICE_UNAVAILABLE, a 400 whose error is
                // account_banned throws ACCOUNT_BANNED, and 200 deserializes the body into T.
                // Every other status, including other 400s, returns default, which is null for the
                // reference DTOs.
                if (response.StatusCode == HttpStatusCode.ServiceUnavailable ||
                    response.StatusCode == HttpStatusCode.BadGateway)
                {
                    throw new ElleZoExitCodeException("SERVICE_UNAVAILABLE", string.Empty);
                }

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var msg = await response.Content.ReadAsStringAsync();
                    Log.Debug($"Post {logUrl} {response.StatusCode}{Environment.NewLine}{msg}");
                    var dto = _dtoFormatter.Deserialize<ErrorDto>(msg);
                    if (dto?.error == "account_banned")
                    {
                        throw new ElleZoExitCodeException("ACCOUNT_BANNED", msg);
                    }
                    return default(T);
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var msg = await response.Content.ReadAsStringAsync();
                    Log.Debug($"Post {logUrl} {response.StatusCode}");
                    return _dtoFormatter.Deserialize<T>(msg);
                }

                return default(T);
            }
        }

        private static string WithoutQuery(string url)
        {
            if (url == null)
            {
                return null;
            }

            var index = url.IndexOf('?');
            // Example: "auth?token=x" gives "auth"; a URL with no '?' comes back unchanged.
            return index < 0 ? url : url.Substring(0, index);
        }
    }
}
