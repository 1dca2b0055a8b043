/*
 * Opens the Android browser dialog from AndroidBrowserPlatformService on a local TestServer and
 * checks what its Control events and close handling report against what the server actually
 * received. The site records each requested path in a shared queue, so a test can compare the
 * events with the server's real request order. Each test subscribes TaskCompletionSources to the
 * events before Show, so an early event is not missed, then awaits them within Wait.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Browser.Ng.Android;
using Browser.Ng.Dialogs;

namespace Android.Tests
{
    public class BrowserTests
    {
        /// <summary>
        /// Upper bound for each awaited event; WaitAsync throws a TimeoutException past it, so a
        /// missing event fails the test instead of hanging it.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>Answers /start with a redirect to /landing, /missing with 404, anything else with a page.</summary>
        static TestServer Site(ConcurrentQueue<string> paths) => new TestServer(async context => {
            // Path and query are recorded together, so the redirect target appears as
            // "/landing?exitCode=0", the form the tests compare against.
            var path = context.Request.Url.PathAndQuery;
            paths.Enqueue(path);
            if (path == "/start") {
                // The Location is relative; the tests expect the browser to resolve it against
                // server.Url, giving server.Url + "landing?exitCode=0".
                context.Response.StatusCode = 302;
                context.Response.RedirectLocation = "/landing?exitCode=0";
                return;
            }
            context.Response.StatusCode = path == "/missing" ? 404 : 200;
            var page = Encoding.UTF8.GetBytes("<html><body>page</body></html>");
            context.Response.ContentType = "text/html";
            await context.Response.OutputStream.WriteAsync(page);
        });

        static IBrowserDialog Open(string url) =>
            new AndroidBrowserPlatformService(Application.Context).CreateBrowserDialog(url, TimeSpan.FromSeconds(5), null);

        [Fact]
        public async Task BrowserActivityOpensTheUrlFollowsTheRedirectAndReportsNavigation()
        {
            var paths = new ConcurrentQueue<string>();
            using var server = Site(paths);
            var dialog = Open(server.Url + "start");
            var navigating = new TaskCompletionSource<string>();
            var navigated = new TaskCompletionSource<string>();
            dialog.Control.UrlNavigating += args => navigating.TrySetResult(args.Url);
            dialog.Control.UrlNavigated += url => navigated.TrySetResult(url);

            dialog.Show();

            // TrySetResult keeps only the first URL, so this shows that the first UrlNavigating
            // reported is the redirect target and not the /start page.
            Assert.Equal(server.Url + "landing?exitCode=0", await navigating.Task.WaitAsync(Wait));
            Assert.Equal(server.Url + "landing?exitCode=0", await navigated.Task.WaitAsync(Wait));
            Assert.Equal(server.Url + "landing?exitCode=0", dialog.Control.Url);
            // Exactly two requests, in this order: the redirect was followed once and nothing was
            // fetched twice.
            Assert.Equal(new[] { "/start", "/landing?exitCode=0" }, paths.ToArray());
        }

        [Fact]
        public async Task HandledNavigationIsNotLoaded()
        {
            var paths = new ConcurrentQueue<string>();
            using var server = Site(paths);
            var dialog = Open(server.Url + "start");
            var handled = new TaskCompletionSource<string>();
            var navigated = false;
            // Marking the redirect handled should stop the dialog from loading it, so the server
            // should only ever see /start.
            dialog.Control.UrlNavigating += args => { args.Handled = true; handled.TrySetResult(args.Url); };
            dialog.Control.UrlNavigated += _ => navigated = true;

            dialog.Show();

            Assert.Equal(server.Url + "landing?exitCode=0", await handled.Task.WaitAsync(Wait));
            // A 300 ms grace period gives a load that slipped through time to raise UrlNavigated
            // or reach the server before the negative checks run.
            await Task.Delay(300);
            Assert.False(navigated);
            Assert.Equal(new[] { "/start" }, paths.ToArray());
        }

        [Fact]
        public async Task HttpErrorOfThePageIsReportedAsNavigationFailure()
        {
            using var server = Site(new ConcurrentQueue<string>());
            var dialog = Open(server.Url + "missing");
            var failed = new TaskCompletionSource<NavigationFailedArgs>();
            dialog.Control.UrlNavigationFailed += args => failed.TrySetResult(args);

            dialog.Show();

            var failure = await failed.Task.WaitAsync(Wait);
            // The failure carries the HTTP status of the page, 404 here, along with the URL that
            // failed.
            Assert.Equal(404, failure.ErrorCode);
            Assert.Equal(server.Url + "missing", failure.Url);
        }

        [Fact]
        public async Task CloseFinishesTheActivityUnlessAClosingHandlerTakesItOver()
        {
            using var server = Site(new ConcurrentQueue<string>());
            var dialog = Open(server.Url + "page");
            var navigated = new TaskCompletionSource<string>();
            var closed = new TaskCompletionSource<bool>();
            dialog.Control.UrlNavigated += url => navigated.TrySetResult(url);
            dialog.Closed += () => closed.TrySetResult(true);
            dialog.Show();
            // Close is only tried once the page has loaded, so closing is not mixed up with the
            // initial load.
            await navigated.Task.WaitAsync(Wait);

            var takeOver = true;
            // The handler reads takeOver on every Close, so flipping the flag later changes the
            // outcome without subscribing again.
            dialog.Closing += args => args.Handled = takeOver;
            dialog.Close();
            await Task.Delay(300);
            Assert.False(closed.Task.IsCompleted);

            takeOver = false;
            // With takeOver now false, Handled stays false and this Close should finish the
            // activity and raise Closed.
            dialog.Close();
            Assert.True(await closed.Task.WaitAsync(Wait));
        }
    }
}
