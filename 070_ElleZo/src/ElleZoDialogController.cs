/*
 * Shows a page in a browser dialog and turns its navigations into a single task result.
 * OnUrlNavigating checks each navigation: a URL whose query holds the exit code completes the task
 * with the parsed query and closes the dialog, while an absolute URL on another host is opened in
 * the external browser instead. A failed navigation or the dialog's own close completes the task
 * with an exception. The task source accepts only its first outcome, so later events change
 * nothing.
 */
namespace ElleZo
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Browser.Ng;
    using Browser.Ng.Dialogs;
    using Browser.Ng.Exceptions;
    using Urls;

    /// <summary>
    /// Shows an ElleZo page in a browser dialog and completes with the query parameters of the
    /// first page that carries an exit code. Links to other hosts open in the external browser;
    /// a failed page load or closing the dialog ends the call with the browser's exception.
    /// </summary>
    internal class ElleZoDialogController : IDisposable
    {
        private const string ExitCode = "exitCode";

        private readonly IBrowserPlatformServices _browserPlatformServices;
        private readonly IExternalBrowser _externalBrowser;
        private readonly IElleZoSettings _settings;
        /// <summary>
        /// Continuations of the returned task run asynchronously, not inline in the browser event
        /// handler that sets the result.
        /// </summary>
        private readonly TaskCompletionSource<Dictionary<string, string>> _result =
            new TaskCompletionSource<Dictionary<string, string>>(TaskCreationOptions.RunContinuationsAsynchronously);

        private IBrowserDialog _dialog;
        private string _host;
        private bool _closed;

        public ElleZoDialogController(IBrowserPlatformServices browserPlatformServices,
                                      IExternalBrowser externalBrowser,
                                      IElleZoSettings settings,
                                      UriResolver uriResolver)
        {
            _browserPlatformServices = browserPlatformServices;
            _externalBrowser = externalBrowser;
            _settings = settings;
        }

        /// <summary>
        /// Handlers are attached before the dialog is shown, so no early event is missed. One
        /// controller serves a single Show, since the task completes only once.
        /// </summary>
        public Task<Dictionary<string, string>> Show(string url, DialogMessages messages)
        {
            _host = new Uri(url).Host;
            _dialog = _browserPlatformServices.CreateBrowserDialog(url, _settings.Timeout, messages);
            _dialog.Control.UrlNavigating += OnUrlNavigating;
            _dialog.Control.UrlNavigationFailed += OnUrlNavigationFailed;
            _dialog.Closed += OnClosed;
            _dialog.Show();
            return _result.Task;
        }

        private void OnUrlNavigating(NavigatingEventArgs args)
        {
            var query = ParseQuery(args.Url);
            // The exit code is checked before the host, so it ends the call on any host. Example:
            // "...?exitCode=0&msg=a+b%2Cc" gives exitCode "0" and msg "a b,c".
            if (query.ContainsKey(ExitCode))
            {
                args.Handled = true;
                _result.TrySetResult(query);
                Close();
            }
            else if (Uri.TryCreate(args.Url, UriKind.Absolute, out var uri) && uri.Host != _host)
            {
                // Reached only for an absolute URL with a different host; relative URLs and
                // same-host pages keep loading in the dialog.
                args.Handled = true;
                _externalBrowser.OpenUri(args.Url);
            }
        }

        private void OnUrlNavigationFailed(NavigationFailedArgs args)
        {
            _result.TrySetException(new BrowserNavigationException(args));
            Close();
        }

        /// <summary>
        /// Setting _closed first keeps Close from closing the dialog a second time; if a result has
        /// already been set, this cancellation is ignored.
        /// </summary>
        private void OnClosed()
        {
            _closed = true;
            _result.TrySetException(new BrowserUserCancelledException("The ElleZo dialog was closed"));
        }

        /// <summary>
        /// _closed prevents a second close, whether the first came from the user or from this
        /// class.
        /// </summary>
        private void Close()
        {
            if (!_closed)
            {
                _closed = true;
                _dialog.Close();
            }
        }

        /// <summary>
        /// Reads the query of a URL into a dictionary, unescaping keys and values; a later key
        /// wins over an earlier one.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string url)
        {
            // Returns an empty dictionary for a null URL or one without '?'. The fragment is cut
            // off, empty pairs are skipped, and a key without '=' gets an empty value.
            var result = new Dictionary<string, string>();
            var start = url?.IndexOf('?') ?? -1;
            if (start < 0)
            {
                return result;
            }

            var query = url.Substring(start + 1);
            var fragment = query.IndexOf('#');
            if (fragment >= 0)
            {
                query = query.Substring(0, fragment);
            }

            foreach (var pair in query.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }

                var separator = pair.IndexOf('=');
                var key = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                result[Unescape(key)] = Unescape(value);
            }

            return result;
        }

        private static string Unescape(string value)
        {
            // Plus signs become spaces before unescaping, so an encoded %2B still ends up as a
            // literal plus.
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        /// <summary>
        /// Does nothing before Show. The handlers are detached before the dialog is closed, so
        /// OnClosed does not run for this close, and a task that has no result yet is not completed
        /// by it.
        /// </summary>
        public void Dispose()
        {
            if (_dialog == null)
            {
                return;
            }

            _dialog.Control.UrlNavigating -= OnUrlNavigating;
            _dialog.Control.UrlNavigationFailed -= OnUrlNavigationFailed;
            _dialog.Closed -= OnClosed;
            Close();
        }
    }
}
