using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Autofac;
using Evtero.Storage;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Machines;
using Slots.Common.Screen;
using StandIns;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot;

namespace App.Tests
{
    public class MachineTests
    {
        /// <summary>A machine's package as the device keeps a downloaded one: a zip in the app's storage.</summary>
        private static void WritePackage(string folder, string name, IDictionary<string, string> files)
        {
            var path = Path.Combine(folder, name + ".zip");
            File.Delete(path);
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var file in files)
            {
                using var writer = new StreamWriter(zip.CreateEntry(file.Key, CompressionLevel.NoCompression).Open());
                writer.Write(file.Value);
            }
        }

        [Fact]
        public async Task The_apps_container_builds_the_lobbys_machines_through_the_machines_factory_or_as_older_video_slots()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, 51);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var game = container.Resolve<SlotsGame>();
                var storage = game.Platform.FileSystem.GetFolderPath(SpecialFolder.AppStorage);
                Directory.CreateDirectory(storage);
                WritePackage(storage, "game_common", new Dictionary<string, string>
                {
                    ["slot/nre/default_config.json"] = "{}",
                    ["slot/nre/game_config_51.json"] = "{}",
                });
                WritePackage(storage, "game51", new Dictionary<string, string>());

                // What the lobby opens a machine with (LobbyController's createMachine).
                var createMachine = container.Resolve<Func<GameSubType, IPlugin>>();
                var machine = await container.Resolve<IDispatcher>().ToGameThreadAsync(() => createMachine(new GameSubType { gameSubTypeId = 51 }));

                var slot = Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(machine);
                // Slot51's own builder made it: its footer shows a multiplier.
                Assert.IsType<FooterWithMultiplierComponent>(slot.FooterComponent);

                // A machine with no builder is its older video slot, on its own package's controls.
                WritePackage(storage, "game32", new Dictionary<string, string>());
                var videoSlot = await container.Resolve<IDispatcher>().ToGameThreadAsync(() => createMachine(new GameSubType { gameSubTypeId = 32 }));
                Assert.IsType<VideoSlot32>(videoSlot);
            }
            finally
            {
                activity.Finish();
            }
        }
    }
}
