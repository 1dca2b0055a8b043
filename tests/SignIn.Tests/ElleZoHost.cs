/*
 * Supplies test doubles for the widget sign-in client. ElleZoHost is its settings, pointing every
 * url at the test server, and it builds RestElleZo with file-backed sessions under a folder, while
 * TestBrowser serves as both the browser platform and the external browser. A dialog's Show starts
 * Browse without awaiting it. Browse loads the page and follows each redirect only when
 * UrlNavigating leaves it unhandled, ending in UrlNavigated and Close, a failure event, or a
 * handled redirect. Two hosts given the same folder share the session file, which is how the tests
 * model a restarted client.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Browser.Ng;
using Browser.Ng.Dialogs;
using Browser.Ng.Models;
using ElleZo;
using ElleZo.Session;
using Telrania.Serialization.NewtonsoftJson;

namespace SignIn.Tests
{
    /// <summary>
    /// RestElleZo as the ElleZo registrations put it together, its urls (the settings) on the
    /// test's server, its sessions in files under a folder, and a browser that loads pages over
    /// HTTP without following redirects on its own.
    /// </summary>
    public sealed class ElleZoHost : IElleZoSettings
    {
        /// <summary>
        /// DialogsOpened on this browser lets tests check whether authentication needed a page.
        /// </summary>
        public readonly TestBrowser Browser = new TestBrowser();
        public readonly string Folder;
        private readonly string _serverUrl;

        public ElleZoHost(string serverUrl, string folder, bool refreshOnEachSilentAuthentication = false)
        {
            _serverUrl = serverUrl;
            Folder = folder;
            UseRefreshOnEachSilentAuthentication = refreshOnEachSilentAuthentication;
            // Created before the session storage is built so the file storage has a folder to
            // write in.
            Directory.CreateDirectory(folder);
            var formatter = new JsonDtoFormatter();
            // Browser is passed twice: once as platform services and once as external browser.
            ElleZo = new RestElleZo(Browser, this, new DialogMessages { RetryMessage = "retry" },
                new FileSessionStorage(folder, formatter), () => new HttpClient(), Browser, formatter);
        }

        public RestElleZo ElleZo { get; }

        public string BaseUrl => _serverUrl + "/widget";
        public string CustomPageUrl => _serverUrl + "/page";
        public string RefreshTokenUrl => _serverUrl + "/token";
        public string ClientId => "client-1";
        public string Platform => "android";
        public string Language => "en";
        public string StorageId => "ellezo-session";
        public TimeSpan AccessTokenSafetyGap => TimeSpan.FromMinutes(5);
        public bool UseRefreshOnEachSilentAuthentication { get; }
        public TimeSpan Timeout => TimeSpan.FromSeconds(10);

        /// <summary>
        /// The tests expect the session to be written at this path, Folder combined with StorageId.
        /// </summary>
        public string SessionFile => Path.Combine(Folder, StorageId);

        /// <summary>
        /// Overrides only the file primitives. File.Create truncates, so saving replaces any
        /// earlier session file.
        /// </summary>
        private sealed class FileSessionStorage : SessionStorageBase<OneSession>
        {
            public FileSessionStorage(string folder, Telrania.Serialization.IDtoFormatter formatter) : base(folder, formatter)
            {
            }

            protected override Stream CreateFileStream(string path) => File.Create(path);
            protected override Stream OpenFileStream(string path) => File.OpenRead(path);
            protected override bool SessionExists(string path) => File.Exists(path);
            protected override void RemoveSession(string path) => File.Delete(path);
        }
    }

    /// <summary>
    /// Loads a dialog's pages with GET: each redirect is offered to UrlNavigating first, an error
    /// status fails the navigation, and a page that ends without a result is closed by the player.
    /// </summary>
    public sealed class TestBrowser : IBrowserPlatformServices, IExternalBrowser
    {
        public int DialogsOpened;
        public string ExternalUrl;

        public int BrowserUrlLengthLimit => 8000;

        /// <summary>
        /// Every call counts as an opened dialog, so an authentication that needs no page leaves
        /// the count at zero.
        /// </summary>
        public IBrowserDialog CreateBrowserDialog(string dialogUrl, TimeSpan httpTimeout, DialogMessages messages)
        {
            DialogsOpened++;
            return new Dialog(dialogUrl);
        }

        public Task ClearCookies(string hostName) => Task.CompletedTask;

        /// <summary>
        /// Records the last url opened externally instead of launching anything.
        /// </summary>
        public void OpenUri(string url) => ExternalUrl = url;

        private sealed class Dialog : IBrowserDialog, IBrowserControl
        {
            /// <summary>
            /// Set once by Close. Browse reads it to end its loop, and Close reads it to run only
            /// once.
            /// </summary>
            private bool _closed;

            public Dialog(string url) => Url = url;

            public IBrowserControl Control => this;
            public Size MaxSizeWithoutSystemPanels => new Size(100, 100);
            public Size MaxSize => new Size(100, 100);
            public Rectangle Bounds { get; set; }
            public float Dim { get; set; }
            public string ActivationBackgroundColor { get; set; }
            public string Url { get; private set; }

            public event Action<ClosingEventArgs> Closing;
            public event Action Closed;
            public event Action<NavigatingEventArgs> UrlNavigating;
            public event Action<string> UrlNavigated;
            public event Action<NavigationFailedArgs> UrlNavigationFailed;

            /// <summary>
            /// Discards the task, so Show returns at once while Browse carries on.
            /// </summary>
            public void Show() => _ = Browse();

            private async Task Browse()
            {
                // With AllowAutoRedirect off, every redirect reaches the loop with its Location
                // header, so each hop can be offered to UrlNavigating.
                using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                // Each pass loads one url, until Close sets _closed.
                while (!_closed)
                {
                    var response = await client.GetAsync(Url);
                    // Any status from 400 up fails the navigation with the url and the code, and
                    // browsing stops without closing the dialog.
                    if ((int)response.StatusCode >= 400)
                    {
                        UrlNavigationFailed?.Invoke(new NavigationFailedArgs(Url, (int)response.StatusCode, "status " + (int)response.StatusCode));
                        return;
                    }

                    // No Location header marks a final page: it is reported as navigated, and then
                    // the dialog closes itself.
                    if (response.Headers.Location == null)
                    {
                        UrlNavigated?.Invoke(Url);
                        Close();
                        return;
                    }

                    // Location may be relative, so it is resolved against the current url; a
                    // Location of /b from a page at /a/c gives /b on the same host.
                    var next = new NavigatingEventArgs(new Uri(new Uri(Url), response.Headers.Location).ToString());
                    UrlNavigating?.Invoke(next);
                    // A handler that sets Handled takes over the redirect, and browsing stops
                    // without closing.
                    if (next.Handled)
                    {
                        return;
                    }

                    // Left unhandled, the redirect target becomes the url loaded on the next pass.
                    Url = next.Url;
                }
            }

            public void Close()
            {
                // A second Close raises neither Closing nor Closed again.
                if (_closed)
                {
                    return;
                }

                _closed = true;
                Closing?.Invoke(new ClosingEventArgs());
                Closed?.Invoke();
            }

            public void SetDelayMode() { }
            public void ShowCloseButton() { }
            public void HideCloseButton() { }
            public void Reload() { }
            /// <summary>
            /// Only replaces Url; loading happens in Browse, which reads Url at the start of each
            /// pass.
            /// </summary>
            public void NavigateTo(string url) => Url = url;
            public Task ClearCookies(string hostName) => Task.CompletedTask;
        }
    }
}
