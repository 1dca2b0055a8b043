using System.Threading.Tasks;
using Android.App;
using Autofac;
using StandIns;

namespace App.Tests
{
    internal static class StartedApp
    {
        /// <summary>The app started from its manifest against the stand-in servers (and Sentry's, where a DSN is given), once its container is built.</summary>
        public static async Task<(Activity Activity, IContainer Container)> StartAsync(StandInServers servers, string sentryDsn = null)
        {
            var extras = new Android.OS.Bundle();
            extras.PutString("config_url", servers.ConfigUrl);
            extras.PutString("sentry_dsn", sentryDsn);
            var activity = ActivityThread.Main(extras);
            IContainer container = null;
            for (var i = 0; i < 300 && (container = StartTests.ContainerOf(activity)) == null; i++)
                await Task.Delay(100);
            if (container == null)
                activity.Finish();
            Assert.NotNull(container);
            return (activity, container);
        }

        /// <summary>The activity's bootstrapper: the start's lobby and its end.</summary>
        public static BrivaRix.Android.AndroidBootstrapper Bootstrapper(Activity activity)
        {
            return (BrivaRix.Android.AndroidBootstrapper)typeof(BrivaRix.Android.MainActivity)
                .GetProperty("Bootstrapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(activity);
        }
    }
}
