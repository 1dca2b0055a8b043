using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Autofac;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Storage;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Machines;
using Slots.Common.Screen;
using StandIns;
using ZALVETIA.Common.UserInterface.Lobby;
using ZALVETIA.Common.UserInterface.Plugin;
using ZALVETIA.Machines;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.VideoSlot.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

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

        /// <summary>
        /// A machine's package with its scenes and win lines as blank placeholders (stubs/PlaceholderArt's list: "scene
        /// PATH", then the nodes that the machine looks up; "polyline PATH COUNT").
        /// </summary>
        private static void WritePlaceholderPackage(string folder, string name, string scenes, IDictionary<string, string> files = null)
        {
            var content = Directory.CreateTempSubdirectory("package").FullName;
            var list = Path.Combine(content, "scenes.txt");
            File.WriteAllText(list, scenes);
            Assert.Equal(0, PlaceholderArt.Program.Main(new[] { list, Path.Combine(content, "package") }));
            foreach (var file in files ?? new Dictionary<string, string>())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(content, "package", file.Key)));
                File.WriteAllText(Path.Combine(content, "package", file.Key), file.Value);
            }
            File.Delete(Path.Combine(folder, name + ".zip"));
            ZipFile.CreateFromDirectory(Path.Combine(content, "package"), Path.Combine(folder, name + ".zip"));
        }

        /// <summary>The running game's wait for a condition (it runs on the game's own thread).</summary>
        private static async Task WaitUntil(Func<bool> done, string what, int tenths = 300)
        {
            for (var i = 0; i < tenths && !done(); i++)
                await Task.Delay(100);
            Assert.True(done(), "timed out waiting until " + what);
        }

        /// <summary>
        /// The server's spins on its own strips from now on open no feature (bonus, free spins, wheel) and win nothing, which they
        /// otherwise may (about one in twenty opens a bonus or wheel; a win can equal the bet): each takes its bet, so the balance's
        /// change tells that it was answered, and the machine ends it in idle.
        /// </summary>
        private static void PlainSpins(MachineConfiguration configuration)
        {
            (configuration.BonusForIcons, configuration.ScattersForFreeSpins, configuration.WheelForIcons) = (int.MaxValue, int.MaxValue, int.MaxValue);
            foreach (var icon in configuration.Prizes.Keys.ToList())
                configuration.Prizes[icon] = new int[configuration.Prizes[icon].Length];
        }

        /// <summary>
        /// A finger's down and up (or the actions given) on a button, at its touch area's middle, as the device hands them to
        /// the activity.
        /// </summary>
        private static async Task TouchAsync(Android.App.Activity activity, IDispatcher dispatcher, ButtonNode button, params MotionEventActions[] actions)
        {
            var at = await dispatcher.ToGameThreadAsync(() => button.TransformModel.WorldTransform.Position);
            var area = button.TouchableArea;
            foreach (var action in actions.Length > 0 ? actions : new[] { MotionEventActions.Down, MotionEventActions.Up })
                Assert.True(activity.OnTouchEvent(MotionEvent.Obtain(0, 0, action, at.X + area.X + area.Width / 2, at.Y + area.Y + area.Height / 2, 0)));
        }

        /// <summary>A finger's down and up on an older (V2) scene's button, at its touch area's middle.</summary>
        private static async Task TouchAsync(Android.App.Activity activity, IDispatcher dispatcher, Evtero.Scene.V2.Widgets.Button button)
        {
            var (at, area) = await dispatcher.ToGameThreadAsync(() => (button.TransformModel.WorldTransform.Position, button.TouchableArea));
            foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                Assert.True(activity.OnTouchEvent(MotionEvent.Obtain(0, 0, action, at.X + area.X + area.Width / 2, at.Y + area.Y + area.Height / 2, 0)));
        }

        [Fact]
        public async Task A_machine_opened_from_the_started_lobby_loads_in_the_plugin_screen_and_spins_against_the_game_server()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, 51);
            // No scatter gives free spins, and only five of the best paying icon pay on a line: fifteen times the total bet, a big win.
            var configuration = servers.Game.Configuration(51);
            configuration.ScattersForFreeSpins = int.MaxValue;
            foreach (var icon in configuration.Prizes.Keys.ToList())
                configuration.Prizes[icon] = new int[5];
            configuration.Prizes[configuration.Prizes.Keys.Max()][4] = 15 * configuration.Lines.Count;
            // (The server refuses its first start: the machine asks again, a second later.)
            configuration.StartsRefused = 1;
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var game = container.Resolve<SlotsGame>();

                // The lobby's start has put the machine's icon in its all-slots row: a finger's touch on it, as the device hands
                // it to the activity, opens the machine.
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == "Game51").FindById<ButtonNode>("Button"));
                await WaitUntil(() => container.Resolve<LobbyController>().OpenedMachine != null, "the touched icon opens its machine");
                var slot = Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(container.Resolve<LobbyController>().OpenedMachine);
                Assert.Contains(slot, container.Resolve<PluginScreen>().SceneObject.Children);
                Assert.Contains(container.Resolve<PluginScreen>().SceneObject, game.Children);
                await WaitUntil(() => slot.Active && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), "the machine has started");
                // The lobby under the machine is hidden: a touch where its icon lies reaches no icon (the machine stays open).
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == "Game51").FindById<ButtonNode>("Button"));
                Assert.Same(slot, await dispatcher.ToGameThreadAsync(() => container.Resolve<LobbyController>().OpenedMachine));

                // A tap on the first reel (the engine's tap gesture, read by the cheat area over the reels) picks the Line cheat:
                // its line (the best paying icon's) wins; the program has big wins on, so the machine plays the big win, telling its
                // host, and goes on to idle.
                var bigWins = new List<ZALVETIA.Machines.ExtraWinType>();
                slot.ExtraWinGained += (awaiter, type, args) => bigWins.Add(type);
                var cheatArea = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)slot.ReelsGame.GameEnvironment).CheatArea;
                var reels = await dispatcher.ToGameThreadAsync(() => cheatArea.TransformModel.WorldTransform.Position);
                foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                    Assert.True(activity.OnTouchEvent(MotionEvent.Obtain(0, 0, action, reels.X + 5, reels.Y + 5, 0)));
                await WaitUntil(() => cheatArea.LastCheat == Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line, "the tap picks the Line cheat");
                // A touch on the footer's spin button spins.
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => bigWins.Count == 1 && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), "the big win is played");
                // (a big win, or a mega win where another line wins beside the cheat's: the server's win type)
                Assert.Equal(ZALVETIA.Machines.Slot.ExtraWinsComponents.ExtraWinHelper.IsMegaWin(slot.ReelsGame.CurrentResponse.WinType)
                    ? ZALVETIA.Machines.ExtraWinType.MegaWin : ZALVETIA.Machines.ExtraWinType.BigWin, bigWins[0]);
                var bet = GameServer.StartingBalance + slot.ResponseWrapper.SpinResult.winAmount - servers.Game.Balance;
                // The spin's bet times the answer's experience multiplier is the player's experience.
                Assert.Equal(bet, container.Resolve<ExperienceController>().Experience);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        [Fact]
        public async Task The_devices_back_key_takes_an_open_machine_off_the_plugin_screen_back_to_the_lobby()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, 51);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == "Game51").FindById<ButtonNode>("Button"));
                await WaitUntil(() => lobby.OpenedMachine != null, "the touched icon opens its machine");
                var slot = Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(lobby.OpenedMachine);
                await WaitUntil(() => slot.Active && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), "the machine has started");

                // The back key, pressed and let go, as the device hands it to the activity: the game takes it as it goes down (the
                // plugin screen on the navigation stack closes the machine), and the lobby shows. (The view reports neither as
                // taken, as the game takes keys asynchronously: the release finishes the activity, as a device's does, and the
                // game's thread ends with it, so nothing here waits on that thread after it. The release comes once the press is
                // taken, as a finger's does: sent at once, it could finish the activity before the game's thread took the press.)
                activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
                await WaitUntil(() => lobby.OpenedMachine == null, "the back key closes the machine");
                activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
                Assert.True(slot.IsDisposed);
                Assert.Empty(container.Resolve<PluginScreen>().SceneObject.Children);
                Assert.False(bootstrapper.Lobby.Hidden);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        [Fact]
        public async Task The_lobbys_button_shown_over_an_open_machine_takes_the_player_back_to_the_lobbys_row_where_another_machine_opens()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, 51, 91);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                ButtonNode Icon(int machine) => bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button");
                bool Started(int machine) => lobby.OpenedMachine is GraphicsSlotGame<BaseReelsGame> { Active: true } slot && slot.SubGameId == machine
                    && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle);
                await TouchAsync(activity, dispatcher, Icon(51));
                await WaitUntil(() => Started(51), "the touched icon's machine has started");
                var opened = (GraphicsSlotGame<BaseReelsGame>)lobby.OpenedMachine;

                // The lobby's button stands over the machine, the rest of the lobby hidden under it: a touch on it closes the
                // machine, and the lobby's row shows again, where a touch on another machine's icon opens that one.
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.SceneObject.FindById<ButtonNode>("LobbyBtn"));
                await WaitUntil(() => lobby.OpenedMachine == null, "the lobby's button closes the machine");
                Assert.True(opened.IsDisposed);
                static bool Shown(AbstractNode node) => node == null || node.Visible && Shown(node.Parent);
                Assert.True(Shown(bootstrapper.Lobby.AllSlotsHolder));
                await TouchAsync(activity, dispatcher, Icon(91));
                await WaitUntil(() => Started(91), "the touched icon opens its machine, and it starts");
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>The loading screen's scenes: the older scene form (V2), or V1 where a video slot asks for it.</summary>
        private const string V2Loading = "{\"root\": {\"type\": \"sceneObject\"}}", V1Loading = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {}}";

        [Theory]
        // Then a big win, which the host presents.
        [InlineData(32, V2Loading)]
        // Its class names the machine after its number (VideoSlot56Hockey).
        [InlineData(56, V2Loading)]
        // Its loading screen on V1, its slot with its own lines' file.
        [InlineData(7, V1Loading)]
        // Their slots are the common slot (9, 31, 36, 43) or the touchable one (6, 8, 26, 30, 41, 48), no file holding their own
        // (9's packages those that the app ships: no loading scene given).
        [InlineData(9, null)]
        [InlineData(31, V2Loading)]
        [InlineData(36, V2Loading)]
        [InlineData(43, V2Loading)]
        [InlineData(6, V1Loading)]
        [InlineData(8, V2Loading)]
        [InlineData(26, V2Loading)]
        [InlineData(30, V2Loading)]
        [InlineData(41, V2Loading)]
        [InlineData(48, V2Loading)]
        // Its plug-in reads its flipping wilds' executor (the test's holds no element).
        [InlineData(35, V2Loading)]
        // Its own slot (free spins' scene with a cannon a reel) and footer (Footer12).
        [InlineData(12, V2Loading)]
        // Its own slot (Slot3: respins' background, scatter show) on V1's loading screen.
        [InlineData(3, V1Loading)]
        // Its intro over the reels as it is made (slot/popups/start, V2), played to its state's end (anim), on V1's loading screen.
        [InlineData(40, V1Loading)]
        // Its own slot (Slot14: its free spins' frames and its anticipation's lights, their sprites and tweens blank).
        [InlineData(14, V2Loading)]
        // Its own slot (Slot21) and its songs (slot/sounds/song_0 to song_5, blank), one a spin.
        [InlineData(21, V2Loading)]
        // Their own slots: 17's (its own lines' file, the calculated lines before it); 19's (its start video, slot/wolf.bik, its free
        // spins' night in no scene here), 22's and 23's (their scatters' blur, in no scene here), on V1's loading screen.
        [InlineData(17, V2Loading)]
        [InlineData(19, V1Loading)]
        [InlineData(22, V1Loading)]
        [InlineData(23, V1Loading)]
        // The common slot and footer under their own plug-ins: 16's (its iPad shift alone) and 34's (its free spins' scatter line's cycles alone).
        [InlineData(16, V2Loading)]
        [InlineData(34, V2Loading)]
        public async Task A_machine_with_no_builder_opens_from_the_lobby_as_its_older_video_slot_loads_and_spins(int machine, string loadingScene)
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            // Plain spins, none won (no bonus either); the video slot draws an icon a pay table item by its id: the pay table names each, 0 to the scatter.
            var configuration = servers.Game.Configuration(machine);
            (configuration.ScattersForFreeSpins, configuration.BonusForIcons) = (int.MaxValue, int.MaxValue);
            for (var icon = 0; icon <= configuration.ScatterIcon; icon++)
                configuration.Prizes[icon] = new int[5];
            // 35 lays a stacked wild (its slot_addition scenes, none in the test's package) on a reel that shows three wilds (2): no strip holds three in a row.
            foreach (var strip in machine == 35 ? configuration.Reels : new List<List<int>>())
                for (var i = 0; i < strip.Count; i++)
                    if (strip[i] == 2 && strip[(i + 1) % strip.Count] == 2 && strip[(i + 2) % strip.Count] == 2)
                        strip[i] = 1;
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var game = container.Resolve<SlotsGame>();
                var storage = game.Platform.FileSystem.GetFolderPath(SpecialFolder.AppStorage);
                Directory.CreateDirectory(storage);
                var common = new Dictionary<string, string>
                {
                    ["slot/game_config.json"] = "{\"staticConfig\": {\"reels\": " + Newtonsoft.Json.JsonConvert.SerializeObject(configuration.Reels)
                        + ", \"reelsHeight\": [3, 3, 3, 3, 3]}, \"stopConfig\": {}}",
                };
                // 21's songs, blank (no sound decodes from them).
                for (var song = 0; song <= 5; song++)
                    common[$"slot/sounds/song_{song}.ogg"] = "";
                // (9 opens on the packages that the start ships)
                if (loadingScene != null)
                    WritePackage(storage, $"game{machine}_common", common);
                // Its loading scene (the older scene form, V2) and slot scene (V1: its background, the container, a placeholder a cell) beside the footer's placeholder.
                if (loadingScene != null)
                    WritePlaceholderPackage(storage, $"game{machine}", "scene Footer/sceneFooter.object\nContainerNode root\n"
                    + string.Concat(new[] { "win_text", "total_bet_text", "freespins_text" }.Select(id => $"  BitmapTextNode {id}\n"))
                    + string.Concat(new[] { "win_holder", "freespin_holder", "collectibles_holder", "upgrade_btn_info_tooltip_holder", "auto_spin_panel" }.Select(id => $"  ControlNode {id}\n"))
                    + string.Concat(new[] { "spin_button 432,680,160x80", "stop_button 602,680,160x80", "increase_button 100,680,80x80", "decrease_button 10,680,80x80" }.Select(id => $"  ButtonNode {id}\n")),
                    new Dictionary<string, string>
                    {
                        ["loading/scene.object"] = loadingScene,
                        ["slot/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {\"bg.sprite\": {\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {\"w\": 800, \"h\": 600}}, \"container\": {\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {\"w\": 1024, \"h\": 768}}"
                            // The scatter's dim placeholder of the selectable slots (48's is darkscatter); 14's free spins' frames and its reels' frames.
                            + string.Concat(new[] { "scatter", "darkscatter", "frame1", "frame2", "frame3", "frame4", "frame5" }.Select(id => $", \"{id}.placeholder\": {{\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {{\"w\": 1024, \"h\": 768}}}}"))
                            + string.Concat(new[] { "framefree1", "framefree2" }.Select(id => $", \"{id}.sprite\": {{\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {{\"w\": 100, \"h\": 100}}}}"))
                            + string.Concat(Enumerable.Range(1, 3).SelectMany(row => Enumerable.Range(1, 5).Select(reel =>
                                $", \"slot{row}{reel}.placeholder\": {{\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {{\"w\": 100, \"h\": 100}}}}")))
                            + string.Concat(Enumerable.Range(1, configuration.Lines.Count).Select(line =>
                                $", \"linebtn{line}.button\": {{\"type\": \"button\", \"parent\": \"root\", \"size\": {{\"w\": 20, \"h\": 20}}}}")) + "}}",
                        ["slot/slot.json"] = "{\"lineWidth\": 6}",
                        ["slot/stateMachineExecutor.xml"] = "<Execute/>",
                        ["slot/icons.json"] = "{\"offsets\": []}",
                        ["slot/calculated_lines.json"] = "{\"lines\": [" + string.Join(", ", Enumerable.Range(1, configuration.Lines.Count).Select(line =>
                            $"{{\"number\": {line}, \"color\": \"ffffffff\", \"refractions\": [{{\"x\": 100, \"y\": {line * 10}}}, {{\"x\": 600, \"y\": {line * 10}}}]}}")) + "]}",
                        // 12's free spins' scene (V1): its size, a cannon a reel with its shot's video.
                        ["slot/free-spins/scene.object"] = "{\"header\": {\"type\": \"SceneDescription\"}, \"resource\": {\"scene.object\": {\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {\"w\": 1024, \"h\": 768}}"
                            + string.Concat(Enumerable.Range(0, 5).Select(reel => $", \"cannon_{reel}\": {{\"type\": \"placeholder\", \"parent\": \"root\", \"size\": {{\"w\": 100, \"h\": 100}}}}"
                                + $", \"gun{reel}\": {{\"type\": \"video\", \"parent\": \"cannon_{reel}\", \"video\": \"slot/free-spins/gun.bik\", \"size\": {{\"w\": 100, \"h\": 100}}}}")) + "}}",
                        // 19's start video (a Bink header: two 8x8 frames at 10 a second).
                        ["slot/wolf.bik"] = "BIKi" + string.Concat(new[] { 36, 2, 0, 2, 8, 8, 10, 1, 0, 0 }.Select(value => $"{(char)value}\0\0\0")),
                        // 40's intro (V2): a state (anim) whose action, half a second, is invented.
                        ["slot/popups/start/scene.object"] = "{\"root\": {\"type\": \"scene\", \"animation\": \"slot/popups/start/actions.json\", \"statemachine\": \"slot/popups/start/states.json\"}}",
                        ["slot/popups/start/actions.json"] = "{\"wait\": {\"type\": \"Discrete\", \"property\": \"PositionX\", \"value\": 0, \"duration\": 0.5, \"operation\": \"Set\"}}",
                        ["slot/popups/start/states.json"] = "{\"mode\": \"Exclusive\", \"initial\": \"anim\", \"states\": {\"anim\": {\"type\": \"state\", \"onEnter\": \"wait\"}}}",
                    }.Concat(Frames()).ToDictionary(f => f.Key, f => f.Value));

                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var icon = bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button");
                var screen = container.Resolve<PluginScreen>().SceneObject;
                object loading = null;
                await dispatcher.ToGameThreadAsync(() =>
                {
                    icon.DoClick();
                    loading = ((VideoSlotPlugin)container.Resolve<LobbyController>().OpenedMachine).LoadingScene;
                    Assert.Contains(loading, screen.Children);
                });
                var plugin = Assert.IsAssignableFrom<VideoSlotPlugin>(container.Resolve<LobbyController>().OpenedMachine);
                Assert.StartsWith($"VideoSlot{machine}", plugin.GetType().Name);
                // Its loading screen shows on the plugin screen until its scene takes its place and it starts.
                await WaitUntil(() => plugin.IsStarted, "the video slot has started");
                await dispatcher.ToGameThreadAsync(() =>
                {
                    Assert.Contains(plugin.Scene, screen.Children);
                    Assert.DoesNotContain(loading, screen.Children);
                });
                if (machine == 40)
                {
                    // Its intro, over a fade, is taken off a second after its state's end.
                    var fades = () => ((Evtero.Scene.V2.SceneObject)plugin.Scene).FindByType<Evtero.Ext.Scene.FadeSceneObject>().Count;
                    Assert.Equal(1, fades());
                    await WaitUntil(() => fades() == 0, "its intro has played");
                }

                var reported = new List<double>();
                plugin.PointsChanged += (s, e) => reported.Add(e.Count);
                // A touch on the footer's spin button spins: the bet taken as the spin starts, then the win (none) once the reels stop.
                await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => reported.Count == 2, "the reels stop after a spin");
                Assert.Equal(new[] { -(double)(GameServer.StartingBalance - servers.Game.Balance), 0 }, reported);
                if (machine == 32)
                {
                    // The Line cheat's icon, the best paying but the scatter (whose prize the start's pay table has named), pays a big
                    // (or mega) win: the host presents it, which unpauses the plug-in, its lines show, it goes on to idle and spins on.
                    configuration.Prizes.Remove(configuration.ScatterIcon);
                    configuration.Prizes[configuration.Prizes.Keys.Max()][4] = 15 * configuration.Lines.Count;
                    var bigWins = new List<ZALVETIA.Machines.ExtraWinType>();
                    plugin.ExtraWinGained += (type, args) => bigWins.Add(type);
                    container.Resolve<IEventAggregator>().SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.CheatEvent(
                        Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Line));
                    await dispatcher.ToGameThreadAsync(plugin.Footer.SlotFooter.SpinButton.DoClick);
                    await WaitUntil(() => bigWins.Count == 1 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the big win is presented and the machine is idle");
                    // A finger drawn down the reels spins too.
                    foreach (var (action, y) in new[] { (MotionEventActions.Down, 300), (MotionEventActions.Move, 400), (MotionEventActions.Up, 400) })
                        Assert.True(activity.OnTouchEvent(MotionEvent.Obtain(0, 0, action, 400, y, 0)));
                    await WaitUntil(() => reported.Count == 6, "the machine spins on");

                    // A spin that levels the player up (its experience earned): the host lets the level up go on, it goes on to idle and spins on.
                    configuration.EarnsExperience = true;
                    var levelUps = new List<LevelChangedEventArgs>();
                    plugin.LevelChanged += (awaiter, args) => levelUps.Add(args);
                    await dispatcher.ToGameThreadAsync(plugin.Footer.SlotFooter.SpinButton.DoClick);
                    await WaitUntil(() => levelUps.Count == 1 && !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the level up is let go and the machine is idle");
                    Assert.NotNull(levelUps[0].Rewards);
                    await dispatcher.ToGameThreadAsync(plugin.Footer.SlotFooter.SpinButton.DoClick);
                    await WaitUntil(() => reported.Count == 10, "the machine spins on");

                    // The player's coins spent, a spin is refused: the plug-in asks its host for the coins' store (BuyCoinsHandler),
                    // which the lobby does not hold; no spin is asked, and the machine stays idle.
                    await WaitUntil(() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle");
                    var session = container.Resolve<GameSession>();
                    session.AddToCoinsFromSlot(-session.CurrentCoins);
                    var balance = servers.Game.Balance;
                    await dispatcher.ToGameThreadAsync(plugin.Footer.SlotFooter.SpinButton.DoClick);
                    await Task.Delay(500);
                    Assert.Equal(10, reported.Count);
                    Assert.Equal(balance, servers.Game.Balance);
                    Assert.False(plugin.Footer.SlotFooter.IncreaseButton.Disabled);

                    // Held (the engine's long touch), the spin button opens the auto spins' panel.
                    var panel = plugin.Footer.SlotFooter.RootComponent.FindById<ContainerNode>("auto_spin_panel");
                    await WaitUntil(() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle");
                    await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton, MotionEventActions.Down);
                    await WaitUntil(() => panel.Visible, "the held spin button opens the auto spins' panel");
                    await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton, MotionEventActions.Up);
                }

                if (machine == 9)
                {
                    // Its wild (2) on every line, then three scatters: the free spins play on their own and end on their results
                    // popup (the shipped package's, blank), which a touch on its close button takes off; it is idle again.
                    configuration.Prizes[2] = new[] { 0, 0, 4, 10, 40 };
                    configuration.ScattersForFreeSpins = 3;
                    var strips = configuration.Reels;
                    foreach (var shown in new[] { 2, configuration.ScatterIcon })
                    {
                        await WaitUntil(() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle");
                        configuration.Reels = strips.Select((strip, reel) => shown == 2 || reel < 3 ? Enumerable.Repeat(shown, strip.Count).ToList() : strip).ToList();
                        var balance = servers.Game.Balance;
                        await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton);
                        await WaitUntil(() => servers.Game.Balance != balance, "the spin is answered");
                        configuration.Reels = strips;
                    }
                    Evtero.Scene.V2.Widgets.Button close = null;
                    await WaitUntil(() => (close = dispatcher.ToGameThreadAsync(() => ((Evtero.Scene.V2.SceneObject)plugin.Scene)
                        .FindById<Evtero.Scene.V2.Widgets.Button>("closeButton")).Result) != null, "the free spins' results show", 1200);
                    await TouchAsync(activity, dispatcher, close);
                    await WaitUntil(() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle again");
                }

                // Back to the lobby: the machine is taken off the plugin screen and destroyed.
                await dispatcher.ToGameThreadAsync(container.Resolve<LobbyController>().CloseMachine);
                Assert.True(plugin.IsDisposed);
                Assert.Empty(screen.Children);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// 14's anticipation's lights: their sprites (a blank picture each, an 8x8 frame) and tweens (a short visible step);
        /// the win lines' sprite (slot/line.sprite, as blank: 32's big win draws its lines).
        /// </summary>
        private static Dictionary<string, string> Frames()
        {
            const string blank = "{\"meta\": {\"image\": \"blank.svg\"}, \"frames\": [{\"frame\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 8}, "
                + "\"spriteSourceSize\": {\"x\": 0, \"y\": 0}, \"sourceSize\": {\"w\": 8, \"h\": 8}}]}";
            var files = new Dictionary<string, string>
            {
                ["slot/blank.svg"] = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"8\" height=\"8\"/>",
                ["slot/line.sprite"] = blank,
            };
            foreach (var tween in new[] { "shine1", "shine2" })
                files[$"slot/{tween}.tween"] = "{\"header\": {\"type\": \"Animation\"}, \"resource\": {\"shine\": {\"iterations\": 1, \"visible\": {\"frames\": [{\"time\": 0, \"value\": true}, {\"time\": 0.05, \"value\": true}]}}}}";
            foreach (var frame in new[] { 1, 2, 5 })
                for (var light = 1; light <= 8; light++)
                    files[$"slot/_i_frame{frame}{light}.spr"] = blank;
            return files;
        }

        [Fact]
        public async Task The_apps_container_builds_the_lobbys_machines_through_the_machines_factory()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, 51);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                // (the machine that the factory makes loads the packages that the app ships, as the lobby's does)
                // What the lobby opens a machine with (LobbyController's createMachine).
                var createMachine = container.Resolve<Func<GameSubType, IPlugin>>();
                var machine = await container.Resolve<IDispatcher>().ToGameThreadAsync(() => createMachine(new GameSubType { gameSubTypeId = 51 }));

                var slot = Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(machine);
                // Slot51's own builder made it: its footer shows a multiplier.
                Assert.IsType<FooterWithMultiplierComponent>(slot.FooterComponent);
                await WaitUntil(() => slot.Active && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), "the machine has started");
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// The machines that the machines' suites play (the range's, then the MAAS machines), each on its builder, with the
        /// configs that their parts read as they are made (as the suites hand them), or the packages that the app ships. Each is
        /// closed before it has loaded (an empty package fails its load), as the lobby's back during its load closes it, and
        /// the next one is made.
        /// </summary>
        private static readonly int[] PlayedMachines =
        {
            376, 425,
            4, 42, 45, 49, 50, 51, 52, 53, 54, 55, 58, 60, 62, 73, 74, 79, 83, 90, 91, 92, 93, 94, 95, 96, 97, 98, 99, 100, 101, 102,
            103, 104, 105, 106, 107, 110, 111, 112, 113, 114, 115, 117, 118, 120, 122, 123, 124, 125, 128, 131, 134, 135, 137, 141,
            142, 143, 144, 146, 147, 151, 153, 156, 158, 162, 163, 164, 165, 167, 174, 175, 177, 178, 179, 182, 184, 189, 190, 197,
            200, 201, 203, 204, 205, 210, 211, 212, 213, 214, 221, 222, 223, 224, 231, 235, 236, 237, 240, 243, 290, 340,
            311, 367, 369, 377, 384, 390, 393, 401, 405, 408, 409, 411, 414, 417, 418, 421, 424, 430, 442, 450, 451, 455,
        };

        /// <summary>The MAAS machines' engines' strips (as the MAAS suite's 442 hands them).</summary>
        private static readonly string MaasStrips = "{" + string.Join(", ", System.Linq.Enumerable.Select(new[] { "regularSpinConfig", "freeSpinConfig", "reSpinConfig" },
                section => $"\"{section}\": {{\"spinedReels\": [" + string.Join(", ", System.Linq.Enumerable.Repeat("[1, 2, 3, 4, 5, 6, 7, 8, 9, 10]", 6)) + "]}")) + "}";

        /// <summary>The game configs and custom configs that a machine's parts read as they are made.</summary>
        private static readonly Dictionary<int, (string Game, string Custom)> Configs = new Dictionary<int, (string Game, string Custom)>
        {
            [153] = ("{}", "{\"regularSpinFakeIcons\": [2], \"freeSpinsFakeIcons\": [2], \"bonusGameCashIcons\": [29], \"freeSpinsSlotsPassOrder\": [1]}"),
            [213] = ("{\"anticipationConfig\": {\"anticipationIcons\": [1], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}", "{}"),
            [222] = ("{\"anticipationConfig\": {\"anticipationIcons\": [1], \"anticipationReels\": [[0, 1, 2, 3, 4]], \"minIconsForWin\": [3]}}",
                "{\"LandingIcons\": {\"Normal\": [19], \"Wild\": [20], \"Scatter\": [11], \"Jackpot\": [12], \"Multiplier\": [13], \"Puck\": [14], "
                + "\"Puck2\": [15], \"Puck3\": [16], \"Ram\": [17], \"Tail\": [18]}, \"AnticipationMaxIconForWin\": [5], \"ReplaceableIconIds\": [], \"JackpotValueDictionary\": {}}"),
            // (the MAAS machines' settings as the MAAS suite hands them, their engines' strips 442's)
            [424] = (MaasStrips, "{ParamsConfig: {ReelCount: 5, LineCount: 6}, IconsConfig: {MaxIconsOnReel: 6, MinIconsOnReel: 3, "
                + "IconCountOnReel: [3, 4, 5, 6], ScatterIcons: [10], FreeSpinSymbols: [10], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], WildIcons: [11], "
                + "PriorityIconIds: [], CashIcons: [15], NoIcon: 0, EmptyIconId: 0, MysteryIconId: 13, JackpotIconsMapping: {}, MysteryByIcons: {}, "
                + "FirstReelMysteryByIcons: {}, IconsIdsByTag: {}, JackpotIconsByIconsCountOnReel: {}}, "
                + "EngineToConfigMapping: {6: 0, 5: 1, 4: 2, 3: 3}, PossibleEngineRequests: [6, 5, 4, 3], RangeStarts: [20, 38, 56, 74, 92], RangeEnds: [37, 55, 73, 91, 109], "
                + "EngineSizeByIcon: {6: 1000}, BlankIconsMapping: {6: 0}, StickyIconsMapping: {6: [15]}, EngineIconMapping: {6: [1, 2, 3, 4, 5, 6, 7, 8, 9]}, "
                + "PrecogConfig: {PrecogId: 'precog', AnimationState: 'show', WinMultiplier: 10}}"),
            [417] = (MaasStrips, "{IconsConfig: {CoinIcon: 11, ScatIcon: 10, Joker: 12, BlankIcon: 0, MysteryIcon: 13, ExtraRespinIcon: 14, "
                + "WildIcons: [12], DimmedWildIcons: [112], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], DimmedRegularIcons: [], CoinIcons: [11], CashIcons: [15], "
                + "DimmedCashIcons: [115], JackpotIcons: [], DimmedJackpotIcons: [], ScatIcons: [10], DimmedScatIcons: [110], ExtraRespinIcons: [14], PriorityIconIds: []}, "
                + "ParamsConfig: {ReelCount: 5, LineCount: 3, AnimEngineIndex: 15, RegularEnginesIndexes: [" + string.Join(", ", System.Linq.Enumerable.Range(0, 15))
                + "], RegularEngineCount: 15, IconIdColorToDimOffset: 100}, AnticipationConfig: {RegularScatWinAnticipationReel: 2, AnticipationConfiguration: {}, "
                + "RegularScatWinAnticipationCalculatorConfig: {ReelIndexLimit: {Min: 2, Max: 4}, IconCountLimit: {Min: 2, Max: 2}}}}"),
            [442] = (MaasStrips, "{IconsConfig: {EmptyIconId: 0, TallWildSymbol: 12, NoIcon: 13, CreditIcon: 14, UpgradeIcon: 15, "
                + "WildIcons: [11], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], LowIcons: [1, 2, 3], MediumIcons: [4, 5, 6], HighIcons: [7, 8, 9], "
                + "FreeSpinSymbols: [10], ScatterIcons: [10], PriorityIconIds: [], CreditIcons: [14], UpgradeIcons: [15], RespinPlusIcons: []}, "
                + "ParamsConfig: {ReelCount: 6, LineCount: 5, RegularEngineIndex: 0}, StickyConfig: {Holder: \"sticky_holder\"}, "
                + "SwitcherConfig: {BaseGameMode: 0, ReSpinMode: 1, SlotSwitchers: [{GameMode: 0, EngineIndexes: [0]}, "
                + "{GameMode: 1, EngineIndexes: [" + string.Join(", ", System.Linq.Enumerable.Range(1, 30)) + "]}]}}"),
            [451] = (MaasStrips, "{ParamsConfig: {ReelCount: 5, LineCount: 3, RegularEngineIndex: 0}, "
                + "ReelStopConfig: {AfterJackpotPopupDelay: 200, AdditionalMultiplierJackpotPopupDelay: 500}, "
                + "IconsConfig: {ScatterIcons: [10], FreeSpinSymbols: [10], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], WildIcons: [11], PriorityIconIds: [], "
                + "ReSpinPrizeIcons: [12], MysteryIcon: 13, NoIcon: 0, EmptyIconId: 0, EmptyScatIcon: 0, JackpotIconsMapping: {}}, "
                + "ScatterConfig: {FlyDelay: 100, BlueScatId: 10, BlueScatWithMultId: 10, ScatIcons: [10], BgScatIcons: [10], ScatIconsByColor: {blue: 10}, ScatColorsById: {10: 'blue'}, "
                + "BowlsTagByIconId: {10: 'blue'}}}"),
            [455] = (MaasStrips, "{IconsConfig: {ScatterIcons: [10], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], WildIcons: [], BonusIcon: 11, PriorityIconIds: []}, "
                + "ReSpinFakeReelsConfig: {ReSpinsFakeReels: {0: [[1, 2, 3, 4, 5, 6], [2, 3, 4, 5, 6, 7], [3, 4, 5, 6, 7, 8], [4, 5, 6, 7, 8, 9], [5, 6, 7, 8, 9, 1]]}}}"),
            [414] = (MaasStrips, "{ParamsConfig: {ReelCount: 5, LineCount: 5}, IconsConfig: {EmptyIconId: 0, "
                + "RespinEmptyIconId: 0, RespinCashIconId: 12, RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], HighIcons: [7, 8, 9], WildIcons: [11], "
                + "FreeSpinsIcons: [10], CashIconIds: [12]}, ExtendedConfig: {ReelsHeight: [5, 5, 5, 5, 5], ReSpinReelsHeight: [1], "
                + "ExtendedReSpinReelsHeight: [1]}, SwitcherConfig: {SlotSwitchers: [{GameMode: 0, EngineIndexes: [0]}, {GameMode: 1, EngineIndexes: [1]}, "
                + "{GameMode: 2, EngineIndexes: [2]}, {GameMode: 3, EngineIndexes: [3]}], EngineToSlotPositionMapping: {2: {X: 0, Y: 0}, 3: {X: 0, Y: 0}}}, "
                + "StickyConfig: {Holder: \"icons_holder_2\"}, JackpotConfig: {TypeToIdMapping: {Mini: 0, Minor: 1, Major: 2, SocialJackpot: 3}}, "
                + "ProgressionConfig: {LeftBowlKey: \"left_bowl\", RightBowlKey: \"right_bowl\", LeftThreshold: [0, 5, 10], RightThreshold: [0, 5, 10]}}"),
            [421] = (MaasStrips, "{ParamsConfig: {ReelCount: 5, LineCount: 3}, IconsConfig: {RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], "
                + "WildIcons: [11], PriorityIconIds: [], ScatterIconId: 10, MinLine: 0, MaxLine: 2}, "
                + "CartsConfig: {BeltPrizesContainerId: \"belt_prizes\", QueueSize: 2, InitialCartsCount: 5, IndexOffset: 1, CartInTunnelIndex: 0}, "
                + "PrecogConfig: {PrecogId: 'precog', AnimationState: 'show', WinMultiplier: 10}, SuperFreeSpinMeterConfig: {Key: 'superFreeSpins'}, "
                + "WheelConfig: {PreIdleAccelerateDuration: 200, IdleRotationsPerSecond: 0.5, AccelerateDuration: 200, RotationsPerSecond: 2, RotationDuration: 300, "
                + "DecelerateDuration: 300, StoppingPhase1PerSecond: 1.5, Stopping1To2Duration: 200, StoppingPhase2PerSecond: 1, Stopping2To3Duration: 200, "
                + "StoppingPhase3PerSecond: 0.8, Stopping3ToAnticipationDuration: 200, AnticipationPerSecond: 0.5, MinAngle: 20, MaxAngle: 40, StopDuration: 400, "
                + "WheelSectors: [{ServerId: 0}, {ServerId: 1}], IdleTime: 100}}"),
            [450] = (MaasStrips, "{params: {ReelCount: 5, LineCount: 5, RegularEngineIndex: 0, WinLinesCount: 20, ReelsHeight: [5, 5, 5, 5, 5]}, "
                + "icons: {ScatterIcons: [10], RegularIcons: [1, 2, 3, 4, 5, 6, 7, 8, 9], WildIcons: [11], Coins: [12], MysteryIconId: 13, FrameIconId: 14, "
                + "EmptyIconId: 0, JackpotIconsMapping: {}}, character: {CharacterId: \"character\", CharacterIdleAnimationCount: 1, AnimationDuration: 1000, "
                + "IdleAnimationMinInterval: 600000, IdleAnimationMaxInterval: 600000}, frames: {FramesHolder: \"frames_holder\", FramesUpgradeHolder: \"frames_holder\", "
                + "FramesIconHolder: \"frames_holder\"}, coins: {CoinsHolder: \"coins_holder\"}, "
                + "wheel: {SpinButtonId: \"wheel_spin_button\", SpinButtonActiveStateId: \"on\", SpinButtonDisabledStateId: \"off\", RegularWheelContentId: \"wheel\", "
                + "SuperWheelContentId: \"wheel\", PrizeCoinTextId: \"coins_text\", RegularWheelPrizeFakeReelsCount: 3, SuperWheelPrizeFakeReelsCount: 3, PrizesShownCount: 1, "
                + "RegularWheelWonPrizeId: 1, SuperWheelWonPrizeId: 1, IdleTime: 100}, "
                + "meter: {MilestoneName: \"superWheel\", MilestoneWinStateId: 4, MilestoneIndexIntegrationOffset: 1}}"),
            [369] = (MaasStrips, "{JackpotConfig: {TypeToIdMapping: {MINI: 0, MINOR: 1, MAJOR: 2, MEGA: 3}}}"),
            [405] = (MaasStrips, "{JackpotConfig: {TypeToIdMapping: {MINI: 0, MINOR: 1, MAJOR: 2, MEGA: 3}}}"),
        };

        /// <summary>The machines whose configs are another's.</summary>
        private static readonly Dictionary<int, int> SameConfig = new Dictionary<int, int>
        {
            [311] = 424, [376] = 424, [425] = 424, [384] = 424, [367] = 414, [393] = 414, [401] = 424, [418] = 424, [377] = 417, [411] = 417,
        };

        [Fact]
        public async Task The_apps_container_makes_each_machine_that_the_machines_suites_play_on_its_builder()
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, 51);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var storage = container.Resolve<SlotsGame>().Platform.FileSystem.GetFolderPath(SpecialFolder.AppStorage);
                Directory.CreateDirectory(storage);
                using var assets = container.Resolve<SlotsGame>().Platform.FileSystem.CreateAssetStorage(string.Empty);
                // What the lobby opens a machine with (LobbyController's createMachine) and shows it on, and what closes it.
                var createMachine = container.Resolve<Func<GameSubType, IPlugin>>();
                var factory = (ZALVETIA.Machines.Slot.Factory.SlotGameFactory)container.Resolve<ZALVETIA.Machines.Slot.Factory.ISlotGameFactory>();
                var dispatcher = container.Resolve<IDispatcher>();
                var screen = container.Resolve<PluginScreen>();
                var failed = new List<string>();
                foreach (var machine in PlayedMachines)
                {
                    var (gameConfig, customConfig) = Configs.GetValueOrDefault(SameConfig.GetValueOrDefault(machine, machine), ("{}", null));
                    var files = new Dictionary<string, string> { ["slot/game_config.json"] = gameConfig };
                    if (customConfig != null)
                        files["slot/custom_config.json"] = customConfig;
                    // (a machine whose packages the app ships opens on those, that a package written here would hide)
                    if (!assets.StreamExists($"game{machine}.zip"))
                    {
                        WritePackage(storage, $"game{machine}_common", files);
                        WritePackage(storage, $"game{machine}", new Dictionary<string, string>());
                    }
                    try
                    {
                        var made = (GraphicsSlotGame<BaseReelsGame>)await dispatcher.ToGameThreadAsync(() => createMachine(new GameSubType { gameSubTypeId = machine }));
                        Assert.Equal($"Slot{machine}Builder", factory.BuilderType(machine).Name);
                        // As the lobby shows it (on the plugin screen) and its back closes it (off the screen, then disposed).
                        await dispatcher.ToGameThreadAsync(() => screen.Initialize(made, null));
                        await dispatcher.ToGameThreadAsync(() => { screen.Deinitialize(); made.Dispose(); });
                    }
                    catch (Exception e)
                    {
                        failed.Add($"{machine}: {e.GetBaseException()}");
                    }
                }
                Assert.True(failed.Count == 0, string.Join("\n", failed));

                // (A machine whose load fails leaves its start request, which its load never awaits; one that failed before
                // the close (a stand-in's start answer that its machine does not read) the app logs as unobserved as it is
                // collected: collected here, in this test's app, not in a later test's, and none is. A MAAS machine's that
                // the close finds out ends cancelled.)
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.DoesNotContain(StartedApp.LoggedErrors(), error => error.Contains("UnobservedTaskException"));
            }
            finally
            {
                activity.Finish();
            }
        }

        #region The offered machines, opened from the shipped packages

        /// <summary>
        /// The machines that the start's game server offers on their builders (beside 51), as a fresh install opens them: from
        /// the packages that the app's assets ship (stubs/PlaceholderArt's machines.txt), none downloaded into its storage.
        /// </summary>
        [Theory]
        [InlineData(73)]
        [InlineData(4)] // on the game state machine (240 too)
        [InlineData(240)]
        [InlineData(91)]
        [InlineData(123)]
        [InlineData(45)] // four rows, long icons
        [InlineData(124)] // the older scenes (V2): six reels of four rows
        [InlineData(53)] // the older scenes (V2): its magnifier's state machine
        public async Task An_offered_machine_opens_from_the_shipped_packages_and_its_footers_spin_button_spins_it(int machine)
        {
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var configuration = servers.Game.Configuration(machine);
            var strips = configuration.Reels;
            // (No bonus, which a spin on the server's own strips may open: 45's is played by its own test.)
            configuration.BonusForIcons = int.MaxValue;
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button"));
                await WaitUntil(() => lobby.OpenedMachine != null, "the touched icon opens its machine");
                var slot = Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(lobby.OpenedMachine);
                Assert.Contains(slot, container.Resolve<PluginScreen>().SceneObject.Children);
                // (a machine on a game state machine idles there)
                bool Idle() => slot.ReelsGame.GameEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>>()
                    is { } states ? states.ActiveStateIs(states.Idle.Id) : ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle);
                await WaitUntil(() => slot.Active && Idle(), "the machine has started");
                var service = new Slots.Common.Plugin.GameService(servers.Game.Url, () => new System.Net.Http.HttpClient());

                // A spin on the server's own reels, then, for one spin each, reels all scatters (its free spins played out) and all of
                // a wild of the machine's that they hold (every line won through it, its animation played): each ends in idle.
                var wilds = slot.SlotParams.WildIcons.Select(wild => wild.IconIndex).Where(configuration.Prizes.ContainsKey).Distinct();
                foreach (var icon in new int?[] { null, configuration.ScatterIcon }.Concat(wilds.Select(wild => (int?)wild)))
                {
                    configuration.Reels = icon is int shown ? strips.Select(strip => Enumerable.Repeat(shown, strip.Count).ToList()).ToList() : strips;
                    var started = slot.ResponseWrapper.SpinResult;
                    await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                    await WaitUntil(() => slot.ResponseWrapper.SpinResult != started, "the spin is answered");
                    var answer = slot.ResponseWrapper.SpinResult;
                    configuration.Reels = strips;
                    Assert.True(icon == null || (icon == configuration.ScatterIcon ? answer.freeSpins > 0 : answer.winAmount > 0), $"{icon} won");
                    // (the first spin's bet taken and its win paid)
                    Assert.True(icon != null || servers.Game.Balance == GameServer.StartingBalance - slot.FooterComponent.Footer.TotalBet + answer.winAmount);
                    if (icon == configuration.ScatterIcon)
                    {
                        // Left by the lobby's button during its free spins and opened again, it goes on with those left (the start's last
                        // spin tells them), then spins on (its wilds' spins).
                        await TouchAsync(activity, dispatcher, bootstrapper.Lobby.SceneObject.FindById<ButtonNode>("LobbyBtn"));
                        await WaitUntil(() => lobby.OpenedMachine == null, "the lobby's button closes the machine");
                        Assert.True((await service.StateAsync(machine)).lastSpinResult.freeSpins > 0, "free spins left");
                        await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button"));
                        await WaitUntil(() => lobby.OpenedMachine is GraphicsSlotGame<BaseReelsGame> { Active: true } reopened && (slot = reopened) != null, "it is open again");
                    }
                    await WaitUntil(() => Idle() && slot.ResponseWrapper.SpinResult.freeSpins == 0, "the spin ends in idle", 900);
                    Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
                }

                // Closed by the device's back key and opened again, it restores no game of the server's that it lacks.
                activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
                await WaitUntil(() => lobby.OpenedMachine == null, "the back key closes the machine");
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button"));
                await WaitUntil(() => lobby.OpenedMachine is GraphicsSlotGame<BaseReelsGame> { Active: true } reopened && (slot = reopened) != null && Idle(), "it is open again");
                await Task.Delay(3000);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        [Fact]
        public async Task A_MAAS_machine_opens_from_the_lobby_on_its_builder_factory_from_the_shipped_packages_and_spins()
        {
            const int machine = 405;
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                // A touch on its icon opens it on the plugin screen, made on its builder by its builder factory (with its own footer).
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button"));
                await WaitUntil(() => lobby.OpenedMachine != null, "the touched icon opens its machine");
                var slot = Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(lobby.OpenedMachine);
                Assert.Contains(slot, container.Resolve<PluginScreen>().SceneObject.Children);
                Assert.IsType<ZALVETIA.Machines.Slot.Slot.Slot405.Footer.Slot405FooterComponent>(slot.FooterComponent);
                await WaitUntil(() => slot.Active && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), "the machine has started");

                // A touch on its footer's spin button spins on its MAAS route: the bet taken, the reels stop and it is idle again.
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != GameServer.StartingBalance && slot.ReelsGame.ReelEngine.GetStopedEntity(0, 0) != null
                    && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), "the spin ends");

                // Three scatters: its free spins play on their own on its free spins' route (no popup shown), and it is idle again, spinning on.
                var configuration = servers.Game.Configuration(machine);
                var strips = configuration.Reels;
                configuration.Reels = strips.Select((strip, reel) => reel < 3 ? Enumerable.Repeat(configuration.ScatterIcon, strip.Count).ToList() : strip).ToList();
                foreach (var what in new[] { "its free spins play out", "it spins on" })
                {
                    var balance = servers.Game.Balance;
                    await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                    await WaitUntil(() => servers.Game.Balance != balance, "the spin is answered");
                    configuration.Reels = strips;
                    await WaitUntil(() => slot.ReelsGame.CurrentResponse.CurrentFreeSpins == 0 && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), what, 900);
                    PlainSpins(configuration);
                }
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// 45's bonus from the start: a paid spin that shows three of its bonus icon opens MiniGame45 (the server's rule); a
        /// finger's touches on its shipped scenes' buttons play it, its intro's room, its arena's steps to the server's win and its
        /// popup's collect; the win is paid into the balance, the machine is idle again and spins on.
        /// </summary>
        [Fact]
        public async Task A_spin_on_45_that_shows_its_bonus_icons_opens_its_mini_game_which_the_players_picks_play_to_its_end()
        {
            const int machine = 45;
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var configuration = servers.Game.Configuration(machine);
            var strips = configuration.Reels;
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button"));
                await WaitUntil(() => lobby.OpenedMachine is GraphicsSlotGame<BaseReelsGame> { Active: true } opened
                    && ReelsStates.ActiveStateIs(opened.ReelsGame.GameLogic, ReelsStates.Idle), "the machine has started");
                var slot = (GraphicsSlotGame<BaseReelsGame>)lobby.OpenedMachine;

                // The server draws strips of its bonus icon alone: the spin shows it everywhere and opens the bonus.
                configuration.Reels = strips.Select(strip => Enumerable.Repeat(configuration.BonusIcon, strip.Count).ToList()).ToList();
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                var bonusHost = container.Resolve<ZALVETIA.Machines.Minigame.BonusGameHost>();
                ContainerNode Round() => (ContainerNode)((ContainerNode)bonusHost.MiniGame?.Scene)?.Children.LastOrDefault();
                ButtonNode Button(string id) => Round()?.FindById<ButtonNode>(id) is { Disabled: false } button ? button : null;
                await WaitUntil(() => bonusHost.MiniGame is ZALVETIA.Machines.Minigame.MiniGame45 && Button("choice_0") != null, "the bonus opens its mini game", 600);
                configuration.Reels = strips;
                var balance = servers.Game.Balance;

                // Its intro's first room, then its arena's items, a step each, until the server's game is won; its popup's collect.
                await TouchAsync(activity, dispatcher, Button("choice_0"));
                var service = new Slots.Common.Plugin.GameService(servers.Game.Url, () => new System.Net.Http.HttpClient());
                for (var item = 0; !(await service.StateAsync(machine)).bonusGameCompleted; item++)
                {
                    var before = servers.Game.Balance;
                    await WaitUntil(() => Button($"item_{item}") != null, $"its arena's item {item} can be touched");
                    await TouchAsync(activity, dispatcher, Button($"item_{item}"));
                    await WaitUntil(() => servers.Game.Balance > before, "the step is paid");
                }
                await WaitUntil(() => Button("collect") != null, "its win shows");
                await TouchAsync(activity, dispatcher, Button("collect"));
                await WaitUntil(() => bonusHost.MiniGame == null && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), "the machine goes on to idle");
                Assert.True(servers.Game.Balance > balance);
                Assert.Equal(servers.Game.Balance, ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)slot.ReelsGame.GameEnvironment).GameSession.CurrentCoins);

                // It spins on (one plain spin).
                PlainSpins(configuration);
                balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle), "it spins on", 900);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// 9's bonus, open on the game, played by the player's fingers (on its objects' touch areas, which the automation server's push
        /// does not reach): its intro, its lobby's thimbles' room and its cups to its win, paid on the server and into the shown coins; its
        /// back button closes it, and the machine is idle and spins on. (Restored in that room after cups picked, the rest; or left after some.)
        /// </summary>
        private static async Task PlayNinesBonusToItsWinAsync(StandInServers servers, Android.App.Activity activity, Autofac.IContainer container, VideoSlotPlugin plugin,
            int picked = 0, int leaveAfter = int.MaxValue)
        {
            var dispatcher = container.Resolve<IDispatcher>();
            bool Idle() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled;
            var balance = servers.Game.Balance;
            var host = container.Resolve<ZALVETIA.Machines.Minigame.BonusGameHost>();
            var game = container.Resolve<SlotsGame>();
            await WaitUntil(() => dispatcher.ToGameThreadAsync(() => host.MiniGame is ZALVETIA.Machines.Minigame.MiniGame9.MiniGame.MiniGame9 { Scene: { } shown }
                && game.HasComponent(shown)).Result, "the bonus opens its mini game", 600);
            var scene = (Evtero.Scene.V2.SceneObject)host.MiniGame.Scene;
            T Find<T>(string id) where T : Evtero.Scene.V2.SceneObject => dispatcher.ToGameThreadAsync(() => scene.FindById<T>(id)).Result;
            // A finger's touch (down and up) on a V1 button of its, at its touch area's middle, as the device hands it to the activity.
            async Task TouchV1Async(Evtero.Scene.V1.Widgets.Button button)
            {
                var (at, area) = await dispatcher.ToGameThreadAsync(() => (button.TransformModel.WorldTransform.Position, button.TouchableArea));
                foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                    Assert.True(activity.OnTouchEvent(MotionEvent.Obtain(0, 0, action, at.X + area.X + area.Width / 2, at.Y + area.Y + area.Height / 2, 0)));
            }
            async Task PressAsync(string id)
            {
                await WaitUntil(() => Find<Evtero.Scene.V1.Widgets.Button>(id) is { IsTouchable: true, Enable: true }, id + " can be touched", 600);
                await TouchV1Async(Find<Evtero.Scene.V1.Widgets.Button>(id));
            }

            // Past its intro, its lobby's second room, the thimbles (its multiplier the room's picks), each cup's pick showing its prize.
            var picks = servers.Game.Configuration(9).BonusRoomPicks;
            if (picked == 0)
            {
                await PressAsync("start.button");
                await PressAsync("2.button");
                await WaitUntil(() => Find<Evtero.Scene.V2.BitmapTextSceneObject>("2selected.text")?.TextRenderer.Text != null, "the lobby's pick shows its multiplier", 600);
                picks = int.Parse(Find<Evtero.Scene.V2.BitmapTextSceneObject>("2selected.text").TextRenderer.Text[1..]);
            }
            for (var pick = picked; pick < Math.Min(picks, leaveAfter); pick++)
            {
                Evtero.Scene.V1.Widgets.StackedButton cup = null;
                await WaitUntil(() => (cup = Enumerable.Range(1, 3).Select(item => Find<Evtero.Scene.V1.Widgets.StackedButton>($"cup{item}.button"))
                    .FirstOrDefault(button => button is { IsTouchable: true, Active: true })) != null, "a cup can be picked", 600);
                var prize = Find<Evtero.Scene.V2.BitmapTextSceneObject>(cup.Id.Replace("button", "text"));
                var text = prize.TextRenderer.Text;
                await TouchV1Async(cup);
                await WaitUntil(() => prize.TextRenderer.Text != text, cup.Id + " shows its prize", 600);
            }
            if (leaveAfter < picks)
                return;
            await WaitUntil(() => Find<Evtero.Scene.V2.BitmapTextSceneObject>("totalwin.text") != null, "the win shows", 600);
            var won = servers.Game.Balance - balance;
            Assert.True(won > 0);
            Assert.Equal(won.ToString("N0"), Find<Evtero.Scene.V2.BitmapTextSceneObject>("totalwin.text").TextRenderer.Text);
            // Its back button closes it: the machine is idle again and spins on (one plain spin).
            await PressAsync("back.button");
            await WaitUntil(() => host.MiniGame == null && Idle(), "the bonus closes and the machine is idle", 600);
            Assert.False(game.HasComponent(scene));
            Assert.Equal(servers.Game.Balance, container.Resolve<GameSession>().CurrentCoins);
            PlainSpins(servers.Game.Configuration(9));
            balance = servers.Game.Balance;
            await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton);
            await WaitUntil(() => servers.Game.Balance != balance, "it spins on");
            await WaitUntil(Idle, "the spin ends in idle", 600);
        }

        /// <summary>
        /// 9's bonus from the start: a spin that shows three of its bonus icon opens MiniGame9 (V1) from the shipped packages; the
        /// player's fingers (on its objects' touch areas, which the automation server's push does not reach) play its intro, its
        /// lobby's thimbles' room and its cups to its win, each pick paid on the server; its back button closes it, and the machine is
        /// idle and spins on.
        /// </summary>
        [Fact]
        public async Task A_spin_on_9_that_lands_its_bonus_opens_its_mini_game_which_the_players_touches_play_to_its_win()
        {
            const int machine = 9;
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var configuration = servers.Game.Configuration(machine);
            var strips = configuration.Reels;
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button"));
                await WaitUntil(() => lobby.OpenedMachine is VideoSlotPlugin { IsStarted: true }, "the touched icon opens the machine");
                var plugin = (VideoSlotPlugin)lobby.OpenedMachine;
                bool Idle() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled;
                await WaitUntil(Idle, "the machine is idle");

                // Its bonus icon on the first three reels (paying no line): the spin opens its bonus on the game.
                configuration.Reels = strips.Select((strip, reel) => reel < 3 ? Enumerable.Repeat(configuration.BonusIcon, strip.Count).ToList() : strip).ToList();
                var balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance, "the spin is answered");
                configuration.Reels = strips;
                await PlayNinesBonusToItsWinAsync(servers, activity, container, plugin);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// 9's bonus left under way: opened by a spin, left at its intro by a touch on the lobby's button, and 9 opened
        /// again from the lobby's row, which offers it in its restore popup (a node scene of the lobby's newer form, from the shipped
        /// packages); a touch on the popup's play restores it, and the player's fingers play it to its win, paid on the server, as
        /// from the spin; the machine is idle and spins on.
        /// </summary>
        [Fact]
        public async Task A_bonus_of_9_left_by_the_lobbys_button_is_restored_when_9_opens_again_by_its_popups_play_and_played_to_its_win()
        {
            const int machine = 9;
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var configuration = servers.Game.Configuration(machine);
            var strips = configuration.Reels;
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                ButtonNode Icon() => bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button");
                await TouchAsync(activity, dispatcher, Icon());
                await WaitUntil(() => lobby.OpenedMachine is VideoSlotPlugin { IsStarted: true }, "the touched icon opens the machine");
                var plugin = (VideoSlotPlugin)lobby.OpenedMachine;
                await WaitUntil(() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle");

                // Its bonus icon on the first three reels: the spin opens its bonus, left in its thimbles' room after a cup by the lobby's button.
                configuration.Reels = strips.Select((strip, reel) => reel < 3 ? Enumerable.Repeat(configuration.BonusIcon, strip.Count).ToList() : strip).ToList();
                var balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance, "the spin is answered");
                configuration.Reels = strips;
                var host = container.Resolve<ZALVETIA.Machines.Minigame.BonusGameHost>();
                await PlayNinesBonusToItsWinAsync(servers, activity, container, plugin, leaveAfter: 1);
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.SceneObject.FindById<ButtonNode>("LobbyBtn"));
                await WaitUntil(() => lobby.OpenedMachine == null && host.MiniGame == null, "the lobby's button closes the machine and its bonus");
                var service = new Slots.Common.Plugin.GameService(servers.Game.Url, () => new System.Net.Http.HttpClient());
                Assert.False((await service.StateAsync(machine)).bonusGameCompleted);

                // Opened again, it offers the bonus in its restore popup, whose play restores it.
                await TouchAsync(activity, dispatcher, Icon());
                await WaitUntil(() => lobby.OpenedMachine is VideoSlotPlugin { IsStarted: true } again && again != plugin, "the touched icon opens the machine again");
                plugin = (VideoSlotPlugin)lobby.OpenedMachine;
                ButtonNode Play() => dispatcher.ToGameThreadAsync(() => ReelsEngine.V2ToV3Migration.GameComponentExtensions.FindById<Evtero.Components.GameComponent>(
                    (Evtero.Scene.V2.SceneObject)plugin.Scene, "PlayBtn") as ButtonNode).Result;
                await WaitUntil(() => Play() != null, "the restore popup shows", 600);
                await TouchAsync(activity, dispatcher, Play());
                await PlayNinesBonusToItsWinAsync(servers, activity, container, plugin, picked: 1);
                Assert.True((await service.StateAsync(machine)).bonusGameCompleted);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// 9 left by the lobby's button during its free spins (its scatters on three reels, the server's rule) and opened again from
        /// the lobby's row goes on with those left, which end on their results popup; its close button takes it off, and the machine
        /// is idle and spins on.
        /// </summary>
        [Fact]
        public async Task Nine_left_during_its_free_spins_and_opened_again_plays_those_left_to_their_results()
        {
            const int machine = 9;
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var configuration = servers.Game.Configuration(machine);
            var strips = configuration.Reels;
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                async Task<VideoSlotPlugin> OpenAsync()
                {
                    await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button"));
                    await WaitUntil(() => lobby.OpenedMachine is VideoSlotPlugin { IsStarted: true }, "the touched icon opens the machine");
                    return (VideoSlotPlugin)lobby.OpenedMachine;
                }
                var plugin = await OpenAsync();
                await WaitUntil(() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled, "the machine is idle");

                // Its scatters on the first three reels: its free spins begin, and the lobby's button is touched during them.
                configuration.Reels = strips.Select((strip, reel) => reel < 3 ? Enumerable.Repeat(configuration.ScatterIcon, strip.Count).ToList() : strip).ToList();
                var balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance && plugin.IsFreeSpinMode(), "the spin is answered with free spins");
                configuration.Reels = strips;
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.SceneObject.FindById<ButtonNode>("LobbyBtn"));
                await WaitUntil(() => lobby.OpenedMachine == null, "the lobby's button closes the machine");

                // Opened again, it plays the free spins left on its own to their results popup, whose close button takes it off.
                plugin = await OpenAsync();
                Assert.True(plugin.IsFreeSpinMode());
                Evtero.Scene.V2.Widgets.Button close = null;
                await WaitUntil(() => (close = dispatcher.ToGameThreadAsync(() => ((Evtero.Scene.V2.SceneObject)plugin.Scene)
                    .FindById<Evtero.Scene.V2.Widgets.Button>("closeButton")).Result) != null, "the free spins' results show", 1200);
                await TouchAsync(activity, dispatcher, close);
                await WaitUntil(() => !plugin.Footer.SlotFooter.IncreaseButton.Disabled && !plugin.IsFreeSpinMode(), "the machine is idle again", 600);
                PlainSpins(configuration);
                balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, plugin.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance, "it spins on");
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// 405's wheel from the start: a paid spin that shows three of its wheel's icon starts its wheel (the server's rule), which
        /// turns on its own to the sector the server draws; its jackpot is paid into the balance, the machine is idle again and spins on.
        /// </summary>
        [Fact]
        public async Task A_MAAS_machines_wheel_opens_from_a_spin_that_lands_its_icons_and_pays_its_sector_into_the_balance()
        {
            const int machine = 405;
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var configuration = servers.Game.Configuration(machine);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button"));
                await WaitUntil(() => lobby.OpenedMachine != null, "the touched icon opens its machine");
                var slot = Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(lobby.OpenedMachine);
                bool Idle() => slot.Active && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle);
                await WaitUntil(Idle, "the machine has started");

                // The server's rule: its wheel's icon on three reels starts the wheel (its draw here among its jackpots' sectors alone).
                configuration.WheelSectors.RemoveRange(0, configuration.WheelFreeSpins.Count);
                configuration.WheelFreeSpins.Clear();
                var strips = configuration.Reels;
                configuration.Reels = strips.Select((strip, reel) => reel < 3 ? Enumerable.Repeat(configuration.WheelIcon, strip.Count).ToList() : strip).ToList();
                var balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance, "the spin is answered");
                configuration.Reels = strips;
                var spun = servers.Game.Balance;
                // The wheel turns on its own, its jackpot paid into the balance (a multiple of the bet), and the machine is idle.
                await WaitUntil(() => servers.Game.Balance != spun && Idle(), "the wheel is played", 600);
                Assert.Contains(servers.Game.Balance - spun, configuration.WheelJackpots.Values.Select(jackpot => jackpot * slot.FooterComponent.Footer.TotalBet));
                Assert.Equal(servers.Game.Balance, container.Resolve<GameSession>().CurrentCoins);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));

                // It spins on.
                PlainSpins(configuration);
                balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance && Idle(), "it spins on");
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// 405 left by the lobby's button during the free spins that its scatters began, and opened again from the lobby's row: the
        /// start tells the free spins left (its next route freeSpin), which the machine plays on their route to their end; it is idle
        /// and spins on. Left once a free spin is paid, it starts in their recovery; left as the scatters' spin is answered, its first
        /// free spin's request still out (answered to a closed machine), it starts with them all left, begun.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task A_MAAS_machine_left_by_the_lobbys_button_during_its_free_spins_plays_those_left_when_opened_again(bool afterAFreeSpin)
        {
            const int machine = 405;
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var configuration = servers.Game.Configuration(machine);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                var icon = bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button");
                await TouchAsync(activity, dispatcher, icon);
                await WaitUntil(() => lobby.OpenedMachine != null, "the touched icon opens its machine");
                var slot = Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(lobby.OpenedMachine);
                bool Idle() => slot.Active && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle);
                await WaitUntil(Idle, "the machine has started");

                // Three scatters (the server's rule) begin its free spins, whose first wins (the server's draw: reels all of icon 1, on
                // each line); the lobby's button, touched once it is paid, leaves the machine during them.
                var strips = configuration.Reels;
                configuration.Reels = strips.Select((strip, reel) => reel < 3 ? Enumerable.Repeat(configuration.ScatterIcon, strip.Count).ToList() : strip).ToList();
                var balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance, "the spin is answered");
                configuration.Reels = strips.Select(strip => Enumerable.Repeat(1, strip.Count).ToList()).ToList();
                balance = servers.Game.Balance;
                if (afterAFreeSpin)
                    await WaitUntil(() => servers.Game.Balance > balance, "a free spin is played", 600);
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.SceneObject.FindById<ButtonNode>("LobbyBtn"));
                await WaitUntil(() => lobby.OpenedMachine == null, "the lobby's button closes the machine");

                // Opened again, it plays the free spins left on their route (each won, as the first), to their end, and is idle.
                var left = slot;
                balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, icon);
                await WaitUntil(() => lobby.OpenedMachine is GraphicsSlotGame<BaseReelsGame> reopened && reopened != left && (slot = reopened) != null, "the touched icon opens it again");
                await WaitUntil(() => Idle() && slot.ReelsGame.CurrentResponse?.CurrentFreeSpins == 0, "the free spins left are played", 900);
                configuration.Reels = strips;
                Assert.True(servers.Game.Balance > balance, "the free spins left won nothing");
                Assert.Equal(servers.Game.Balance, container.Resolve<GameSession>().CurrentCoins);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));

                // It spins on, paid.
                PlainSpins(configuration);
                balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance && Idle(), "it spins on");
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// 405 left by the lobby's button while its wheel turns (its wheel's game not yet asked) and opened again: the start tells the
        /// wheel left open (its next route the wheel's), which the machine recovers and plays to the sector the server draws, its
        /// jackpot paid into the balance; the machine is idle and spins on.
        /// </summary>
        [Fact]
        public async Task A_MAAS_machine_left_while_its_wheel_turns_plays_its_wheel_when_opened_again()
        {
            const int machine = 405;
            await using var servers = await StandInServers.StartAsync(0, Directory.CreateTempSubdirectory().FullName, machine);
            var configuration = servers.Game.Configuration(machine);
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var dispatcher = container.Resolve<IDispatcher>();
                var lobby = container.Resolve<LobbyController>();
                var icon = bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == $"Game{machine}").FindById<ButtonNode>("Button");
                bool Idle() => lobby.OpenedMachine is GraphicsSlotGame<BaseReelsGame> { Active: true } slot && ReelsStates.ActiveStateIs(slot.ReelsGame.GameLogic, ReelsStates.Idle);
                await TouchAsync(activity, dispatcher, icon);
                await WaitUntil(Idle, "the machine has started");

                // Its wheel's icon on three reels starts the wheel (its draw among its jackpots' sectors alone); the lobby's button is
                // touched as the spin is answered, while its reels turn: the server keeps the wheel open.
                configuration.WheelSectors.RemoveRange(0, configuration.WheelFreeSpins.Count);
                configuration.WheelFreeSpins.Clear();
                var strips = configuration.Reels;
                configuration.Reels = strips.Select((strip, reel) => reel < 3 ? Enumerable.Repeat(configuration.WheelIcon, strip.Count).ToList() : strip).ToList();
                var balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, ((GraphicsSlotGame<BaseReelsGame>)lobby.OpenedMachine).FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance, "the spin is answered");
                configuration.Reels = strips;
                var spun = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, bootstrapper.Lobby.SceneObject.FindById<ButtonNode>("LobbyBtn"));
                await WaitUntil(() => lobby.OpenedMachine == null, "the lobby's button closes the machine");
                Assert.Equal(spun, servers.Game.Balance);

                // Opened again, it plays its wheel on its own: its jackpot paid into the balance (a multiple of the bet), the machine idle.
                await TouchAsync(activity, dispatcher, icon);
                await WaitUntil(() => servers.Game.Balance != spun && Idle(), "the wheel is played", 600);
                var slot = (GraphicsSlotGame<BaseReelsGame>)lobby.OpenedMachine;
                Assert.Contains(servers.Game.Balance - spun, configuration.WheelJackpots.Values.Select(jackpot => jackpot * slot.FooterComponent.Footer.TotalBet));
                Assert.Equal(servers.Game.Balance, container.Resolve<GameSession>().CurrentCoins);
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));

                // It spins on.
                PlainSpins(configuration);
                balance = servers.Game.Balance;
                await TouchAsync(activity, dispatcher, slot.FooterComponent.Footer.SlotFooter.SpinButton);
                await WaitUntil(() => servers.Game.Balance != balance && Idle(), "it spins on");
                Assert.True(StartedApp.LoggedErrors().Length == 0, "logged: " + string.Join("\n", StartedApp.LoggedErrors()));
            }
            finally
            {
                activity.Finish();
            }
        }

        #endregion
    }
}
