using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Autofac;
using StandIns;

namespace App.Tests
{
    internal static class StartedApp
    {
        /// <summary>
        /// The tests' device keeps its data (the app's storage, its preferences) in a folder of this run's own, not in the
        /// user's, where packages a test writes would hide the shipped ones from the start.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void OwnDataFolder()
        {
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Directory.CreateTempSubdirectory("app-tests").FullName);
        }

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

        /// <summary>
        /// The errors (and worse) that the started app logged: the entries of its in-memory log target (its platform's, which
        /// takes every level) at those levels, read as its ANR report reads them.
        /// </summary>
        public static string[] LoggedErrors()
        {
            var contents = "";
            XLog.LogManager.Default.Config.Configure(configs => contents = configs.Select(c => c.Target).OfType<XLog.NET.Targets.InMemoryBufferTarget>().Single().GetContents());
            return System.Text.RegularExpressions.Regex.Split(contents, @"(?m)^(?=\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \| )")
                .Where(entry => entry.Contains(" | ERROR | ") || entry.Contains(" | FATAL | ")).ToArray();
        }

        /// <summary>The activity's bootstrapper: the start's lobby and its end.</summary>
        public static BrivaRix.Android.AndroidBootstrapper Bootstrapper(Activity activity)
        {
            return (BrivaRix.Android.AndroidBootstrapper)typeof(BrivaRix.Android.MainActivity)
                .GetProperty("Bootstrapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(activity);
        }
    }
}
