// Stand-in for a device that runs the app (it stands in for no library): it starts the stand-in
// servers on 127.0.0.1 (the dynamic config's address is printed), then the app installed beside
// it (base.apk and its assemblies; the game server offers the machines below) through ActivityThread.Main, as a device starts an app from its
// launcher, with the dynamic config's address as the launch intent's "config_url" extra; after the given seconds it writes the shown frame to a PNG file, as a screen capture
// does, and ends, else it runs until the activity finishes; Ctrl+C (SIGINT) or SIGTERM finishes the activity and ends it.
//   dotnet run --project stubs/AndroidHost -p:App=../../PART/PART.csproj -- [--port FIRST] [--resources DIR] [--seconds N --screencap FILE.png]
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Android.App;
using StandIns;

namespace AndroidHost
{
    public static class Program
    {
        /// <summary>
        /// The machines the game server offers, one at least of each kind that the lobby opens by its own path: those on their
        /// builders (4 to 240), an older video slot where no builder stands (9) and a MAAS machine on its builder factory (405).
        /// </summary>
        private static readonly int[] Machines = { 4, 9, 45, 51, 53, 73, 91, 123, 124, 240, 405 };

        public static async Task<int> Main(string[] args)
        {
            int port = 0, seconds = 0;
            string resources = Path.Combine(AppContext.BaseDirectory, "resources"), screencap = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--resources": resources = args[i + 1]; break;
                    case "--seconds": seconds = int.Parse(args[i + 1]); break;
                    case "--screencap": screencap = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            Directory.CreateDirectory(resources);
            await using var servers = await StandInServers.StartAsync(port, resources, Machines);
            Console.WriteLine("stand-in servers up; dynamic config at " + servers.ConfigUrl);
            var extras = new Android.OS.Bundle();
            extras.PutString("config_url", servers.ConfigUrl);
            var activity = ActivityThread.Main(extras);
            Console.WriteLine("started " + activity.GetType().FullName);
            // Ctrl+C (SIGINT) or SIGTERM: the activity finishes and the host ends, as it does after the given seconds.
            var stop = new TaskCompletionSource();
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
            void Stop(PosixSignalContext context)
            {
                context.Cancel = true;
                stop.TrySetResult();
            }
            var shot = true;
            if (screencap == null)
            {
                while (!activity.IsDestroyed && !stop.Task.IsCompleted)
                    await Task.Delay(500);
            }
            else
            {
                await Task.WhenAny(Task.Delay(TimeSpan.FromSeconds(seconds)), stop.Task);
                shot = ActivityThread.Screencap(Path.GetFullPath(screencap), TimeSpan.FromSeconds(30));
                Console.WriteLine(shot ? "frame written to " + Path.GetFullPath(screencap) : "no frame was drawn");
            }
            activity.Finish();
            for (var i = 0; i < 20 && !activity.IsDestroyed; i++)
                await Task.Delay(250);
            // The app's process ends with its activity, as the device's activity manager ends it
            // (threads that the app left running, such as its audio device's, end with it).
            Environment.Exit(shot ? 0 : 1);
            return shot ? 0 : 1;
        }
    }
}
