/*
 * Starts the whole app against StandInServers and checks its ad SDK setup. The ad exchange gets an
 * app key shortly after start. Once the game session gets a user, the ad analytics SDK is
 * configured with that user, the local key, advertising-id collection off and the container's
 * listener.
 */
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Com.Perion.Lightbox;
using Com.Soomla.Traceback;
using Slots.Common;
using StandIns;
using ZALVETIA.Android.AdvertisingAnalytics;

namespace App.Tests
{
    public class AdvertisingTests
    {
        [Fact]
        public async Task The_ad_exchange_starts_with_the_app_and_ad_analytics_take_the_next_sessions_user()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                // The key is set asynchronously after start, so this polls up to 100 times at 100
                // ms, about ten seconds.
                for (var i = 0; i < 100 && LightboxOpenSDK.Instance.AppKey == null; i++)
                    await Task.Delay(100);
                Assert.NotNull(LightboxOpenSDK.Instance.AppKey);

                // Setting SessionInfo is what hands user id 42 to the ad analytics, which holds it
                // as the string "42".
                container.Resolve<GameSession>().SessionInfo = new SessionInfo { userDbId = 42 };

                Assert.Equal("local-soomla-key", SoomlaTraceback.Instance.AppKey);
                Assert.Equal("42", SoomlaTraceback.Instance.Config.UserId);
                Assert.False(SoomlaTraceback.Instance.Config.CollectAdvertisingId);
                Assert.Same(container.Resolve<AndroidSoomlaTracebackListener>(), SoomlaTraceback.Instance.AdListener);
            }
            finally
            {
                activity.Finish();
            }
        }
    }
}
